using System.Buffers.Binary;
using System.Text;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// A device identity: the record the device contributes, and the form it is shown and compared
/// in.
/// </summary>
/// <remarks>
/// <para>
/// This is the type that <c>docs/licensing-system.md</c> §3 names. Everything that identifies a
/// device goes through it, so the binding check, the binding request and the device detail on the
/// server are structurally the same check.
/// </para>
/// <para>
/// <b>What it contains</b> is a <i>hash</i> of the anchor public key, not the key itself. A
/// public key is not secret, so sending it would be harmless - but reducing it to a truncated
/// SHA-256 lets the comparison keep working while keeping the key itself out of a machine code.
/// </para>
/// <para>
/// <b>Survival</b> is left to the caller: <see cref="HardwareMatches"/> counts the slots two
/// identities agree on, so losing one component to an upgrade need not mean rebinding the device.
/// What this does <i>not</i> claim to do is defeat determined hardware spoofing -
/// <c>docs/anti-piracy.md</c> §5 says the same and the product must not be marketed around it.
/// </para>
/// </remarks>
public sealed class DeviceIdentity : IEquatable<DeviceIdentity>
{
   /// <summary>Bytes kept from the truncated anchor-key hash.</summary>
   public const int AnchorHashLength = 16;

   /// <summary>Number of general hardware slots.</summary>
   public const int SlotCount = 5;

   /// <summary>Bytes of the identity block.</summary>
   public const int BlockLength = 1 + AnchorHashLength + SlotCount * sizeof(uint);

   /// <summary>Prefix of the Lens machine code.</summary>
   public const string MachineCodePrefix = "LENS1";

   /// <summary>
   /// The first payload byte is this version, and parsing rejects any other value.
   /// </summary>
   private const byte MachineCodeVersion = 1;
   private const int ChecksumLength = 2;
   /// <summary>
   /// The payload is 1 + 37 + 2 = 40 bytes, which encodes to exactly 64 characters and shows as
   /// eight groups of eight.
   /// </summary>
   private const int MachineCodeBytes = 1 + BlockLength + ChecksumLength;

   // The block is one discriminator byte, then the anchor hash, then the slots. The discriminator
   // holds the soft-anchor flag in bit 0, one present bit per slot in bits 1 to 5, and the block
   // version in the top two bits (zero for this layout).
   private const byte SoftAnchorFlag = 0b0000_0001;
   private const int PresentBitOffset = 1;   // bits 1,2,3,4,5

   private readonly byte[] _block;

   private DeviceIdentity(byte[] block)
   {
      _block = block;
   }

   /// <summary>
   /// Builds an identity from what a device collected.
   /// </summary>
   /// <param name="kind">The anchor, for the software/hardware bit.</param>
   /// <param name="anchorPublicKey">The anchor's public key, exactly as exported.</param>
   /// <param name="hardware">Five <see cref="HardwareIds"/> values, with <c>null</c> for a class the device does not have.</param>
   public static DeviceIdentity Create(AnchorKind kind, ReadOnlySpan<byte> anchorPublicKey, IReadOnlyList<uint?> hardware)
   {
      // An undefined kind value is refused so that the soft flag always reflects a real anchor
      // kind.
      if (!Enum.IsDefined(kind))
         throw new ArgumentOutOfRangeException(nameof(kind));
      // The slot count is fixed by the block layout. Five slots of 4 bytes take up bytes 17 to 36.
      if (hardware.Count != SlotCount)
         throw new ArgumentException($"exactly {SlotCount} hardware slots", nameof(hardware));

      var block = new byte[BlockLength];

      // The block starts with a zeroed discriminator, so all present bits begin clear.
      block[0] = kind == AnchorKind.Soft ? SoftAnchorFlag : (byte)0;

      AnchorHash(anchorPublicKey).CopyTo(block, 1);

      for (var slot = 0; slot < SlotCount; slot++)
      {
         if (hardware[slot] is not { } value)
         {
            // Present bit and value both stay zero, so the slot is not counted as matching a
            // same-valued slot on a device that does report one.
            continue;
         }

         // Slot n sets bit n + 1. Slot 2, for example, sets 0x08.
         block[0] |= (byte)(1 << (PresentBitOffset + slot));
         // Slot values are written big-endian, which matches how FromBlock and Hardware read them
         // back.
         BinaryPrimitives.WriteUInt32BigEndian(block.AsSpan(HardwareOffset + sizeof(uint) * slot), value);
      }
      return new DeviceIdentity(block);
   }

