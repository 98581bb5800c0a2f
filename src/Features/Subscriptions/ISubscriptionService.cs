/*
 * Looks up the subscription for an API key, or null if none.
 */
using System.Threading.Tasks;

namespace Dorvatix.AiAssistant.Features.Subscriptions;

public interface ISubscriptionService
{
    Task<Subscription?> GetByApiKeyAsync(string key);
}
