/*
 * Top-level settings record pairing the assistant options with the token options; SectionName is
 * this block's configuration key, and the copy constructor shares both nested records instead of
 * cloning them.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.AiAssistant.Configuration;

public record DorvatixOptions
{
    public const string SectionName = "Dorvatix";

    public required AiAssistantOptions AiAssistantOptions { get; init; }

    public required JwtOptions JwtOptions { get; init; }

    [SetsRequiredMembers]
    protected DorvatixOptions(DorvatixOptions original)
    {
        AiAssistantOptions = original.AiAssistantOptions;
        JwtOptions = original.JwtOptions;
    }

    public DorvatixOptions()
    {
    }
}
