using System;
using System.Collections.Generic;
using System.Linq;

namespace Licensing;

/// <summary>
/// Base32, unpadded, in the Crockford alphabet: no I, L, O or U, so hand-entered
/// codes can't be misread.
/// </summary>
internal static class Base32Codec
{
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>Characters needed for <paramref name="byteCount"/> bytes, unpadded.</summary>
    public static int GetEncodedLength(int byteCount) => (byteCount * 8 + 4) / 5;

    public static string Encode(ReadOnlySpan<byte> data)
    {
        var chars = new char[GetEncodedLength(data.Length)];
        int buffer = 0, bits = 0, n = 0;
        foreach (byte b in data)
        {
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                bits -= 5;
                chars[n++] = Alphabet[(buffer >> bits) & 31];
            }
            // Only the bits not yet emitted are kept, so the buffer stays below 13 bits and never
            // overflows.
            buffer &= (1 << bits) - 1;
        }
        // The last partial group is padded on the right with zero bits, which Decode checks for.
        if (bits > 0) chars[n] = Alphabet[(buffer << (5 - bits)) & 31];
        return new string(chars);
    }

    /// <summary>
    /// Decodes, or returns null if any character is outside the alphabet or the length doesn't
    /// carry <paramref name="expectedBytes"/> bytes. Dashes and whitespace are stripped.
    /// </summary>
    public static byte[] DecodeExact(string text, int expectedBytes)
    {
        byte[] data = Decode(text);
        return data != null && data.Length == expectedBytes ? data : null;
    }

    public static byte[] Decode(string text)
    {
        var values = new List<int>(text.Length);
        foreach (char c in text)
        {
            if (c == '-' || char.IsWhiteSpace(c)) continue;
            int v = Value(c);
            if (v < 0) return null;
            values.Add(v);
        }
        // This is how many whole bytes the characters can hold. A count that no byte length
        // encodes to, such as 3 characters, is rejected on the next line.
        int unpadded = values.Count * 5 / 8;
        if (GetEncodedLength(unpadded) != values.Count) return null;

        var bytes = new byte[unpadded];
        int buffer = 0, bits = 0, n = 0;
        foreach (int v in values)
        {
            buffer = (buffer << 5) | v;
            bits += 5;
            if (bits >= 8)
            {
                bits -= 8;
                bytes[n++] = (byte)(buffer >> bits);
                buffer &= (1 << bits) - 1;
            }
        }
        return buffer == 0 ? bytes : null; // leftover bits must be the zero padding
    }

    /// <summary>Groups <paramref name="text"/> by <paramref name="size"/> characters with <c>-</c>, for a human to read.</summary>
    public static string FormatGrouped(string text, int size)
    {
        // The last group is shorter when the length is not a multiple of size.
        return string.Join('-',
            Enumerable.Range(0, (text.Length + size - 1) / size)
                      .Select(i => text.Substring(i * size, Math.Min(size, text.Length - i * size))));
    }

    /// <summary>
    /// Maps a character to its 5-bit value, or -1. I and L are read as 1, O as 0.
    /// </summary>
    private static int Value(char c)
    {
        char folded = char.ToUpperInvariant(c);
        // I, L and O are accepted as common misreadings. U is not folded, so it yields -1 and
        // fails the decode.
        int v = folded == 'I' || folded == 'L' ? 1 : folded == 'O' ? 0 : Alphabet.IndexOf(folded);
        return v;
    }
}
