namespace BELVEMEX.AI.Licensing;

/// <summary>
/// Crockford base32: an alphabet with the easily-confused glyphs removed, read back forgivingly
/// because a human retypes this code over the telephone or out of an email (§1 *Key management*).
/// </summary>
internal static class Crockford
{
   private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

   /// <summary>Characters needed to encode <paramref name="byteCount"/> bytes, without padding.</summary>
   public static int TextLength(int byteCount) => (byteCount * 8 + 4) / 5;

   /// <summary>Encodes <paramref name="bytes"/> as unpadded Crockford base32.</summary>
   public static string Encode(ReadOnlySpan<byte> bytes)
   {
      var chars = new char[TextLength(bytes.Length)];
      int buffer = 0, bits = 0, index = 0;

      foreach (var b in bytes)
      {
         buffer = (buffer << 8) | b;
         bits += 8;
         while (bits >= 5)
         {
            bits -= 5;
            chars[index++] = Alphabet[(buffer >> bits) & 0x1f];
         }
         // Only the bits not yet emitted are kept, so the buffer stays under 5 bits between bytes
         // and never overflows an int.
         buffer &= (1 << bits) - 1;
      }
      // Leftover bits are shifted to the top of a final character, which leaves its low bits zero.
      // Decode relies on those zero bits.
      if (bits > 0)
         chars[index] = Alphabet[(buffer << (5 - bits)) & 0x1f];
      return new string(chars);
   }

   /// <summary>Decodes exactly <paramref name="byteCount"/> bytes, or <see langword="null"/>.</summary>
   public static byte[]? Decode(string text, int byteCount)
   {
      var decoded = Decode(text);
      return decoded is not null && decoded.Length == byteCount ? decoded : null;
   }

   /// <summary>
   /// Decodes whatever whole bytes a string encodes - the other half of the "length agility" the
   /// machine code is built for, so that a later format can carry more without this changing.
   /// </summary>
   /// <remarks>
   /// Dashes and spaces are ignored, so a code can be grouped for reading. Any other character, or
   /// bits that do not fall on a byte boundary, fail the whole string rather than being guessed
   /// at - a mis-typed code must be rejected, not silently "corrected".
   /// </remarks>
   public static byte[]? Decode(string text)
   {
      var values = new List<int>(text.Length);
      foreach (var raw in text)
      {
         if (raw is '-' || char.IsWhiteSpace(raw))
            continue;
         var value = Value(raw);
         if (value < 0)
            return null;
         values.Add(value);
      }

      // Partial bytes are discarded here. Three characters carry 15 bits, which gives 1 byte, but
      // TextLength(1) is 2, so the check below rejects that string.
      var byteCount = values.Count * 5 / 8;
      if (TextLength(byteCount) != values.Count)
         return null;   // not a whole number of bytes

      var output = new byte[byteCount];
      int buffer = 0, bits = 0, index = 0;
      foreach (var value in values)
      {
         // Values arrive one character at a time, and a byte is emitted as soon as 8 bits are
         // available.
         buffer = (buffer << 5) | value;
         bits += 5;
         if (bits >= 8)
         {
            bits -= 8;
            output[index++] = (byte)(buffer >> bits);
            buffer &= (1 << bits) - 1;
         }
      }

      // The bits that do not fill a final byte must be zero, or this is not the string that was
      // encoded and two different strings would decode to the same bytes.
      return buffer == 0 ? output : null;
   }

   /// <summary>
   /// Groups text for display. Grouping is ignored when a code is typed back.
   /// </summary>
   public static string Group(string text, int size)
      => string.Join('-', Enumerable
         .Range(0, (text.Length + size - 1) / size)
         .Select(i => text.Substring(i * size, Math.Min(size, text.Length - i * size))));

   private static int Value(char c)
   {
      // Crockford's documented leniency: I and L read as 1, O reads as 0. U is omitted from the
      // alphabet so that random text is unlikely to spell anything.
      char upper = char.ToUpperInvariant(c);
      // Case is folded before lookup, so lowercase input decodes the same as uppercase.
      switch (upper)
      {
         case 'I':
         case 'L':
            return 1;
         case 'O':
            return 0;
         default:
            return Alphabet.IndexOf(upper);   // -1 for anything outside the alphabet
      }
   }
}
