/*
 * Carries a text-suggestion request and estimates the tokens left for the reply by subtracting the
 * request text's token count from the model's limit.
 */
using Dorvatix.AiAssistant.Configuration;
using Dorvatix.AiAssistant.Extensions;
using Tiktoken;

namespace Dorvatix.AiAssistant.Features.TextSuggestions.Models;

public record AiSuggestTextRequest
{
    public AiServiceType AiServiceType { get; init; }

    /// <summary>
    /// Keep track of latest request and response pairs 
    /// </summary>
    public string? RequestId { get; init; }
    
    public string? Text { get; set; }

    public string? Image { get; init; }

    public string? Model { get; init; }
}

public static class AiSuggestTextRequestExtensions
{
    public static int GetMaxTokens(this AiSuggestTextRequest request, AiModelOptions aiModelOptions)
    {
        var encoding = TikTokenEncoder.TryCreateForModel(aiModelOptions.Model);

        // Without a Tiktoken encoding for the model, two tokens per character are assumed: a limit
        // of 4000 and 100 characters leave 3800.
        var inputTokens = encoding?.CountTokens(request.Text)
            ?? request.Text!.Length * 2;

        return aiModelOptions.MaxTokens - inputTokens;
    }
}
