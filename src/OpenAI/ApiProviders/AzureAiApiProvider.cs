/*
 * Implements IAiApiProvider with constant paths that use no API version.
 */
namespace Dorvatix.AiAssistant.OpenAI.ApiProviders;

public class AzureAiApiProvider : IAiApiProvider
{
    public string Completions() => string.Empty;

    public string ChatCompletions() => string.Empty;
}
