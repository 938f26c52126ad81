using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Licensing;

/// <summary>
/// The machine code: what a user sends so an activation can be issued. A block of one flag byte
/// (protection kind and a bitmask of present slots), a 16-byte SHA-256 head of the anchor's public
/// key and five big-endian hardware values. It is sent as the product's prefix, a dash, then the
/// version byte, the block and two checksum bytes in Crockford Base32, grouped by eight.
/// </summary>
public sealed class MachineCode : IEquatable<MachineCode>
{
    /// <summary>Bytes of the anchor key's SHA-256 kept in the block.</summary>
    public const int AnchorHashLength = 16;
    public const int SlotCount = 5;
    /// <summary>
    /// 1 flag byte + 16 hash bytes + 5 * 4 slot bytes = 37 bytes.
    /// </summary>
    public const int BlockLength = 1 + AnchorHashLength + 4 * SlotCount;
    public const string MachineCodePrefix = "LENS1";

    private const byte MachineCodeVersion = 1;
    /// <summary>Checksum over the prefix, the version and the block.</summary>
    private const int ChecksumLength = 2;
    /// <summary>
    /// 1 + 37 + 2 = 40 bytes, which encode to exactly 64 Base32 characters, or eight groups of
    /// eight.
    /// </summary>
    private const int MachineCodeBytes = 1 + BlockLength + ChecksumLength;

    /// <summary>
    /// The hardware values start at byte 17, right after the flag byte and the hash.
    /// </summary>
    private const int HardwareOffset = 1 + AnchorHashLength;

    private readonly byte[] _block;

    private MachineCode(byte[] fromBuffer) => _block = fromBuffer;

    /// <param name="hardware">One value per slot, in slot order; absent ones are null.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="kind"/> is not a defined kind.</exception>
    /// <exception cref="ArgumentException"><paramref name="hardware"/> is not five slots.</exception>
    public static MachineCode Create(ProtectionKind kind, ReadOnlySpan<byte> anchorPublicKey, IReadOnlyList<uint?> hardware)
    {
        if (!Enum.IsDefined(kind)) throw new ArgumentOutOfRangeException(nameof(kind));
        if (hardware.Count != SlotCount)
            throw new ArgumentException($"Hardware has {SlotCount} slots (one per category).",
                                        nameof(hardware));

        byte[] block = new byte[BlockLength];
        // Bit 0 of the flag byte holds the kind: 1 for Soft, 0 for Tpm.
        block[0] = (byte)(kind == ProtectionKind.Soft ? 1 : 0);
        ComputeAnchorHash(anchorPublicKey).CopyTo(block, 1);
        for (int i = 0; i < SlotCount; i++)
        {
            if (hardware[i] is not { } id) continue;
            // Slot i uses bit i + 1 (2 << i), so slots fill bits 1 to 5 and bits 6 and 7 stay
            // zero, which FromBlock requires.
            block[0] |= (byte)(2 << i);
            // Absent slots are left as zero bytes, which FromBlock also requires.
            BinaryPrimitives.WriteUInt32BigEndian(block.AsSpan(HardwareOffset + 4 * i), id);
        }
        return new MachineCode(block);
    }

    /// <summary>The 16-byte anchor hash.</summary>
    public static byte[] ComputeAnchorHash(ReadOnlySpan<byte> anchorPublicKey)
        => SHA256.HashData(anchorPublicKey)[..AnchorHashLength];

    /// <summary>Parses a block of exactly <see cref="BlockLength"/> bytes; null if it isn't one.</summary>
    internal static MachineCode FromBlock(ReadOnlySpan<byte> block)
    {
        // 0xC0 covers bits 6 and 7, which no slot sets.
        if (block.Length != BlockLength || (block[0] & 0xC0) != 0) return null;
        for (int i = 0; i < SlotCount; i++)
        {
            bool present = (block[0] & (2 << i)) != 0;
            uint id = BinaryPrimitives.ReadUInt32BigEndian(block.Slice(HardwareOffset + 4 * i));
            if (!present && id != 0) return null; // an absent slot must be zero
        }
        // The block is copied, so the caller's buffer can't change the parsed code afterwards.
        return new MachineCode(block.ToArray());
    }

    internal ReadOnlySpan<byte> Block => _block;
    public ProtectionKind Kind => (_block[0] & 1) == 0 ? ProtectionKind.Tpm : ProtectionKind.Soft;
    public ReadOnlySpan<byte> AnchorHashBytes => _block.AsSpan(1, AnchorHashLength);

