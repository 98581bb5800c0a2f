/*
 * Represents one message in a chat completion request, serialized as role, content and optional
 * name. Content is typed as object, so System.Text.Json writes whatever runtime value it holds.
 * The static factories set Role from OpenAiConstants.ChatMessageRoles.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;

public record ChatMessage
{
    /// <summary>
    /// The role of the messages author
    /// </summary>
    [JsonPropertyName("role")] public string Role { get; init; } = string.Empty;

    /// <summary>
    /// the contents of the message.
    /// content is required for all messages
    /// </summary>
    [JsonPropertyName("content")] public object? Content { get; init; }

    /// <summary>
    /// The name of the author of the message
    /// </summary>
    [JsonPropertyName("name")] public string? Name { get; init; }

    /// <summary>
    /// Each factory stores content unchecked and leaves Name null unless one is passed.
    /// </summary>
    public static ChatMessage FromSystem(object content, string? name = null) => new()
        { Role = OpenAiConstants.ChatMessageRoles.System, Content = content, Name = name };
    public static ChatMessage FromUser(object content, string? name = null) => new()
        { Role = OpenAiConstants.ChatMessageRoles.User, Content = content, Name = name };
    public static ChatMessage FromAssistant(object content, string? name = null) => new()
        { Role = OpenAiConstants.ChatMessageRoles.Assistant, Content = content, Name = name };
}