   /// <summary>The truncated hash a record carries in place of an anchor public key.</summary>
   public static byte[] AnchorHash(ReadOnlySpan<byte> anchorPublicKey)
      => [.. System.Security.Cryptography.SHA256.HashData(anchorPublicKey)[..AnchorHashLength]];

   /// <summary>Parses a block, or <see langword="null"/> for the wrong length or an unknown version.</summary>
   internal static DeviceIdentity? FromBlock(ReadOnlySpan<byte> block)
   {
      // A non-zero value in the top two bits is a block version this layout does not know, so the
      // block is rejected.
      if (block.Length != BlockLength || (block[0] & 0b1100_0000) != 0)
         return null;

      // A slot marked as absent must carry a zero value, or there are two ways of spelling the
      // same slot - which would make two blocks compare unequal while describing the same
      // device.
      for (var slot = 0; slot < SlotCount; slot++)
      {
         if ((block[0] & (1 << (PresentBitOffset + slot))) == 0
             && BinaryPrimitives.ReadUInt32BigEndian(block.Slice(HardwareOffset + sizeof(uint) * slot)) != 0)
            return null;
      }
      // The span is copied so that the identity owns its bytes and later changes to the caller's
      // buffer cannot alter it.
      return new DeviceIdentity(block.ToArray());
   }

   /// <summary>The 37-byte block. Internal because it is a wire format, not an API.</summary>
   internal ReadOnlySpan<byte> Block => _block;

   /// <summary>
   /// A clear bit 0 reads as Tpm, which matches how Create encodes the kind.
   /// </summary>
   public AnchorKind Kind => (_block[0] & SoftAnchorFlag) != 0 ? AnchorKind.Soft : AnchorKind.Tpm;

   /// <summary>Sixteen bytes; the anchor public key is not stored whole.</summary>
   public ReadOnlySpan<byte> AnchorHashBytes => _block.AsSpan(1, AnchorHashLength);

   /// <summary>The value for <paramref name="slot"/>, or <c>null</c> when it was not reported.</summary>
   public uint? Hardware(HardwareSlot slot)
   {
      return (_block[0] & (1 << (PresentBitOffset + (int)slot))) == 0
         ? null
         : BinaryPrimitives.ReadUInt32BigEndian(_block.AsSpan(HardwareOffset + sizeof(uint) * (int)slot));
   }

   /// <summary>How many slots this device reported, for the device-replacement policy (§3).</summary>
   public int HardwareCount
      => Enum.GetValues<HardwareSlot>().Count(s => Hardware(s) is not null);

   /// <summary>How many slots two identities agree on.</summary>
   public int HardwareMatches(DeviceIdentity other)
      => Enum.GetValues<HardwareSlot>().Count(s => Hardware(s) is { } a && other.Hardware(s) == a);

   /// <summary>Whether two identities claim the same anchor, which is what survives a re-collection.</summary>
   public bool SameAnchor(DeviceIdentity other)
      => Kind == other.Kind && AnchorHashBytes.SequenceEqual(other.AnchorHashBytes);

   /// <summary>
   /// The slots start right after the discriminator and the 16-byte anchor hash, at byte 17.
   /// </summary>
   const int HardwareOffset = 1 + AnchorHashLength;

   /// <summary>
   /// The machine code shown to the customer: the identity block with a short checksum, grouped
   /// in eights, under the product's own prefix (<see cref="LicenseProduct.MachineCodePrefix"/>).
   /// </summary>
   public string ToMachineCode()
      => ToMachineCode(LicenseProduct.Lens);

