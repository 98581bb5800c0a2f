/*
 * One alternative from a completion reply; Text and FinishReason are required members, while Index
 * is nullable and may be absent.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses.Completions
{
    using System.Text.Json.Serialization;

    public record ChoiceResponse
    {
        [JsonPropertyName("text")]
        public required string Text { get; init; }

        [JsonPropertyName("index")]
        public int? Index { get; init; }
        
        [JsonPropertyName("finish_reason")]
        public required string FinishReason { get; init; }
    }
}
