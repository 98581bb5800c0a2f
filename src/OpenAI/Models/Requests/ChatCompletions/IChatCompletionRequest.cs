/*
 * Marks a chat completion request.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;

public interface IChatCompletionRequest
{
}
