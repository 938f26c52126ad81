namespace BELVEMEX.AI.Licensing;

/// <summary>
/// The public key that identifies the BELVEMEX.AI licence server.
/// </summary>
/// <remarks>
/// The key is not secret: holding it lets a client verify what the server signs, and gives nobody
/// the ability to issue (<c>docs/licensing-completion-plan.md</c> §3.9).
/// </remarks>
public static class LensServerAuthority
{
   /// <summary>The authority's public key, decoded; empty when no key is configured.</summary>
   public static byte[] PublicKey => PublicKeyBase64.Length == 0 ? [] : Convert.FromBase64String(PublicKeyBase64);

   /// <summary>
   /// SubjectPublicKeyInfo of the production authority, base64.
   /// </summary>
   public const string PublicKeyBase64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEO+3dnL47XQjTV2T9vFHkBTlp2EX2d2Al6KGNfQFmU/myQptnE/wF7eSGwyBUZfuGocH/sInERp+glSZl53gZMA==";
}
