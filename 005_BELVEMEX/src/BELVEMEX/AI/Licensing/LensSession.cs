/*
 * Builds and checks the two messages of a session handshake: a device's proof over a server nonce
 * and a license id, and the bytes a server's grant is signed over. The client signs the proof with
 * its device anchor through Prove, and the server checks it with VerifyProof against the device's
 * public key. VerifyGrant checks the grant bytes against the server's P-256 key, with the
 * product's grant domain first, so a grant for one product does not verify for another. The
 * overloads without a product use Lens.
 */
namespace BELVEMEX.AI.Licensing;

using System.Buffers.Binary;

/// <summary>
/// The device proof and the server's grant (<c>docs/spec.md</c> §3.16) — two short messages,
/// named apart from <see cref="SessionToken"/> (§3.6). The grant names an <c>AnchorHash</c> and
/// nothing here hashes an anchor — one software's anchor hashes neither another's identity nor
/// a machine code.
/// </summary>
public static class LensSession
{
    public const int NonceLength = 32;
    public const int TokenLength = 32;
    public const int TokenHashLength = 32;

    public static byte[] Prove(IDeviceAnchor anchor, ReadOnlySpan<byte> nonce, ulong licenseId) =>
        DeviceSignature.Sign(anchor, DeviceSignaturePurpose.SessionProof, ProofPayload(nonce, licenseId));

    /// <summary>
    /// A nonce of the wrong length is refused before any signature work is done.
    /// </summary>
    public static bool VerifyProof(
        ReadOnlySpan<byte> devicePublicKey, ReadOnlySpan<byte> nonce, ulong licenseId, ReadOnlySpan<byte> proof) =>
        nonce.Length == NonceLength && DeviceSignature.Verify(
            devicePublicKey, DeviceSignaturePurpose.SessionProof, ProofPayload(nonce, licenseId), proof);

    public static byte[] GrantMessage(SessionGrant grant) => GrantMessage(grant, LicenseProduct.Lens);

    public static byte[] GrantMessage(SessionGrant grant, LicenseProduct product)
    {
        if (grant.Nonce.Length != NonceLength || grant.AnchorHash.Length != 16 ||
            grant.TokenHash.Length != TokenHashLength ||
            (grant.ClientNonce is { } c && c.Length != NonceLength))
            throw new ArgumentException(
                $"the nonce, the anchor hash and the token hash are {NonceLength}/16/{TokenHashLength} bytes, " +
                $"and the client nonce {NonceLength} when present",
                nameof(grant));
        // License id, then server time and expiry as Unix milliseconds, each 8 bytes big-endian,
        // in that order.
        var times = new byte[24];
        BinaryPrimitives.WriteUInt64BigEndian(times, grant.LicenseId);
        BinaryPrimitives.WriteInt64BigEndian(times.AsSpan(8), grant.ServerTime.ToUnixTimeMilliseconds());
        BinaryPrimitives.WriteInt64BigEndian(times.AsSpan(16), grant.ExpiresUtc.ToUnixTimeMilliseconds());
        // Order: domain, nonce (32), anchor hash (16), token hash (32), times (24), then the
        // client nonce (32) if there is one.
        var message = new List<byte>();
        foreach (var b in product.GrantDomain.Span) message.Add(b);
        message.AddRange(grant.Nonce);
        message.AddRange(grant.AnchorHash);
        message.AddRange(grant.TokenHash);
        message.AddRange(times);
        message.AddRange(grant.ClientNonce ?? []);
        return message.ToArray();
    }

    public static bool VerifyGrant(ReadOnlySpan<byte> serverPublicKey, SessionGrant grant, ReadOnlySpan<byte> signature) =>
        VerifyGrant(serverPublicKey, grant, signature, LicenseProduct.Lens);

    public static bool VerifyGrant(
        ReadOnlySpan<byte> serverPublicKey, SessionGrant grant, ReadOnlySpan<byte> signature, LicenseProduct product)
    {
        // GrantMessage throws on wrong field lengths, and catching that makes a malformed grant
        // read as unverified.
        try { return P256.Verify(serverPublicKey, GrantMessage(grant, product), signature); }
        catch (ArgumentException) { return false; }
    }

    /// <summary>
    /// A 32-byte nonce followed by the 8-byte big-endian id gives a 40-byte payload.
    /// </summary>
    private static byte[] ProofPayload(ReadOnlySpan<byte> nonce, ulong licenseId)
    {
        var id = new byte[8];
        BinaryPrimitives.WriteUInt64BigEndian(id, licenseId);
        return [.. nonce, .. id];
    }
}
