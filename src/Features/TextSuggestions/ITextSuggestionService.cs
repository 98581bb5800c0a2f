/*
 * Answers text suggestion requests, whole or streamed to the HTTP response.
 */
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.AiAssistant.Features.TextSuggestions;

public interface ITextSuggestionService
{
    Task SuggestAsStreamAsync(HttpResponse httpResponse, AiSuggestTextRequest request, CancellationToken cancellationToken);

    Task<AiSuggestTextResponse> SuggestAsync(AiSuggestTextRequest request, CancellationToken cancellationToken);
}
