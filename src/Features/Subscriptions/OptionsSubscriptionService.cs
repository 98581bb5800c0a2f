/*
 * Resolves API keys to subscriptions from bound configuration: the subscription list is read once
 * at construction, and a lookup compares keys with exact, case-sensitive ordinal equality,
 * yielding the first match or null.
 */
using Dorvatix.AiAssistant.Configuration;
using Microsoft.Extensions.Options;

namespace Dorvatix.AiAssistant.Features.Subscriptions;

public class OptionsSubscriptionService : ISubscriptionService
{
    private readonly AiAssistantOptions _options;

    public OptionsSubscriptionService(IOptions<DorvatixOptions> options)
    {
        _options = options.Value.AiAssistantOptions;
    }

    public Task<Subscription?> GetByApiKeyAsync(string key)
    {
        var subscription = _options.Subscriptions.FirstOrDefault(x => string.Equals(x.ApiKey, key, StringComparison.Ordinal));
        return Task.FromResult(subscription);
    }
}
