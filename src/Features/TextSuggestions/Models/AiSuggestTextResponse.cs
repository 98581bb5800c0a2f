/*
 * Describes the outcome of a text suggestion returned to callers: the generated text or an error
 * code and message, the HTTP status, and optional rate-limit figures.
 */
using System.Net;

namespace Dorvatix.AiAssistant.Features.TextSuggestions.Models;

public record AiSuggestTextResponse
{
    public string? RequestId { get; set; }
    public string Text { get; init; } = string.Empty;
    public string? ErrorMessage { get; init; }
    public string? ErrorCode { get; init; }
    public HttpStatusCode HttpStatusCode { get; init; }
    public RateLimit? RateLimit { get; init; }
}

public record RateLimit
{
    public double RemainingRequests { get; init; }
    public double RemainingTokens { get; init; }
    public double ResetRequests { get; init; }
    public double ResetTokens { get; init; }
}
