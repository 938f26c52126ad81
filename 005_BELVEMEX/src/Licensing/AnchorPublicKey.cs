using System;

namespace Licensing;

/// <summary>The vendor's signing key, as SubjectPublicKeyInfo DER.</summary>
public static class AnchorPublicKey
{
    /// <summary>The key, base64.</summary>
    public const string PublicKeyBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEO+3dnL47XQjTV2T9vFHkBTlp2EX2d2Al6KGNfQFmU/myQptnE/wF7eSGwyBUZfuGocH/sInERp+glSZl53gZMA==";

    /// <summary>
    /// The SubjectPublicKeyInfo DER, or empty while <see cref="PublicKeyBase64"/> is empty.
    /// </summary>
    public static byte[] PublicKey => string.IsNullOrWhiteSpace(PublicKeyBase64)
        ? []
        : Convert.FromBase64String(PublicKeyBase64);
}
