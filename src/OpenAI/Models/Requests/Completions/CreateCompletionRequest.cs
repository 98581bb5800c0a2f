/*
 * Describes a text completion request sent as JSON, with nullable options so callers set only what
 * they need. Prompts and Stops are the serialized lists, while Prompt and Stop are string views
 * over them that are never serialized. Setting a view replaces its list with a one-item list, and
 * reading a view joins the list with newlines. Model and Stream have public setters, so they can
 * be filled in after the record is built.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.AiAssistant.OpenAI.Models.Requests.Completions;

public record CreateCompletionRequest : ICompletionRequest
{
    /// <summary>
    /// The prompts to generate completions for, encoded as a string or list of strings
    /// </summary>
    [JsonPropertyName("prompt")]
    public List<string>? Prompts { get; init; }

    /// <summary>
    /// This "Prompts" in a joined string, used for backwards compatibility for consumers. Will not be serialized.
    /// </summary>
    [JsonIgnore]
    public string? Prompt
    {
        // Joining uses the platform newline, so Prompts ["a", "b"] reads as "a\nb" on Linux and
        // "a\r\nb" on Windows; a null list reads as null.
        get => Prompts != null ? string.Join(Environment.NewLine, Prompts) : null;
        // This overwrites Prompts, so if an initializer sets both Prompts and Prompt, the one
        // written last wins; null clears the list.
        init => Prompts = value != null
            ? new List<string>
            {
                value
            }
            : null;
    }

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
        // Stops ["END", "###"] reads back as one newline-joined string, not as separate sequences.
        get => Stops != null ? string.Join(Environment.NewLine, Stops) : null;
        // The whole string becomes a single stop sequence, even if it contains newlines.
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
