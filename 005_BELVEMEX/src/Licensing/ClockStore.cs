/*
 * Keeps one opaque byte record per product in two places: a file under the user's local
 * application data folder and a binary value under the current user's registry key. Both stores
 * read the same way: null means no record, an empty array means something is there but can't be
 * used, and anything else is the stored bytes. StoreSources builds the pair for a product, file
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;

namespace Licensing;

/// <summary>Keeps a record in a file, written through a temporary file.</summary>
public sealed class FileMachineCodeStore : IRecordStore
{
    private readonly string _path;
    private const int MaxLength = 4096;

    public FileMachineCodeStore(string path) => _path = path;

    public byte[] ReadRecord()
    {
        var info = new FileInfo(_path);
        if (!info.Exists) return null;
        // A file over 4096 bytes reads as empty rather than null, so it counts as present but
        // unusable instead of absent.
        return info.Length <= MaxLength ? File.ReadAllBytes(_path) : [];
    }

    public void WriteRecord(byte[] value)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        var temp = _path + ".tmp";
        // The record is written in full to a sibling .tmp file and then moved over the target, so
        // the target is replaced by a complete file rather than written in place.
        File.WriteAllBytes(temp, value);
        File.Move(temp, _path, true);
    }
}

[SupportedOSPlatform("windows")]
public sealed class RegistryMachineCodeStore : IRecordStore
{
    private readonly string _key;
    private readonly string _value;

    public RegistryMachineCodeStore(string key, string value)
    {
        _key = key;
        _value = value;
    }

    public byte[] ReadRecord()
    {
        using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_key);
        object stored = key?.GetValue(_value);
        if (stored == null) return null;
        // A value of any other registry type reads as empty, the same present-but-unusable case as
        // the file store.
        return stored as byte[] ?? Array.Empty<byte>();
    }

    public void WriteRecord(byte[] value)
    {
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_key);
        key.SetValue(_value, value, Microsoft.Win32.RegistryValueKind.Binary);
    }
}

[SupportedOSPlatform("windows")]
public static class StoreSources
{
    public const string RegistryKey = "Software\\BELVEMEX.AI.Lens";
    public const string RegistryValue = "TrustedClock";

    public static IReadOnlyList<IRecordStore> GetDefaultStores() => GetStores(Product.Lens);

    public static IReadOnlyList<IRecordStore> GetStores(Product product) =>
    [
        new FileMachineCodeStore(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            product.DataFolder, "trusted-clock.bin")),
        new RegistryMachineCodeStore(product.RegistryKey, "TrustedClock"),
    ];
}
