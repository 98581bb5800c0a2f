/*
 * Holds one chat message read from a chat completion response; Role is empty rather than null when
 * the JSON has no role.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions;

public record ChatMessageResponse
{
    [JsonPropertyName("role")]
    public string Role { get; init; } = string.Empty;

    [JsonPropertyName("content")]
    public string Content { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; }
}
