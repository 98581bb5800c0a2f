/*
 * Holds connection settings for either OpenAI or Azure OpenAI and derives the API version and base
 * URL from AiProviderType when they are not set. A derived value is worked out on first read and
 * cached in its backing field, and an explicit set always replaces it. Validate reads these same
 * properties, so it fills in the defaults and then fails on any that end up empty.
 */
using System.Diagnostics.CodeAnalysis;
using Dorvatix.AiAssistant.OpenAI;

namespace Dorvatix.AiAssistant.Configuration;

/// <summary>
/// Options for the OpenAI integration.
/// </summary>
/// <remarks>
/// Supports both OpenAI and Azure OpenAI.
/// </remarks>
public record OpenAiOptions
{
    private const string _openAiDefaultApiVersion = "v1";
    private const string _openAiDefaultBaseDomain = "https://api.openai.com/";
    private const string _azureOpenAiDefaultApiVersion = "2023-09-01-preview";

    /// <summary>
    /// Null means unset and unread, so the getter still has to resolve the provider default.
    /// </summary>
    private string? _apiVersion;

    private string? _apiBaseUrl;

    public AiModelOptions TextGenerationModel { get; init; } = new();

    public AiModelOptions VisionModel { get; init; } = new();

    public AiProviderType AiProviderType { get; init; }

    public required string ApiKey { get; init; }

    public string ApiVersion
    {
        // Example: with AiProviderType OpenAI and nothing set, the first read stores and returns
        // "v1"; an undefined enum value throws instead and caches nothing.
        get =>
            _apiVersion ??= AiProviderType switch
            {
                AiProviderType.OpenAI => _openAiDefaultApiVersion,
                AiProviderType.AzureAI => _azureOpenAiDefaultApiVersion,
                _ => throw new ArgumentOutOfRangeException(nameof(AiProviderType))
            };
        set => _apiVersion = value;
    }

    public string ApiBaseUrl
    {
        // For Azure the resource name becomes the host's subdomain; without one the URL is empty,
        // which Validate then rejects.
        get =>
            _apiBaseUrl ??= AiProviderType switch
            {
                AiProviderType.OpenAI => _openAiDefaultBaseDomain,
                AiProviderType.AzureAI => AzureResourceName is not null
                    ? $"https://{AzureResourceName}.openai.azure.com/"
                    : string.Empty,
                _ => throw new ArgumentOutOfRangeException(nameof(AiProviderType))
            };
        set => _apiBaseUrl = value;
    }

    public string? OpenAiOrganization { get; init; }

    /// <summary>
    /// Not used with OpenAI. Sets the built deployment name (or the deployment id).
    /// </summary>
    /// <example>gpt-testing</example>
    public string? AzureDeploymentId { get; init; }

    /// <summary>
    /// Not used with OpenAI.
    /// </summary>
    /// <example>company-testing</example>
    public string? AzureResourceName { get; init; }

    /// <summary>
    /// Throws ArgumentNullException naming the first of ApiKey, ApiVersion or ApiBaseUrl that is
    /// null or empty, checked in that order.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrEmpty(ApiKey))
        {
            throw new ArgumentNullException(nameof(ApiKey));
        }

        if (string.IsNullOrEmpty(ApiVersion))
        {
            throw new ArgumentNullException(nameof(ApiVersion));
        }

        if (string.IsNullOrEmpty(ApiBaseUrl))
        {
            throw new ArgumentNullException(nameof(ApiBaseUrl));
        }
    }

    [SetsRequiredMembers]
    protected OpenAiOptions(OpenAiOptions original)
    {
        // Copies the backing fields rather than the properties, so a 'with' copy that changes
        // AiProviderType resolves its own default unless a value was already read or set.
        _apiVersion = original._apiVersion;
        _apiBaseUrl = original._apiBaseUrl;
        TextGenerationModel = original.TextGenerationModel;
        VisionModel = original.VisionModel;
        AiProviderType = original.AiProviderType;
        ApiKey = original.ApiKey;
        OpenAiOrganization = original.OpenAiOrganization;
        AzureDeploymentId = original.AzureDeploymentId;
        AzureResourceName = original.AzureResourceName;
    }

    public OpenAiOptions()
    {
    }
}
