/*
 * Groups the provider settings with the subscription list; the protected copy constructor sets
 * both required members, so copies made with 'with' compile and keep them.
 */
using System.Diagnostics.CodeAnalysis;
using Dorvatix.AiAssistant.Features.Subscriptions;

namespace Dorvatix.AiAssistant.Configuration;

public record AiAssistantOptions
{
    public required OpenAiOptions OpenAiOptions { get; init; }

    public required IEnumerable<Subscription> Subscriptions { get; init; }

    [SetsRequiredMembers]
    protected AiAssistantOptions(AiAssistantOptions original)
    {
        OpenAiOptions = original.OpenAiOptions;
        Subscriptions= original.Subscriptions;
    }

    public AiAssistantOptions()
    {
    }
}
