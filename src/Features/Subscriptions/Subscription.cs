/*
 * Holds one configured client subscription; ApiKey and ClientId must be set when it is created,
 * while the remaining details are optional.
 */
namespace Dorvatix.AiAssistant.Features.Subscriptions;

public record Subscription
{
    public required string ApiKey { get; init; }
    public int? ApiKeyId { get; set; }
    public string? ApiKeyName { get; set; } = string.Empty;
    public required string ClientId { get; init; }
    public string ClientName { get; init; } = string.Empty;
    public DateTimeOffset? ActiveUntilDate { get; set; }
    public int? MaxUsers { get; set; }
}
