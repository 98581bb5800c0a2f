/*
 * One chat choice, whether from a full reply or a streamed chunk: the delta and message JSON
 * fields both read and write the same Message value, so either one fills it.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions
{
    using System.Text.Json.Serialization;

    public record ChatChoiceResponse
    {
        [JsonPropertyName("delta")]
        public ChatMessageResponse Delta { get => Message; set => Message = value; }
        
        [JsonPropertyName("message")]
        public ChatMessageResponse Message { get; set; }

        /// <summary>
        /// Reason why model stopped completion. Values Stop, Length or
        /// ContentFilter
        /// </summary>
        [JsonPropertyName("finish_reason")]
        public string FinishReason { get; init; }
    }
}
