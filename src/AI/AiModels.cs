/*
 * Known model names plus lookups that say whether a model uses the legacy API and give its token
 * and prompt-length limits, with defaults for unlisted names.
 */
namespace Dorvatix.AiAssistant.AI;

/// <summary>
/// Use in `AiModelOptions.Model`.
/// </summary>
public static class AiModels
{
    public const string Gpt4o = "gpt-4o";
    public const string Gpt4 = "gpt-4";
    public const string Gpt4Vision = "gpt-4-vision-preview";
    public const string Gpt35Turbo = "gpt-3.5-turbo";
    public const string Gpt35TurboInstruct = "gpt-3.5-turbo-instruct";

    /// <summary>
    /// True only for gpt-3.5-turbo-instruct.
    /// </summary>
    public static bool UseLegacyApi(string model) =>
        model switch
        {
            Gpt35TurboInstruct => true,
            _ => false
        };

    /// <summary>
    /// Every name currently gets 4096, because the single mapped entry and the fallback are both
    /// 4096.
    /// </summary>
    public static int GetMaxTokensForModel(string model) =>
        _modelMaxTokensMapping.GetValueOrDefault(model, 4096);

    /// <summary>
    /// Example: gpt-3.5-turbo-instruct gives 800 and gpt-4 gives 2000; an unlisted name such as
    /// gpt-4-vision-preview, or a null entry, falls back to 2000.
    /// </summary>
    public static int GetMaxPromptLengthForModel(string model) =>
        _maxPromptLengthMapping.GetValueOrDefault(model, 2000) ?? 2000;

    // https://platform.openai.com/docs/models/gpt-3-5
    private static readonly Dictionary<string, int> _modelMaxTokensMapping = new()
    {
        // Doesn't specify max tokens. Assuming it's the same as its output, which is 4096.
        // https://platform.openai.com/docs/models/gpt-3-5#gpt-3-5-turbo-instruct
        [Gpt35TurboInstruct] = 4096
    };

    private static readonly Dictionary<string, int?> _maxPromptLengthMapping = new()
    {
        [Gpt4o] = 2000,
        [Gpt4] = 2000,
        [Gpt35TurboInstruct] = 800
    };
}
