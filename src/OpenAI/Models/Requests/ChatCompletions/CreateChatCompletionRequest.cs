/*
 * Describes a chat completion request: the ordered message list plus the same sampling and stop
 * options as the text completion request. Messages starts as an empty list, so a request built
 * without messages still serializes an empty array. Stop is an unserialized string view over
 * Stops. Model and Stream keep public setters so they can be set after construction.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Requests.ChatCompletions;

public record CreateChatCompletionRequest : IChatCompletionRequest
{
    /// <summary>
    /// A list of messages comprising the conversation so far.
    /// </summary>
    [JsonPropertyName("messages")]
    public List<ChatMessage> Messages { get; init; } = new();

    /// <summary>
    /// ID of the model to use.
    /// </summary>
    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// The maximum number of tokens to generate in the completion.
    /// The token count of your prompt plus max_tokens cannot exceed the model's context length.
    /// </summary>
    [JsonPropertyName("max_tokens")]
    public int? MaxTokens { get; init; }

    /// <summary>
    /// What sampling temperature to use,
    /// between 0 and 2.
    /// </summary>
    [JsonPropertyName("temperature")]
    public float? Temperature { get; init; }

    /// <summary>
    /// An alternative to sampling with temperature.
    /// The model considers the results of the tokens with top-p probability mass.
    /// </summary>
    [JsonPropertyName("top_p")]
    public float? TopP { get; init; }

    /// <summary>
    /// Up to 4 sequences where the API will stop generating further tokens.
    /// The returned text will not contain the stop sequence.
    /// </summary>
    [JsonPropertyName("stop")]
    public List<string>? Stops { get; init; }

    /// <summary>
    /// This "Stops" in a joined string, used for backwards compatibility for consumers. Will not be serialized.
    /// </summary>
    [JsonIgnore]
    public string? Stop
    {
        // Reading Stop joins every stop sequence with the platform newline; a null Stops gives
        // null.
        get => Stops != null ? string.Join(Environment.NewLine, Stops) : null;
        // Assigning Stop replaces Stops with a one-item list holding the whole string, so a string
        // containing newlines stays one sequence.
        init => Stops = value != null
            ? new List<string>
            {
                value
            }
            : null;
    }

    /// <summary>
    /// Whether to stream back partial progress.
    /// </summary>
    [JsonPropertyName("stream")]
    public bool? Stream { get; set; }
}
