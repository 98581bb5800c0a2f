/*
 * Adapts the AI service to both endpoints. The whole-result path passes straight through. The
 * streaming path sets an event-stream content type, then writes each non-null chunk's text to the
 * response body and flushes it so the client sees text as it arrives.
 */
using Dorvatix.AiAssistant.AI;
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.AiAssistant.Features.TextSuggestions;

public class TextSuggestionService : ITextSuggestionService
{
    private readonly IAiService _aiService;

    public TextSuggestionService(IAiService aiService)
    {
        _aiService = aiService;
    }

    public async Task SuggestAsStreamAsync(HttpResponse httpResponse, AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        httpResponse.ContentType = "text/event-stream";

        await foreach (var result in _aiService.GetSuggestionsAsStreamAsync(request, cancellationToken))
        {
            // Null items from the stream are skipped without writing anything.
            if (result is null)
            {
                continue;
            }

            // A writer is created and disposed for each chunk, leaving the response body open for
            // the next one; flushing after every write sends the text before the next chunk is
            // awaited.
            await using var writer = new StreamWriter(httpResponse.Body, leaveOpen: true);
            await writer.WriteAsync(result.Text);
            await writer.FlushAsync();
        }
    }

    public Task<AiSuggestTextResponse> SuggestAsync(AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        return _aiService.GetSuggestionAsync(request, cancellationToken);
    }
}
