/*
 * Gives the relative endpoint path of each operation for one API provider.
 */
namespace Dorvatix.AiAssistant.OpenAI.ApiProviders;

public interface IAiApiProvider
{
    string Completions();

    string ChatCompletions();
}