    /// <summary>Slot <paramref name="source"/>'s value, or null if this machine has none there.</summary>
    public uint? GetHardwareValue(DeviceIdSource source)
        => (_block[0] & (2 << (int)source)) == 0
            ? null
            : BinaryPrimitives.ReadUInt32BigEndian(_block.AsSpan(HardwareOffset + 4 * (int)source));

    /// <summary>How many hardware slots this code reports.</summary>
    public int HardwareCount => Enum.GetValues<DeviceIdSource>().Count(source => GetHardwareValue(source) != null);

    /// <summary>How many hardware slots both codes report with the same value.</summary>
    public int CountMatchingSlots(MachineCode other) => Enum.GetValues<DeviceIdSource>().Count(source
        => GetHardwareValue(source) is { } own && other.GetHardwareValue(source) is { } theirs && own == theirs);

    /// <summary>
    /// Whether both codes name the same device anchor. Identity is the protection kind and the
    /// anchor key, never the display form.
    /// </summary>
    public bool MatchesAnchor(MachineCode other)
        => Kind == other.Kind && AnchorHashBytes.SequenceEqual(other.AnchorHashBytes);

    /// <summary>The same code whatever the letter case or grouping.</summary>
    public bool Equals(MachineCode other)
    {
        // Only the block is compared. The version, the checksum and the prefix are not part of
        // equality.
        return other != null && _block.AsSpan().SequenceEqual(other._block);
    }

    public override bool Equals(object obj) => Equals(obj as MachineCode);
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.AddBytes(_block);
        return hash.ToHashCode();
    }

    /// <summary>This code in grouped Base32, ready for a client to paste.</summary>
    public override string ToString() => GetMachineCode();

    /// <summary>
    /// This code as one copyable string: the product prefix, a dash, then the version byte, the
    /// block and the checksum in Base32, grouped by eight characters.
    /// </summary>
    public string GetMachineCode() => GetMachineCode(Product.Lens);

    public string GetMachineCode(Product product)
    {
        byte[] code = new byte[MachineCodeBytes];
        code[0] = MachineCodeVersion;
        _block.CopyTo(code, 1);
        // The checksum covers the version byte and the block, salted with the prefix, so a code
        // pasted under another product's prefix fails its check.
        Checksum(product.MachineCodePrefix, code.AsSpan(0, 1 + BlockLength)).CopyTo(code.AsSpan(1 + BlockLength));
        return product.MachineCodePrefix + "-" + Base32Codec.FormatGrouped(Base32Codec.Encode(code), 8);
    }

    /// <summary>Parses <see cref="GetMachineCode()"/>'s output (any letter case, any grouping); null if it isn't one.</summary>
    public static MachineCode Parse(string text) => Parse(text, Product.Lens);

    public static MachineCode Parse(string text, Product product)
    {
        string value = text?.Trim() ?? string.Empty;
        string prefix = product.MachineCodePrefix;
        // The remainder after the prefix still starts with the dash, which the decoder skips.
        if (!value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return null;

        byte[] code = Base32Codec.DecodeExact(value[prefix.Length..], MachineCodeBytes);
        // A wrong version or a checksum mismatch both give null, the same as malformed text.
        if (code == null || code[0] != MachineCodeVersion || !Checksum(prefix, code.AsSpan(0, 1 + BlockLength))
                .AsSpan().SequenceEqual(code.AsSpan(1 + BlockLength))) return null;

        return FromBlock(code.AsSpan(1, BlockLength));
    }

    /// <summary>Parses a code with whichever product prefix it carries.</summary>
    public static MachineCode ParseAnyProduct(string text, out Product product)
    {
        // The first product whose prefix and checksum both match wins, so the order of Product.All
        // decides the result if one prefix starts another.
        foreach (var candidate in Product.All)
        {
            var code = Parse(text, candidate);
            if (code != null)
            {
                product = candidate;
                return code;
            }
        }

        product = null;
        return null;
    }

    /// <summary>
    /// SHA-256 over the prefix and the code's body, truncated. A typing check: it tells a
    /// mistyped code apart without needing the anchor key.
    /// </summary>
    private static byte[] Checksum(string prefix, ReadOnlySpan<byte> body)
    {
        byte[] hashed = new byte[prefix.Length + body.Length];
        // The prefix is encoded as ASCII. Any non-ASCII character would hash as '?'.
        Encoding.ASCII.GetBytes(prefix.AsSpan(), hashed);
        body.CopyTo(hashed.AsSpan(prefix.Length));
        return SHA256.HashData(hashed)[..ChecksumLength];
    }
}
