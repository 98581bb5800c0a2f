/*
 * Lets a host replace the default subscription and AI-settings services on the builder's service
 * collection. Each method removes the first registration found for its interface, then registers
 * the chosen type as scoped, and returns the builder so calls can be chained.
 */
using Dorvatix.AiAssistant.Features.AiSettings;
using Dorvatix.AiAssistant.Features.Subscriptions;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.AiAssistant.Extensions;

/// <summary>
/// Extension methods for registering extension/custom services.
/// Example: builder.UseSubscriptionService<YourCustomSubscriptionService>();
/// </summary>

public static class AiAssistantBuilderExtensions
{
    public static AiAssistantBuilder UseSubscriptionService<TSubscriptionService>(
        this AiAssistantBuilder builder)
        where TSubscriptionService : class, ISubscriptionService
    {
        // Removing the old descriptor keeps a single registration, so resolving all
        // implementations of the interface does not also yield the previous one.
        var existingService = builder.Services.FirstOrDefault(descriptor => descriptor.ServiceType == typeof(ISubscriptionService));
        if (existingService is not null)
        {
            builder.Services.Remove(existingService);
        }

        builder.Services.AddScoped<ISubscriptionService, TSubscriptionService>();
        return builder;
    }

    public static AiAssistantBuilder UseAiSettingService<TAiSettingService>(
        this AiAssistantBuilder builder)
        where TAiSettingService : class, IAiSettingService
    {
        var existingService = builder.Services.FirstOrDefault(descriptor => descriptor.ServiceType == typeof(IAiSettingService));
        if (existingService is not null)
        {
            builder.Services.Remove(existingService);
        }

        builder.Services.AddScoped<IAiSettingService, TAiSettingService>();
        return builder;
    }
}
