/*
 * Derives a repeatable Guid from string parts. The parts are joined with '|' and UTF-8 encoded,
 * then SHA-256 hashed, and the first 16 hash bytes take version-5 and RFC 4122 variant bits.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

using System.Security.Cryptography;
using System.Text;

internal static class DeterministicIdentityV1
{
    public static Guid CreateGuid(params string[] parts)
    {
        // A null part counts as an empty string.
        var normalized = string.Join(
            '|',
            parts.Select(part => part ?? string.Empty));

        var hashedBytes = SHA256.HashData(
            Encoding.UTF8.GetBytes(normalized));

        Span<byte> guidBytes = stackalloc byte[16];
        hashedBytes.AsSpan(0, 16).CopyTo(guidBytes);

        // deterministic UUIDv5-like shape
        guidBytes[6] = (byte)((guidBytes[6] & 0x0F) | 0x50);
        guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);

        // Reading big-endian keeps the hash byte order, so the stamped byte 6 gives the version
        // digit.
        return new Guid(guidBytes, bigEndian: true);
    }
}
