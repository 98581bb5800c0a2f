/*
 * Marks a text completion request.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Requests.Completions;

public interface ICompletionRequest
{
}
