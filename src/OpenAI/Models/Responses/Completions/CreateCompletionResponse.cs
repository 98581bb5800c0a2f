/*
 * Completion reply body on top of ResponseBase; Choices starts as an empty list, so code can
 * iterate it even when the reply had no choices field.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses.Completions
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    public record CreateCompletionResponse : ResponseBase
    {
        [JsonPropertyName("id")]
        public string Id { get; init; }

        [JsonPropertyName("model")]
        public string Model { get; init; }
        
        [JsonPropertyName("choices")]
        public List<ChoiceResponse> Choices { get; init; } = new();
        
        [JsonPropertyName("created")]
        public int CreatedAt { get; init; }
    }
}
