using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Licensing;

/// <summary>Turns raw hardware readings into the per-slot values a machine code carries.</summary>
public static class HardwareIds
{
    /// <summary>One value per slot, in slot order; null where the reading carries no identity.</summary>
    public static uint?[] ParseSlots(IReadOnlyList<string> raw)
    {
        if (raw.Count != MachineCode.SlotCount)
            throw new ArgumentException($"Hardware has {MachineCode.SlotCount} slots.", nameof(raw));

        // This relies on DeviceIdSource values running 0 to 4, since each one indexes raw.
        return [.. Enum.GetValues<DeviceIdSource>().Select(source => ComputeSlotValue(source, raw[(int)source]))];
    }

    /// <summary>The first four bytes of a keyed hash over the slot number and the normalized reading.</summary>
    public static uint? ComputeSlotValue(DeviceIdSource source, string raw)
    {
        string value = Normalize(raw);
        if (value == null) return null;

        // The slot number is part of the input, so the same reading in two slots gives different
        // values. Changing Salt or this format changes every slot value, and so every machine
        // code.
        byte[] hash = HMACSHA256.HashData(Salt, Encoding.ASCII.GetBytes($"{(int)source}.{value}"));
        // The value is the first four hash bytes, read big-endian.
        return BinaryPrimitives.ReadUInt32BigEndian(hash);
    }

    /// <summary>The reading's letters and digits in upper case, or null when it carries no identity.</summary>
    public static string Normalize(string raw)
    {
        if (raw == null) return null;

        var value = new string([.. raw.Where(char.IsAsciiLetterOrDigit).Select(char.ToUpperInvariant)]);
        // Readings with fewer than 4 characters, a single repeated character such as "0000", or a
        // listed placeholder carry no identity. For example, " ab-12 " normalizes to "AB12".
        if (value.Length < 4 || value.All(value[0].Equals) || Placeholders.Contains(value)) return null;
        return value;
    }

    private static readonly byte[] Salt = "BELVEMEX.AI.Lens hardware v1"u8.ToArray();

    private static readonly HashSet<string> Placeholders = new(StringComparer.Ordinal)
    {
        Resources.StringTable.StringEntry11(),
        Resources.StringTable.StringEntry12(),
        Resources.StringTable.StringEntry13(),
        Resources.StringTable.StringEntry14(),
        Resources.StringTable.StringEntry15(),
        Resources.StringTable.StringEntry16(),
        Resources.StringTable.StringEntry17(),
        Resources.StringTable.StringEntry18(),
        Resources.StringTable.StringEntry19(),
        Resources.StringTable.StringEntry20(),
        Resources.StringTable.StringEntry21(),
        Resources.StringTable.StringEntry22(),
        Resources.StringTable.StringEntry23(),
        Resources.StringTable.StringEntry24(),
        Resources.StringTable.StringEntry25(),
        Resources.StringTable.StringEntry26(),
        Resources.StringTable.StringEntry27(),
        Resources.StringTable.StringEntry28(),
    };
}
