/*
 * Describes an image inside a chat message part: a link or base64 data, plus a detail level
 * written to and read from JSON as the enum name, not a number.
 */
namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    using System.Text.Json.Serialization;

    public record ImageUrl
    {
        /// <summary>
        /// Either a URL of the image or the base64 encoded image data.
        /// </summary>
        [JsonPropertyName("url")]
        public string Url { get; init; } = string.Empty;

        /// <summary>
        /// Specifies the detail level of the image.
        /// </summary>
        [JsonPropertyName("detail")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ImageDetails Detail { get; init; }
    }
}
