using System.Text;

namespace BELVEMEX.AI.Licensing;

/// <summary>
/// Parsers for the two raw tables the device collects from, kept separate from the ioctls that
/// fill them in so that they can be exercised against captured bytes.
/// </summary>
internal static class HardwareTables
{
   /// <summary>
   /// The UUID (type 1) and the baseboard serial (type 2) out of a raw SMBIOS table.
   /// </summary>
   /// <remarks>
   /// <para>
   /// The UUID is returned as hex even when its 16 bytes are all zero or all ones, the nil
   /// spellings SMBIOS defines; <see cref="HardwareIds.Normalize"/> rejects those as solid-filled.
   /// </para>
   /// <para>
   /// A type-1 record too short to hold the UUID field predates it and is skipped rather than
   /// failing the whole table.
   /// </para>
   /// </remarks>
   public static (string? SystemUuid, string? ChassisSerial) Smbios(ReadOnlySpan<byte> raw)
   {
      // The first 8 bytes are a header whose offset 4 holds the declared length of the table, so
      // shorter input carries no table at all.
      if (raw.Length < 8)
         return (null, null);

      var table = raw[8..];
      var declared = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(raw[4..]);
      if (declared < table.Length)
         table = table[..(int)declared];   // the rest can be the driver's own bookkeeping

      string? major = null, minor = null;
      bool haveMajor = false, haveMinor = false;

      int offset = 0;
      // Each record needs at least a 4-byte header before its type and length can be read.
      while (offset + 4 <= table.Length)
      {
         var type = table[offset];
         var recordLength = table[offset + 1];
         if (recordLength < 4 || offset + recordLength > table.Length)
            break;   // a malformed length would walk off the end, and everything after is garbage anyway

         // The formatted area is followed by the string-set: strings separated by a single zero,
         // the whole set ended by two further zeros.
         var end = offset + recordLength;
         // This scans for the double zero that ends the record's string-set, starting right after
         // the formatted area.
         while (end + 1 < table.Length && !(table[end] == 0 && table[end + 1] == 0))
            end++;
         if (end + 1 >= table.Length)
            break;   // the table as given has no terminating set at all, so the record is unusable

         var formatted = table.Slice(offset, recordLength);
         var strings = table.Slice(offset + recordLength, end - (offset + recordLength));

         // Only the first type-1 record is used. It supplies the 16 bytes at offset 8 of its
         // formatted area, and it must be at least 25 bytes long.
         if (type == 1 && !haveMajor && recordLength >= 25)
         {
            major = Convert.ToHexString(formatted.Slice(8, 16));
            haveMajor = true;
         }
         // Offset 7 of a type-2 record is the string number of its serial, and only the first such
         // record counts.
         if (type == 2 && !haveMinor && recordLength >= 8)
         {
            minor = StringAt(strings, formatted[7]);
            haveMinor = true;
         }
         if (type == 127)   // 7F = End-of-Table; nothing after it can be part of the firmware's table
            break;

         // This skips the two terminating zeros so the walk lands on the next record's header.
         offset = end + 2;
      }
      return (major, minor);
   }

   /// <summary>
   /// The ordinal of the physical drive a volume's first extent is on, or <see langword="null"/>
   /// when the reply says it has no extents at all - an offline volume, where trusting such a
   /// reply is what would otherwise leak whatever disk happened to be queried last.
   /// </summary>
   public static int? FirstDiskNumber(ReadOnlySpan<byte> extents)
   {
      // Offset 0 holds the extent count and offset 8 the first extent's disk number. A count of
      // zero gives null.
      if (extents.Length < 12 || System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(extents) <= 0)
         return null;
      return (int)System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(extents[8..]);
   }

   /// <summary>
   /// A drive's burned-in factory serial, or <see langword="null"/> when it does not have one.
   /// </summary>
   /// <remarks>
   /// Offset 24 of the device descriptor holds the byte offset of the serial-number string; zero
   /// means the drive reports none.
   /// </remarks>
   public static string? DiskSerial(ReadOnlySpan<byte> descriptor)
   {
      if (descriptor.Length < 28)
         return null;

      var offset = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(descriptor[24..]);
      // A zero offset, or one at or past the end of the descriptor, gives null rather than text
      // from outside the descriptor.
      if (offset == 0 || offset >= descriptor.Length)
         return null;

      // NUL-terminated; some drives that have no serial report a string of blanks rather than
      // pointing at none, and normalisation later treats those as absent.
      var text = descriptor[(int)offset..];
      var end = text.IndexOf((byte)0);
      // Without a terminator, the string runs to the end of the descriptor.
      return Encoding.ASCII.GetString(end < 0 ? text : text[..end]);
   }

   /// <summary>
   /// The <paramref name="number"/>th string of an SMBIOS string-set. Number 0 means "no string",
   /// which SMBIOS uses for a field that is not set, so it is <see langword="null"/> rather than
   /// an empty string - the two must not collide.
   /// </summary>
   static string? StringAt(ReadOnlySpan<byte> strings, int number)
   {
      // String numbers start at 1, so number 1 is the first string in the set.
      int index = 1;
      while (number > 0)
      {
         var end = strings.IndexOf((byte)0);
         if (index == number)
            return Encoding.Latin1.GetString(end < 0 ? strings : strings[..end]);
         if (end < 0)
            return null;   // the number ran past the set
         strings = strings[(end + 1)..];
         index++;
      }
      return null;
   }
}