   /// <summary>The form a given product's copies generate - see <see cref="ToMachineCode()"/>.</summary>
   public string ToMachineCode(LicenseProduct product)
   {
      // A version byte, the block, then the checksum over both.
      var payload = new byte[MachineCodeBytes];
      // The version byte goes inside the checksummed body, so a changed version also fails the
      // checksum.
      payload[0] = MachineCodeVersion;
      _block.CopyTo(payload, 1);

      // The checksum covers the product prefix as well, so a code for one product is not valid -
      // even by checksum alone - for another.
      Checksum(product.MachineCodePrefix, payload.AsSpan(0, 1 + BlockLength)).CopyTo(payload.AsSpan(1 + BlockLength));

      // The prefix is attached outside the base32 text. The dash after it, and the dashes between
      // groups, are ignored when the code is decoded.
      return product.MachineCodePrefix + "-" + Crockford.Group(Crockford.Encode(payload), 8);
   }

   /// <summary>
   /// Parses a machine code back into an identity, or <see langword="null"/> for anything that is
   /// not one - including a code for a <i>different</i> product, which looks well-formed because
   /// the checksum covers the prefix. Grouping and case are not significant; the prefix is.
   /// </summary>
   public static DeviceIdentity? ParseMachineCode(string? text)
      => ParseMachineCode(text, LicenseProduct.Lens);

   /// <summary>As <see cref="ParseMachineCode(string?)"/>, for a specific product's layout.</summary>
   public static DeviceIdentity? ParseMachineCode(string? text, LicenseProduct product)
   {
      // Surrounding whitespace is dropped. A null input becomes empty text and fails the prefix
      // test.
      var trimmed = text?.Trim() ?? string.Empty;
      var prefix = product.MachineCodePrefix;
      if (!trimmed.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
         return null;

      // Everything after the prefix must decode to exactly 40 bytes, so a code that is too short
      // or too long returns null.
      var payload = Crockford.Decode(trimmed[prefix.Length..], MachineCodeBytes);
      if (payload is null || payload[0] != MachineCodeVersion)
         return null;

      var body = payload.AsSpan(0, 1 + BlockLength);
      // The checksum is only 2 bytes, so roughly one random body in 65,536 passes it. FromBlock
      // still applies its own checks afterwards.
      if (!Checksum(prefix, body).AsSpan().SequenceEqual(payload.AsSpan(1 + BlockLength)))
         return null;

      return FromBlock(body.Slice(1));
   }

   /// <summary>Parses a code without knowing its product in advance.</summary>
   public static DeviceIdentity? ParseMachineCode(string? text, out LicenseProduct? product)
   {
      // Products are tried in the order of LicenseProduct.All, and the first one that parses wins.
      foreach (var candidate in LicenseProduct.All)
      {
         var identity = ParseMachineCode(text, candidate);
         if (identity is not null)
         {
            product = candidate;
            return identity;
         }
      }
      product = null;
      return null;
   }

   static byte[] Checksum(string prefix, ReadOnlySpan<byte> body)
   {
      var data = new byte[prefix.Length + body.Length];
      // The prefix is encoded as ASCII, so it takes one byte per character and the body starts
      // right after it.
      Encoding.ASCII.GetBytes(prefix, data);
      body.CopyTo(data.AsSpan(prefix.Length));
      return System.Security.Cryptography.SHA256.HashData(data)[..ChecksumLength];
   }

   /// <summary>
   /// Equality compares the whole block, so identities with the same slots but a different anchor
   /// or kind are unequal.
   /// </summary>
   public bool Equals(DeviceIdentity? other) => other is not null && _block.AsSpan().SequenceEqual(other._block);
   public override bool Equals(object? obj) => Equals(obj as DeviceIdentity);
   public override int GetHashCode()
   {
      var hash = new HashCode();
      hash.AddBytes(_block);
      return hash.ToHashCode();
   }
   public override string ToString() => ToMachineCode();
}
