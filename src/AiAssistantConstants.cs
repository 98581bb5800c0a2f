/*
 * Holds shared fixed strings: a fallback error text, the API key header name and a subscription
 * key name.
 */
namespace Dorvatix.AiAssistant;

public class AiAssistantConstants
{
    public const string UnknownErrorMessage = "An unidentified error occurred from the AI service.";
    public const string ApiKeyHeader = "x-api-key";
    public const string SubscriptionKey = "Subscription";
}
