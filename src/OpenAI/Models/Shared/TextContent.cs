/*
 * A plain-text message content part; its type field is fixed to text and Text defaults to empty.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    using System.Text.Json.Serialization;

    public record TextContent : IChatMessageContent
    {
        [JsonPropertyName("type")]
        public string Type => "text";

        [JsonPropertyName("text")]
        public string Text { get; init; } = string.Empty;
    }
}
