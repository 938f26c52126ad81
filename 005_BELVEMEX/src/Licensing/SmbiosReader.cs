using System;
using System.Buffers.Binary;
using System.Text;

namespace Licensing;

/// <summary>Reads identifiers out of raw SMBIOS data.</summary>
internal static class SmbiosReader
{
    /// <summary>
    /// The system UUID (type 1, as hex) and the baseboard's string at offset 7 (type 2), each
    /// from the first structure of its type.
    /// </summary>
    public static (string, string) ParseEntries(ReadOnlySpan<byte> table)
    {
        if (table.Length < 8) return (null, null);
        var body = table[8..]; // the structures follow the 8-byte header
        // The length at offset 4 can only shorten the body. A larger value is ignored.
        uint len = BinaryPrimitives.ReadUInt32LittleEndian(table[4..]);
        if (len < body.Length) body = body[..(int)len];

        string systemUuid = null, boardSerial = null;
        bool systemFound = false, boardFound = false;

        int o = 0;
        while (o + 4 <= body.Length)
        {
            int type = body[o], length = body[o + 1];
            // A formatted area shorter than the 4-byte header, or one running past the data, ends
            // the walk.
            if (length < 4 || o + length > body.Length) break;

            int end = o + length;
            while (end + 1 < body.Length && (body[end] != 0 || body[end + 1] != 0)) end++;
            // Each structure's strings end in a double NUL. If none is found before the end of the
            // data, parsing stops.
            if (end + 1 >= body.Length) break;

            var head = body.Slice(o, length);
            var strings = body.Slice(o + length, end - (o + length));

            // The 16-byte UUID sits at offsets 0x08 to 0x17, so the structure must be at least
            // 0x19 bytes long.
            if (type == 1 && !systemFound && length >= 0x19)
            {
                systemUuid = Convert.ToHexString(head.Slice(0x08, 0x10)); systemFound = true;
            }
            if (type == 2 && !boardFound && length >= 0x08)
            {
                // head[7] is a 1-based index into this structure's strings. An index of 0 gives
                // null.
                boardSerial = String(strings, head[7]); boardFound = true;
            }

            // Type 127 marks the end of the table.
            if (type == 127) break;
            // Skips the double NUL to reach the next structure.
            o = end + 2;
        }
        return (systemUuid, boardSerial);
    }

    /// <summary>The dword at offset 8, or null when the data is too short or its first dword is zero.</summary>
    public static int? ReadRevision(ReadOnlySpan<byte> table)
    {
        if (table.Length < 12 || BinaryPrimitives.ReadUInt32LittleEndian(table) == 0) return null;
        return (int)BinaryPrimitives.ReadUInt32LittleEndian(table[8..]);
    }

    /// <summary>The NUL-terminated ASCII string at the offset stored at byte 24, or null.</summary>
    public static string ReadName(ReadOnlySpan<byte> table)
    {
        if (table.Length < 24 + 4) return null;
        uint strings = BinaryPrimitives.ReadUInt32LittleEndian(table[24..]);
        if (strings == 0 || strings >= table.Length) return null;
        var tail = table[(int)strings..];
        int nul = tail.IndexOf((byte)0);
        return Encoding.ASCII.GetString(nul < 0 ? tail : tail[..nul]);
    }

    /// <summary>The string a string-table reference points at. Index 0 is an absent string.</summary>
    static string String(ReadOnlySpan<byte> table, int index)
    {
        int n = 1;
        while (index > 0)
        {
            int nul = table.IndexOf((byte)0);
            // Strings are numbered from 1 in the order they appear.
            if (n == index) return Encoding.Latin1.GetString(nul < 0 ? table : table[..nul]);
            if (nul < 0) return null;
            table = table[(nul + 1)..];
            n++;
        }
        return null;
    }
}
