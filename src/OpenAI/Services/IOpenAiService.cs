/*
 * Client for an OpenAI-compatible completions service: chat and text completions, whole or streamed.
 */
using Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Requests.Completions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.Completions;

namespace Dorvatix.AiAssistant.OpenAI.Services;

/// <summary>
/// Four calls cover the chat and the legacy text completion endpoints, each whole or streamed. A
/// whole call returns one response, which may be null, and a stream yields one response per
/// received chunk. The client is disposable, so whoever owns it must dispose it after its last
/// call.
/// </summary>
public interface IOpenAiService : IDisposable
{
    Task<CreateChatCompletionResponse?> CreateChatCompletionAsync(
        CreateChatCompletionRequest request,
        CancellationToken cancellationToken = default);

    Task<CreateCompletionResponse?> CreateCompletionAsync(
        CreateCompletionRequest request,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<CreateChatCompletionResponse> CreateChatCompletionAsStreamAsync(
        CreateChatCompletionRequest request,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<CreateCompletionResponse> CreateCompletionAsStreamAsync(
        CreateCompletionRequest request,
        CancellationToken cancellationToken = default);
}
