using System.IO;
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Lens.Main;

/// <summary>A selectable chart timeframe: its label and its interval.</summary>
internal sealed record TimeframeChoice(string Label, KlineInterval Interval);

/// <summary>What the chart was last showing, so the next launch restores it.</summary>
internal sealed record ChartPreferences(string Symbol, KlineInterval Interval)
{
    /// <summary>The file name of the stored preferences.</summary>
    public const string FileName = "chart.json";

    /// <summary>What a first launch shows: BTCUSDT on the one-hour chart.</summary>
    public static ChartPreferences Default { get; } = new("BTCUSDT", KlineInterval.OneHour);

    /// <summary>Reads the stored preferences, falling back to <see cref="Default"/>.</summary>
    public static ChartPreferences Read(string path)
    {
        // Any IO, access or JSON failure while reading falls through to the default instead of
        // reaching the caller.
        try
        {
            if (File.Exists(path))
            {
                var saved = JsonSerializer.Deserialize<ChartPreferences>(File.ReadAllText(path));
                // A saved interval outside the offered timeframes is rejected here, which lets the
                // view model's First lookup on the result always find a match.
                if (saved is not null && !string.IsNullOrWhiteSpace(saved.Symbol)
                    && MainViewModel.Timeframes.Any(t => t.Interval == saved.Interval))
                    return saved;
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
            // A damaged file costs the saved chart, not the user's operation.
        }
        return Default;
    }

    /// <summary>Stores the preferences for the next launch.</summary>
    public void Save(string path)
    {
        try
        {
            // The path must name a directory part, or GetDirectoryName returns null and the
            // null-forgiving operator does not hold.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Overwrites the whole file; a failed write leaves persistence lost but the app
            // running.
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Unwritable storage costs persistence, not the user's operation.
        }
    }
}
