/*
 * Gets text suggestions from the AI service, whole or as a stream, and announces each finished
 * request through the static OnSuggestionRequested handler.
 */
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;

namespace Dorvatix.AiAssistant.AI;

public interface IAiService
{
    /// <summary>
    /// Raised after each suggestion request with the request and the service's result.
    /// </summary>
    public static EventHandler<SuggestionRequestedEventArgs> OnSuggestionRequested = delegate { };

    Task<AiSuggestTextResponse> GetSuggestionAsync(AiSuggestTextRequest request, CancellationToken cancellationToken);

    IAsyncEnumerable<AiSuggestTextResponse?> GetSuggestionsAsStreamAsync(AiSuggestTextRequest request, CancellationToken cancellationToken);
}
