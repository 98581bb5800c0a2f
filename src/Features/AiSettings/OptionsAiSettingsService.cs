/*
 * Chooses model settings from bound configuration by service type: Vision requests get the vision
 * model options and every other type falls back to the text-generation model options.
 */
using Dorvatix.AiAssistant.Configuration;
using Microsoft.Extensions.Options;

namespace Dorvatix.AiAssistant.Features.AiSettings;

public class OptionsAiSettingsService : IAiSettingService
{
    private readonly DorvatixOptions _options;

    public OptionsAiSettingsService(IOptions<DorvatixOptions> options)
    {
        _options = options.Value;
    }

    public AiModelOptions GetAiModelOptions(AiServiceType serviceType)
    {
        return serviceType switch
        {
            AiServiceType.Vision => _options.AiAssistantOptions.OpenAiOptions.VisionModel,
            _ => _options.AiAssistantOptions.OpenAiOptions.TextGenerationModel,
        };
    }
}
