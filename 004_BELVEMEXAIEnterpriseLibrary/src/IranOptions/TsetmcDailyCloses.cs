using System.Globalization;
using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// One instrument's daily close series, from TSETMC's
/// <c>GetClosingPriceDailyList</c> JSON endpoint.
///
/// The market watch carries the <em>live</em> price; this carries the trading days
/// behind it, answering what an instrument closed at on a past day.
/// </summary>
/// <remarks>
/// Offline on purpose, same contract as <see cref="TsetmcMarketWatch"/>: the
/// adapter fetches, this parses.
/// </remarks>
public static class TsetmcDailyCloses
{
    /// <summary>
    /// The daily-close feed's base address. The only parameter is the instrument
    /// code; the trailing <c>/0</c> requests the whole series.
    /// </summary>
    public const string DailyListBase = "https://cdn.tsetmc.com/api/ClosingPrice/GetClosingPriceDailyList/";

    /// <summary>The array's property inside the answer.</summary>
    public const string RootProperty = "closingPriceDaily";

    /// <summary>The request URL for one instrument. The code must be digits only.</summary>
    public static string Url(string insCode)
    {
        // Checking the trimmed text keeps stray whitespace from getting into the URL, and
        // digits-only keeps slashes or query characters out of the path.
        if (string.IsNullOrWhiteSpace(insCode) || !insCode.Trim().All(char.IsAsciiDigit))
            throw new ArgumentException("An instrument code is digits only.", nameof(insCode));

        // For example, code 123 gives the base followed by "123/0".
        return DailyListBase + insCode.Trim() + "/0";
    }

    /// <summary>
    /// Parse the close series out of the envelope.
    ///
    /// Returns the series <b>oldest first</b> as the calendar date and the close:
    /// <c>dEven</c> is the date written as <c>yyyyMMdd</c> and <c>pClosing</c> is
    /// TSETMC's close.
    ///
    /// Lenient where a malformed element costs one reading and not every other
    /// day's. A day with no usable close — a zero, negative or absent column — is
    /// dropped outright, never restated as zero.
    ///
    /// Deduplicates by date, last occurrence winning, and orders oldest first.
    /// A body that is empty or not valid JSON yields an empty series.
    /// </summary>
    public static IReadOnlyList<(DateOnly Date, decimal Close)> Parse(string json)
    {
        // An empty or blank body yields an empty series without calling the parser.
        if (string.IsNullOrWhiteSpace(json)) return Array.Empty<(DateOnly, decimal)>();

        try
        {
            using var doc = JsonDocument.Parse(json);

            // An answer without the expected array is read as "no data" rather than as an error.
            if (doc.RootElement.ValueKind != JsonValueKind.Object
                || !doc.RootElement.TryGetProperty(RootProperty, out var data)
                || data.ValueKind != JsonValueKind.Array)
                return Array.Empty<(DateOnly, decimal)>();

            // The sorted dictionary gives both rules at once: a repeated date overwrites the
            // earlier close, and enumeration runs oldest first.
            var byDate = new SortedDictionary<DateOnly, decimal>();
            foreach (var e in data.EnumerateArray())
            {
                // An element of the wrong shape is skipped on its own, so the remaining days still
                // parse.
                if (e.ValueKind != JsonValueKind.Object
                    || !e.TryGetProperty("dEven", out var dEvenEl)
                    || !e.TryGetProperty("pClosing", out var closeEl)
                    || dEvenEl.ValueKind != JsonValueKind.Number
                    || closeEl.ValueKind != JsonValueKind.Number)
                    continue;

                if (!dEvenEl.TryGetInt32(out var dEven)) continue;
                if (!closeEl.TryGetDecimal(out var close)) continue;

                // Zero and negative closes are dropped rather than stored, so a missing close
                // never appears as a price of zero.
                if (close <= 0m) continue;
                // An integer such as 20240229 becomes "20240229"; a value that is not a real
                // calendar date, such as 20230230, is skipped.
                if (!DateOnly.TryParseExact(
                        dEven.ToString(CultureInfo.InvariantCulture),
                        "yyyyMMdd",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out var date))
                    continue;

                byDate[date] = close;
            }

            return byDate
                .Select(kv => (kv.Key, kv.Value))
                .ToList();
        }
        catch (JsonException)
        {
            // Malformed JSON gives the same empty result as an empty body, so callers only have to
            // handle one empty case.
            return Array.Empty<(DateOnly, decimal)>();
        }
    }
}
