using System.Globalization;
using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>One trading day of an instrument's market data, read from the daily-statistics endpoint.</summary>
/// <remarks>
/// The field mapping: <c>dEven</c> is the date as <c>yyyyMMdd</c>; <c>priceFirst</c>, <c>priceMax</c>,
/// <c>priceMin</c>, <c>pClosing</c> are the open, high, low and close; <c>pDrCotVal</c> is the close at the
/// time of observation; <c>qTotTran5J</c> is the volume, <c>zTotTran</c> the number of trades,
/// <c>qTotCap</c> the traded value.
/// </remarks>
public static class TsetmcDailyBars
{
    /// <summary>Every bar the response carried, oldest first, one per distinct date.</summary>
    /// <remarks>
    /// Rows whose date does not parse as a real calendar day are dropped rather than repaired: between a
    /// misread bar and a missing one, the missing one is the one a caller can notice. An empty result means
    /// the payload was not in the shape this mapping was written against.
    /// </remarks>
    public static IReadOnlyList<TsetmcDailyBar> Parse(string json)
    {
        var bars = new List<TsetmcDailyBar>();
        try
        {
            // A malformed payload throws JsonException, caught below, which empties the list so a
            // half-read response never returns partial bars.
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object || !doc.RootElement.TryGetProperty("closingPriceDaily", out var rows) || rows.ValueKind != JsonValueKind.Array)
            {
                return bars;
            }
            foreach (var row in rows.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object || !row.TryGetProperty("dEven", out var even) || even.ValueKind != JsonValueKind.Number || !even.TryGetInt32(out var value))
                {
                    continue;
                }
                // Integer dates like 20240231 parse as numbers but fail here as no such calendar
                // day, so the row is skipped.
                if (!DateOnly.TryParseExact(value.ToString(CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    continue;
                }
                bars.Add(new TsetmcDailyBar(
                    date,
                    TsetmcBestLimits.Num(row, "priceFirst"),
                    TsetmcBestLimits.Num(row, "priceMax"),
                    TsetmcBestLimits.Num(row, "priceMin"),
                    TsetmcBestLimits.Num(row, "pClosing"),
                    TsetmcBestLimits.Num(row, "pDrCotVal"),
                    TsetmcBestLimits.Num(row, "qTotTran5J"),
                    TsetmcBestLimits.Num(row, "zTotTran"),
                    TsetmcBestLimits.Num(row, "qTotCap")));
            }
        }
        catch (JsonException) { bars.Clear(); }
        // Duplicate dates keep the first row in response order, then sort ascending; e.g. rows
        // dated 20240102, 20240101, 20240102 give two bars, the earlier-listed 20240102 kept.
        return bars.GroupBy(b => b.Date).Select(g => g.First()).OrderBy(b => b.Date).ToList();
    }

    /// <summary>The mean traded value over the <paramref name="days"/> most recent bars, or null without enough data.</summary>
    public static decimal? AverageValue(IReadOnlyList<TsetmcDailyBar> bars, int days = 5)
    {
        ArgumentNullException.ThrowIfNull(bars);
        // A non-positive window would divide by zero below, so it yields null instead.
        if (bars.Count < days || days <= 0) return null;
        var window = bars.OrderByDescending(b => b.Date).Take(days).ToList();
        return window.Sum(b => b.Value) / window.Count;
    }
}
