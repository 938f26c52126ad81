using System.Security.Cryptography;

namespace App.OptionPayoff;

/// <summary>
/// The hash-pinning primitive. Two trust anchors, two pins: <see cref="AuthoritySha256"/>
/// pins the authority key, <see cref="ServerSha256"/> pins the server key.
/// A key that does not hash to its pin is treated exactly like no key at all.
/// </summary>
internal static class KeyVerifier
{
    public static readonly string AuthoritySha256 = "AUTHORITY_KEY_SHA256_PLACEHOLDER";
    public static readonly string ServerSha256 = "SERVER_KEY_SHA256_PLACEHOLDER";

    /// <summary><c>true</c> iff <paramref name="key"/> is non-empty and its SHA-256, as hex, equals the pin.</summary>
    public static bool VerifyKeyHash(byte[] key, string pin) =>
        key.Length > 0 &&
        string.Equals(
            Convert.ToHexString(SHA256.HashData(key)),
            pin,
            StringComparison.Ordinal);
}
