/*
 * Carries the service collection that registration code adds to, passed around as one object.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.AiAssistant;

public class AiAssistantBuilder
{
    public IServiceCollection Services { get; set; }

    public AiAssistantBuilder(IServiceCollection services) => Services = services;
}
