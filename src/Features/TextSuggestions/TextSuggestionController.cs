/*
 * Exposes two POST endpoints, each guarded by an API key, that take the same writing request body
 * and pass it to the suggestion service. Suggest waits for the whole result and returns it with
 * status OK. SuggestAsStream passes the raw HTTP response, so the service writes chunks directly
 * and no action result is returned.
 */
using Dorvatix.AiAssistant.Attributes;
using Dorvatix.AiAssistant.Authorization;
using Dorvatix.AiAssistant.Controllers;
using Dorvatix.AiAssistant.Features.TextSuggestions.Models;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.AiAssistant.Features.TextSuggestions;

public class TextSuggestionController : ApiControllerV1Base
{
    private readonly ITextSuggestionService _suggestionService;

    public TextSuggestionController(ITextSuggestionService suggestionService)
    {
        _suggestionService = suggestionService;
    }

    [HttpPost("SuggestAsStream")]
    [AuthorizeApiKey]
    [ValidateInput]
    public Task SuggestAsStream([FromBody] AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        return _suggestionService.SuggestAsStreamAsync(Response, request, cancellationToken);
    }
    [HttpPost("Suggest")]
    [AuthorizeApiKey]
    [ValidateInput]
    public async Task<ActionResult<AiSuggestTextResponse>> Suggest([FromBody] AiSuggestTextRequest request, CancellationToken cancellationToken)
    {
        var result = await _suggestionService.SuggestAsync(request, cancellationToken);
        return Ok(result);
    }
}
