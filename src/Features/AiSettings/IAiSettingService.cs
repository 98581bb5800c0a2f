/*
 * Supplies the AI model settings to use for a service type.
 */
using Dorvatix.AiAssistant.Configuration;

namespace Dorvatix.AiAssistant.Features.AiSettings;

public interface IAiSettingService
{
    AiModelOptions GetAiModelOptions(AiServiceType serviceType);
}
