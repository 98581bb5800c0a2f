/*
 * The detail level at which the model looks at an image.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Shared
{
    public enum ImageDetails
    {
        [JsonStringEnumMemberName("auto")]
        Auto,
        [JsonStringEnumMemberName("low")]
        Low,
        [JsonStringEnumMemberName("high")]
        High
    }
}
