namespace BELVEMEX.AI.Licensing;

/// <summary>
/// What a successful activation or validation returns from the licence server.
/// </summary>
/// <param name="Nonce">The server's nonce for this answer.</param>
/// <param name="LicenseId">The licence this answer is about.</param>
/// <param name="AnchorHash">The anchor hash that was <i>accepted</i>, which is
/// not necessarily the one presented (see <see cref="DeviceIdentity.AnchorHash"/>).</param>
/// <param name="ServerTime">The server's clock when it answered.</param>
/// <param name="ExpiresUtc">When this grant stops being valid.</param>
/// <param name="TokenHash">Hash of the session token issued with the grant.</param>
/// <param name="ClientNonce">The nonce the client sent with its request, when one was echoed.</param>
public sealed record SessionGrant(
   byte[] Nonce,
   ulong LicenseId,
   byte[] AnchorHash,
   DateTimeOffset ServerTime,
   DateTimeOffset ExpiresUtc,
   byte[] TokenHash,
   byte[]? ClientNonce = null);
