/*
 * Answers a suggestion request from the AI model chosen for the request's service type, either as
 * one response or as a stream of partial responses. Each public entry point loads the model
 * options, cuts the prompt to the model's length limit and picks either the legacy text-completion
 * path or the chat path for that model. Every path maps the service result into an
 * AiSuggestTextResponse keyed by the caller's RequestId, and failures come back as responses with
 * error fields rather than as exceptions. After a request ends, the shared static
 * IAiService.OnSuggestionRequested event is raised with the request and the final service result.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Features.AiSettings;
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Requests.Completions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions;
using Dorvatix.AiAssistant.OpenAI.Models.Responses.Completions;
using Dorvatix.AiAssistant.OpenAI.Models.Shared;
using Dorvatix.AiAssistant.OpenAI.Services;
using Microsoft.Extensions.Logging;

namespace Dorvatix.AiAssistant.AI;

/// <summary>
/// Holds no per-request state, so one instance can serve concurrent requests; the request object
/// itself is changed in place.
/// </summary>
public class AiService : IAiService
{
    private readonly ILogger<AiService> _logger;
    private readonly IOpenAiService _openAiService;
    private readonly IAiSettingService _settingService;

    public AiService(ILogger<AiService> logger, IOpenAiService openAiService, IAiSettingService settingService)
    {
        _logger = logger;
        _openAiService = openAiService;
        _settingService = settingService;
    }

    /// <summary>
    /// Not an async method, so the settings lookup, the prompt truncation and the choice of path
    /// all happen when this is called, before the caller starts enumerating.
    /// </summary>
    public IAsyncEnumerable<AiSuggestTextResponse?> GetSuggestionsAsStreamAsync(AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        var aiModelOptions = _settingService.GetAiModelOptions(request.AiServiceType);
        // This overwrites the caller's request text, so later readers of the request, including
        // event handlers, see the shortened prompt; a null text stays null.
        request.Text = TruncatePrompt(aiModelOptions.Model, request.Text)!;

        if (AiModels.UseLegacyApi(aiModelOptions.Model))
        {
            return GetTextSuggestionsAsStreamAsync(request, aiModelOptions, cancellationToken);
        }

        return GetChatSuggestionsAsStreamAsync(request, aiModelOptions, cancellationToken);
    }

    /// <summary>
    /// Does the same setup as the streaming entry point, then awaits a single complete answer from
    /// the chosen path.
    /// </summary>
    public async Task<AiSuggestTextResponse> GetSuggestionAsync(AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        var aiModelOptions = _settingService.GetAiModelOptions(request.AiServiceType);
        request.Text = TruncatePrompt(aiModelOptions.Model, request.Text)!;

        return AiModels.UseLegacyApi(aiModelOptions.Model)
            ? await GetTextSuggestionAsync(request, aiModelOptions, cancellationToken)
            : await GetChatSuggestionAsync(request, aiModelOptions, cancellationToken);
    }

    /// <summary>
    /// Counts characters, not tokens: with a limit of 4000, a 4500-character prompt keeps its first
    /// 4000 characters, and a 4000-character prompt is returned unchanged.
    /// </summary>
    private static string? TruncatePrompt(string aiModelName, string? promptText)
    {
        if (promptText is null)
            return promptText;

        var length = AiModels.GetMaxPromptLengthForModel(aiModelName);
        return promptText.Length <= length ? promptText : promptText[..length];
    }

    /// <summary>
    /// Builds a legacy completion request from the prompt, the model and the token limit worked out
    /// from the request and the options.
    /// </summary>
    public async Task<AiSuggestTextResponse> GetTextSuggestionAsync(AiSuggestTextRequest request, AiModelOptions aiModelOptions, CancellationToken cancellationToken)
    {
        var createCompletionRequest = new CreateCompletionRequest
        {
            Prompt = request.Text,
            Model = aiModelOptions.Model,
            MaxTokens = request.GetMaxTokens(aiModelOptions),
        };

        var result = await _openAiService.CreateCompletionAsync(createCompletionRequest, cancellationToken);
        // The event fires before success is checked, so failed calls are reported as well as
        // successful ones.
        IAiService.OnSuggestionRequested(this, new SuggestionRequestedEventArgs(request, result));

        if (result.IsSuccess)
        {
            // Only the first choice is used; with no choices the answer text is empty instead of
            // null.
            var choice = result.Choices.FirstOrDefault();
            return new AiSuggestTextResponse
            {
                RequestId = request.RequestId,
                Text = choice?.Text ?? string.Empty,
                RateLimit = GetRateLimit(result),
                HttpStatusCode = result.HttpStatusCode,
            };
        }
        else
        {
            // Used when the service reports failure without an error body.
            var errorMessage = result.Error?.Message ?? AiAssistantConstants.UnknownErrorMessage;

            return new AiSuggestTextResponse
            {
                RequestId = request.RequestId,
                Text = string.Empty,
                ErrorMessage = errorMessage,
                ErrorCode = result.Error?.Code,
                RateLimit = GetRateLimit(result),
                HttpStatusCode = result.HttpStatusCode,
            };
        }
    }

    /// <summary>
    /// Chat variant of the single-answer path; it differs from the legacy one in how the request is
    /// built and in reading the text from the first choice's message content.
    /// </summary>
    public async Task<AiSuggestTextResponse> GetChatSuggestionAsync(AiSuggestTextRequest request, AiModelOptions aiModelOptions, CancellationToken cancellationToken = default)
    {
        var createCompletionRequest = new CreateChatCompletionRequest
        {
            Messages = new List<ChatMessage>
            {
                CreateUserChatMessage(request)
            },
            Model = aiModelOptions.Model,
            MaxTokens = request.GetMaxTokens(aiModelOptions),
        };

        // Writes the whole serialized request, including the prompt and any image reference, to
        // the information log before sending.
        _logger.LogInformation(JsonSerializer.Serialize(createCompletionRequest));

        var result = await _openAiService.CreateChatCompletionAsync(createCompletionRequest, cancellationToken);
        IAiService.OnSuggestionRequested(this, new SuggestionRequestedEventArgs(request, result));

        if (result.IsSuccess)
        {
            var choice = result.Choices.FirstOrDefault();
            return new AiSuggestTextResponse
            {
                RequestId = request.RequestId,
                Text = choice?.Message?.Content ?? string.Empty,
                RateLimit = GetRateLimit(result),
                HttpStatusCode = result.HttpStatusCode,
            };
        }
        else
        {
            var errorMessage = result.Error?.Message ?? AiAssistantConstants.UnknownErrorMessage;

            return new AiSuggestTextResponse
            {
                RequestId = request.RequestId,
                Text = string.Empty,
                ErrorMessage = errorMessage,
                ErrorCode = result.Error?.Code,
                RateLimit = GetRateLimit(result),
                HttpStatusCode = result.HttpStatusCode,
            };
        }
    }

    /// <summary>
    /// Always sends one user message made of content parts: a text part, plus a low-detail image
    /// part only when the request carries a non-empty image value. It is virtual so a subclass can
    /// change how the message is built.
    /// </summary>
    protected virtual ChatMessage CreateUserChatMessage(AiSuggestTextRequest request)
    {
        var textContent = new TextContent
        {
            Text = request.Text ?? string.Empty
        };

        return string.IsNullOrEmpty(request.Image)
            ? ChatMessage.FromUser(new object[] { textContent })
            : ChatMessage.FromUser(new object[]
            {
                textContent,
                new ImageUrlContent
                {
                    ImageUrl = new ImageUrl
                    {
                        Url = request.Image,
                        Detail = ImageDetails.Low
                    }
                }
            });
    }

    /// <summary>
    /// Copies four entries from the response's server statistics into a RateLimit; any key that is
    /// missing leaves that field at its default value.
    /// </summary>
    protected virtual RateLimit GetRateLimit(ResponseBase response)
    {
        response.ServerStatistics.TryGetValue("RemainingRequests", out var remainingRequests);
        response.ServerStatistics.TryGetValue("RemainingTokens", out var remainingTokens);
        response.ServerStatistics.TryGetValue("ResetRequests", out var resetRequests);
        response.ServerStatistics.TryGetValue("ResetTokens", out var resetTokens);

        return new RateLimit
        {
            RemainingRequests = remainingRequests,
            RemainingTokens = remainingTokens,
            ResetRequests = resetRequests,
            ResetTokens = resetTokens
        };
    }

    /// <summary>
    /// Streams chat answers chunk by chunk; unlike the single-answer paths, these responses carry
    /// no HTTP status code.
    /// </summary>
    public async IAsyncEnumerable<AiSuggestTextResponse?> GetChatSuggestionsAsStreamAsync(AiSuggestTextRequest request, AiModelOptions aiModelOptions, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var createCompletionRequest = new CreateChatCompletionRequest
        {
            Messages = new List<ChatMessage>
            {
                CreateUserChatMessage(request)
            },
            Model = aiModelOptions.Model,
            MaxTokens = request.GetMaxTokens(aiModelOptions),
        };

        IAsyncEnumerable<CreateChatCompletionResponse>? response = null;
        // Exceptions thrown by the call that creates the stream, or raised while it is read, are
        // logged and end the sequence, so the caller gets the chunks received before them.
        try
        {
            response = LogStreamErrors(_openAiService.CreateChatCompletionAsStreamAsync(createCompletionRequest, cancellationToken));
        }
        catch (Exception e)
        {
            _logger.LogError("An error occurred while connecting to the completions API: {Exception}", e);
        }

        if (response is null)
            yield break;

        CreateChatCompletionResponse? result = null;
        // The caller's token was already given to the service when the stream was created, so no
        // further token is applied to the iteration itself.
        await foreach (var chunk in response.WithCancellation(CancellationToken.None))
        {
            // Keeps the latest chunk so that the completion event can report the last one
            // received.
            result = chunk;
            if (chunk.IsSuccess)
            {
                var choice = chunk.Choices.FirstOrDefault();
                yield return new AiSuggestTextResponse
                {
                    RequestId = request.RequestId,
                    Text = choice?.Message?.Content ?? string.Empty,
                    RateLimit = GetRateLimit(chunk),
                };
            }
            else
            {
                var errorMessage = chunk.Error?.Message ?? AiAssistantConstants.UnknownErrorMessage;

                // The error message is also placed in Text, so a consumer that only shows text
                // still sees why the stream failed.
                yield return new AiSuggestTextResponse
                {
                    RequestId = request.RequestId,
                    Text = errorMessage,
                    ErrorMessage = errorMessage,
                    ErrorCode = chunk.Error?.Code,
                    RateLimit = GetRateLimit(chunk),
                };
            }
        }

        // This runs only after the stream has been read to the end; if no chunk arrived, or the
        // consumer stops enumerating early, no event is raised.
        if (result is not null)
        {
            IAiService.OnSuggestionRequested(this, new SuggestionRequestedEventArgs(request, result));
        }
    }

    /// <summary>
    /// Relays a service stream; an exception raised while it is read, such as a failed connection,
    /// is logged and ends the sequence.
    /// </summary>
    private async IAsyncEnumerable<T> LogStreamErrors<T>(IAsyncEnumerable<T> stream)
    {
        await using var enumerator = stream.GetAsyncEnumerator();
        while (true)
        {
            try
            {
                if (!await enumerator.MoveNextAsync())
                    yield break;
            }
            catch (Exception e)
            {
                _logger.LogError("An error occurred while connecting to the completions API: {Exception}", e);
                yield break;
            }

            yield return enumerator.Current;
        }
    }

    /// <summary>
    /// Legacy counterpart of the chat stream, reading each chunk's first choice text; its responses
    /// include no rate-limit data.
    /// </summary>
    private async IAsyncEnumerable<AiSuggestTextResponse?> GetTextSuggestionsAsStreamAsync(AiSuggestTextRequest request, AiModelOptions aiModelOptions, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var createCompletionRequest = new CreateCompletionRequest
        {
            Prompt = request.Text,
            Model = aiModelOptions.Model,
            MaxTokens = request.GetMaxTokens(aiModelOptions),
        };

        IAsyncEnumerable<CreateCompletionResponse>? response = null;

        try
        {
            response = LogStreamErrors(_openAiService.CreateCompletionAsStreamAsync(createCompletionRequest, cancellationToken));
        }
        catch (Exception e)
        {
            _logger.LogError("An error occurred while connecting to the completions API: {Exception}", e);
        }

        if (response is null)
            yield break;

        CreateCompletionResponse? result = null;
        // As in the chat stream, no token is added at enumeration time.
        await foreach (var chunk in response.WithCancellation(CancellationToken.None))
        {
            result = chunk;
            if (chunk.IsSuccess)
            {
                var choice = chunk.Choices.FirstOrDefault();
                yield return new AiSuggestTextResponse
                {
                    RequestId = request.RequestId,
                    Text = choice?.Text ?? string.Empty,
                };
            }
            else
            {
                var errorMessage = chunk.Error?.Message ?? AiAssistantConstants.UnknownErrorMessage;
                yield return new AiSuggestTextResponse
                {
                    RequestId = request.RequestId,
                    Text = errorMessage,
                    ErrorMessage = errorMessage,
                    ErrorCode = chunk.Error?.Code,
                };
            }
        }

        if (result is not null)
        {
            // Reports the final chunk only, in the same way as the chat stream.
            IAiService.OnSuggestionRequested(this, new SuggestionRequestedEventArgs(request, result));
        }
    }
}
