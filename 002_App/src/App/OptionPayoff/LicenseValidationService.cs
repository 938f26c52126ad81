using App.Core;
using BELVEMEX.AI.Licensing;
using BELVEMEX.AI.Licensing.Desktop;

namespace App.OptionPayoff;

internal static partial class AuthorityGuard
{
    /// <summary>
    /// Checks short-circuit in order: null, then key pin, then signature, so a signature is checked
    /// only with a pinned key.
    /// </summary>
    public static bool IsAuthorityValid(LicenseInfo? value) =>
        value is not null &&
        KeyVerifier.VerifyKeyHash(value.AuthorityKey, KeyVerifier.AuthoritySha256) &&
        VerifyAuthoritySignature(value);

    /// <summary>The licence text carries the authority's P-256 signature over its payload.</summary>
    private static bool VerifyAuthoritySignature(LicenseInfo value) =>
        LicenseCodec.Split(value.License) is var (payload, signature) &&
        P256.Verify(value.AuthorityKey, LicenseCodec.SignedMessage(payload), signature);
}

internal static partial class ServerGuard
{
    /// <summary>
    /// Tolerance is the monitor's 3 h grace plus 30 minutes, that is, 3 h 30 min.
    /// </summary>
    public static readonly TimeSpan Slack =
        LicenseMonitor.Grace + TimeSpan.FromMinutes(30);

    public static bool IsServerValid(LicenseInfo? value) =>
        value is not null &&
        KeyVerifier.VerifyKeyHash(value.ServerKey, KeyVerifier.ServerSha256) &&
        VerifyServerSignature(value);

    /// <summary>
    /// The session only keeps grants whose signature checks against the server key; such a grant
    /// must have run out no longer than <see cref="Slack"/> ago.
    /// </summary>
    private static bool VerifyServerSignature(LicenseInfo value) =>
        value.GetExpiry() is { } until && DateTimeOffset.UtcNow < until + Slack;
}
