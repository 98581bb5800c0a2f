/*
 * Builds relative request paths from the version given at construction: "v1" yields
 * "v1/completions" and "v1/chat/completions".
 */
namespace Dorvatix.AiAssistant.OpenAI.ApiProviders;

public class OpenAiApiProvider : IAiApiProvider
{
    private readonly string _apiVersion;

    public OpenAiApiProvider(string apiVersion)
    {
        _apiVersion = apiVersion;
    }

    public string Completions() => $"{_apiVersion}/completions";
    public string ChatCompletions() => $"{_apiVersion}/chat/completions";
}
