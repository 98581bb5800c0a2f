/*
 * Names one model and its token limit; Model defaults empty.
 */
namespace Dorvatix.AiAssistant.Configuration;

public record AiModelOptions
{
    public string Model { get; init; } = string.Empty;
    public int MaxTokens { get; init; }
}
