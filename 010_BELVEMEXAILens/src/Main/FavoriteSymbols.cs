using System.IO;
using System.Text.Json;

namespace BELVEMEX.AI.Lens.Main;

/// <summary>
/// Pinned symbols, kept between launches so a symbol the operator trades constantly
/// is one press away.
/// </summary>
internal static class FavoriteSymbols
{
    /// <summary>The file name of the stored pins.</summary>
    public const string FileName = "favorites.json";

    /// <summary>What a clean install pins.</summary>
    public static IReadOnlyList<string> Default { get; } = ["BTCUSDT", "ETHUSDT", "SOLUSDT", "XRPUSDT"];

    /// <summary>Reads the pinned symbols, falling back to <see cref="Default"/>.</summary>
    public static List<string> Read(string path)
    {
        try
        {
            // A missing file is a first launch, so the defaults are pinned; a copy is returned so
            // callers never alter Default.
            if (!File.Exists(path)) return [.. Default];

            // A file holding JSON null reads as an empty list, not as the defaults.
            var saved = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)) ?? [];
            // Pins are normalised the way the view model compares them: " btcusdt" and "BTCUSDT"
            // collapse to one entry, and blank entries are dropped.
            return [.. saved.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim().ToUpperInvariant()).Distinct()];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            return [.. Default]; // A damaged file costs the pins, not the user's operation.
        }
    }

    /// <summary>Stores the pinned symbols for the next launch.</summary>
    public static void Save(string path, IEnumerable<string> symbols)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // The sequence is materialised before serialising so a live collection is written as a
            // plain array.
            File.WriteAllText(path, JsonSerializer.Serialize(symbols.ToList()));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Unwritable storage costs persistence, not the user's operation.
        }
    }
}
