/*
 * Reads a chat completion reply, adding a choices list to ResponseBase; Choices stays an empty
 * list when the field is missing.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Responses.ChatCompletions;

public record CreateChatCompletionResponse : ResponseBase
{
    /// <summary>
    /// A list of chat completion choices. Can be more than one if "n" is greater than 1.
    /// </summary>
    [JsonPropertyName("choices")]
    public List<ChatChoiceResponse> Choices { get; init; } = new();
}
