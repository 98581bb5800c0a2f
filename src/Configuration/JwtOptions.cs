/*
 * Settings for issuing and checking JSON web tokens: a required signing secret, optional issuer
 * and audience whose checks are on by default, and token lifetimes in seconds.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dorvatix.AiAssistant.Configuration;

public record JwtOptions
{
    public required string SecretKey { get; init; }
    public string Issuer { get; init; } = string.Empty;
    public string Audience { get; init; } = string.Empty;
    public bool ValidateIssuer { get; init; } = true;
    public bool ValidateAudience { get; init; } = true;
    /// <summary>
    /// 3600 seconds is one hour.
    /// </summary>
    public long AccessTokenExpirationInSeconds { get; init; } = 3600;
    /// <summary>
    /// 2592000 seconds is 30 days (30 × 86400).
    /// </summary>
    public long RefreshTokenExpirationInSeconds { get; init; } = 2592000;

    /// <summary>
    /// Copies all seven properties so 'with' copies keep every value.
    /// </summary>
    [SetsRequiredMembers]
    protected JwtOptions(JwtOptions original)
    {
        SecretKey = original.SecretKey;
        Issuer = original.Issuer;
        Audience = original.Audience;
        ValidateIssuer = original.ValidateIssuer;
        ValidateAudience = original.ValidateAudience;
        AccessTokenExpirationInSeconds = original.AccessTokenExpirationInSeconds;
        RefreshTokenExpirationInSeconds = original.RefreshTokenExpirationInSeconds;
    }

    public JwtOptions()
    {
    }
}
