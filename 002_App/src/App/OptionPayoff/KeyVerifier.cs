using System.Security.Cryptography;

namespace App.OptionPayoff;

/// <summary>
/// The hash-pinning primitive. Two trust anchors, two pins: <see cref="AuthoritySha256"/>
/// pins the authority key, <see cref="ServerSha256"/> pins the server key.
/// A key that does not hash to its pin is treated exactly like no key at all.
/// </summary>
internal static class KeyVerifier
{
    public static readonly string AuthoritySha256 = "73BBB88D8E2EB1BA94BFFE01E73076E5EC5793F3B89F8063D575B958E7BF8DF4";
    public static readonly string ServerSha256 = "08B473F28A592A12AA8D06E52201272D49944B6E622BDE2183B8EA53C9B3C08B";

    /// <summary><c>true</c> iff <paramref name="key"/> is non-empty and its SHA-256, as hex, equals the pin.</summary>
    public static bool VerifyKeyHash(byte[] key, string pin) =>
        key.Length > 0 &&
        string.Equals(
            Convert.ToHexString(SHA256.HashData(key)),
            pin,
            StringComparison.Ordinal);
}
