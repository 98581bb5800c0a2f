/*
 * Wraps an ImageUrl as a message content part whose type field is always written as image_url.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    using System.Text.Json.Serialization;

    public record ImageUrlContent : IChatMessageContent
    {
        [JsonPropertyName("type")]
        public string Type => "image_url";

        [JsonPropertyName("image_url")]
        public ImageUrl ImageUrl { get; init; } = new();
    }
}
