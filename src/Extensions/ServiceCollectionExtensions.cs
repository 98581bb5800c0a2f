/*
 * Registers everything the AI assistant API needs in a host's service collection and returns a
 * builder for further customisation. Options bind from the "Dorvatix" configuration section, the
 * OpenAI client is a singleton while the other services are scoped, and API versioning defaults to
 * version 1. The default options-backed subscription and settings services are registered last, so
 * builder calls made afterwards replace them.
 */
using Dorvatix.AiAssistant.AI;
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Features.AiSettings;
using Dorvatix.AiAssistant.Features.Subscriptions;
using Dorvatix.AiAssistant.Features.TextSuggestions;
using Dorvatix.AiAssistant.OpenAI.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.AiAssistant.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Extension method to register services required for the AI Assistant API.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static AiAssistantBuilder AddAiAssistantServiceApi(
        this IServiceCollection services)
    {
        services.AddAiAssistantOptions();
        services.AddAiService();
        // Authentication is added only when no AuthenticationOptions registration exists, so a
        // host that has already configured authentication keeps its setup.
        services.AddAuthenticationIfNotRegistered();
        services.AddServices();
        services.AddApiVersion();

        var builder = new AiAssistantBuilder(services);

        builder
            .UseSubscriptionService<OptionsSubscriptionService>()
            .UseAiSettingService<OptionsAiSettingsService>();

        return builder;
    }

    private static void AddAiAssistantOptions(this IServiceCollection services)
    {
        services.AddOptions<DorvatixOptions>()
            .BindConfiguration(DorvatixOptions.SectionName);
    }

    private static void AddAiService(this IServiceCollection services)
    {
        services.AddHttpClient();
        services.AddSingleton<IOpenAiService, OpenAiService>();
    }

    private static void AddAuthenticationIfNotRegistered(
        this IServiceCollection services)
    {
        var authenticationOptionsDescriptor = services.FirstOrDefault(x => x.ServiceType == typeof(AuthenticationOptions));
        if (authenticationOptionsDescriptor is null)
        {
            services.AddAuthentication();
        }
    }

    private static void AddServices(this IServiceCollection services)
    {
        services.AddScoped<IAiService, AiService>();
        services.AddScoped<ITextSuggestionService, TextSuggestionService>();
    }

    private static void AddApiVersion(this IServiceCollection services)
    {
        services.AddApiVersioning(x =>
        {
            x.DefaultApiVersion = new Asp.Versioning.ApiVersion(1);
            // Requests that give no version are treated as version 1.
            x.AssumeDefaultVersionWhenUnspecified = true;
        });
    }
}
