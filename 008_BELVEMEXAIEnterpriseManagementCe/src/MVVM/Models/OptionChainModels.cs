/*
 * Builds option-chain views from instrument and ticker lists: the sorted expiry dates found in a
 * chain, and a strike ladder for one expiry that pairs each strike's call and put with quote data.
 * Both builders read each instrument's parsed symbol, either from a caller-supplied parse delegate
 * or, when that is null, from the instrument's own Parsed value. The ladder indexes tickers by
 * symbol, groups instruments by strike in ascending order, marks in-the-money and at-the-money
 * rows, and fills each side through MakeQuote. The records at the end carry a matrix view and its
 * empty form.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Broker-agnostic option-chain builders: expiry lists and strike ladders.
/// </summary>
public static class OptionChainBuilder
{
    /// <summary>
    /// Passing a null parser makes the full overload read each instrument's Parsed value.
    /// </summary>
    public static IReadOnlyList<DateOnly> ExpiriesOf(IEnumerable<OptionInstrumentDto>? chain) => ExpiriesOf(chain, null);

    /// <summary>
    /// Instruments that parse to null are dropped, and dates come back distinct and ascending; a
    /// null chain gives an empty list.
    /// </summary>
    public static IReadOnlyList<DateOnly> ExpiriesOf(IEnumerable<OptionInstrumentDto>? chain, Func<OptionInstrumentDto, OptionSymbol?>? parse)
        => chain is null ? [] : chain.Select(c => parse is null ? c.Parsed : parse(c)).Where(p => p is not null).Select(p => p!.ExpiryDate).Distinct().OrderBy(d => d).ToList();

    public static IReadOnlyList<OptionStrikeRow> BuildLadder(IEnumerable<OptionInstrumentDto>? chain, IEnumerable<OptionTickerDto>? tickers, DateOnly expiryDate, decimal underlyingPrice = 0m)
        => BuildLadder(chain, tickers, expiryDate, underlyingPrice, parse: null, priceFormat: null, strikeFormat: null);

    public static IReadOnlyList<OptionStrikeRow> BuildLadder(IEnumerable<OptionInstrumentDto>? chain, IEnumerable<OptionTickerDto>? tickers, DateOnly expiryDate, decimal underlyingPrice, Func<OptionInstrumentDto, OptionSymbol?>? parse, Func<decimal, string>? priceFormat, Func<decimal, string>? strikeFormat)
    {
        if (chain is null) return [];
        // Grouping case-insensitively before ToDictionary keeps the first ticker per symbol, so
        // duplicate symbols such as "ABC" and "abc" do not throw.
        Dictionary<string, OptionTickerDto> tickersBySymbol = (tickers ?? Enumerable.Empty<OptionTickerDto>()).GroupBy(t => t.Symbol, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        SortedDictionary<decimal, (OptionInstrumentDto? call, OptionInstrumentDto? put)> strikes = [];
        foreach (OptionInstrumentDto c in chain)
        {
            OptionSymbol? symbol = parse is null ? c.Parsed : parse(c);
            if (symbol is null || symbol.ExpiryDate != expiryDate) continue;
            // A strike not yet seen leaves the pair at its default with both sides null; a later
            // instrument with the same strike and side replaces the earlier one.
            strikes.TryGetValue(symbol.Strike, out (OptionInstrumentDto? call, OptionInstrumentDto? put) pair);
            if (symbol.IsCall) pair.call = c; else pair.put = c;
            strikes[symbol.Strike] = pair;
        }
        decimal atm = 0m;
        // The nearest strike to the underlying wins, and OrderBy keeps ties in ascending order, so
        // strikes 100 and 110 with underlying 105 give 100; with no positive price atm stays zero.
        if (underlyingPrice > decimal.Zero && strikes.Count > 0) atm = strikes.Keys.OrderBy(s => Math.Abs(s - underlyingPrice)).First();

        List<OptionStrikeRow> rows = new(strikes.Count);
        // Each flag needs a positive underlying, so with price zero a strike of zero is not marked
        // at-the-money; a strike equal to the underlying is in the money for neither side.
        foreach (KeyValuePair<decimal, (OptionInstrumentDto? call, OptionInstrumentDto? put)> kv in strikes)
            rows.Add(new OptionStrikeRow
            {
                Strike = kv.Key,
                StrikeFormat = strikeFormat,
                Call = MakeQuote(kv.Value.call, tickersBySymbol, priceFormat),
                Put = MakeQuote(kv.Value.put, tickersBySymbol, priceFormat),
                IsCallItm = underlyingPrice > decimal.Zero && kv.Key < underlyingPrice,
                IsPutItm = underlyingPrice > decimal.Zero && kv.Key > underlyingPrice,
                IsAtm = underlyingPrice > decimal.Zero && kv.Key == atm,
            });
        return rows;
    }

    private static OptionQuote MakeQuote(OptionInstrumentDto? inst, IReadOnlyDictionary<string, OptionTickerDto> tickersBySymbol, Func<decimal, string>? priceFormat)
    {
        // A strike listed for only one side gets the empty quote on the other side.
        if (inst is null) return OptionQuote.Empty;
        // With no matching ticker every number becomes zero and all three unknown flags become
        // true.
        tickersBySymbol.TryGetValue(inst.Symbol, out OptionTickerDto? ticker);
        return new OptionQuote
        {
            Symbol = inst.Symbol, Exists = true, PriceFormat = priceFormat,
            Mark = ticker?.MarkPrice ?? 0m, MarkIv = ticker?.MarkIv ?? 0m,
            Delta = ticker?.Delta ?? 0m, Gamma = ticker?.Gamma ?? 0m, Vega = ticker?.Vega ?? 0m, Theta = ticker?.Theta ?? 0m,
            Bid = ticker?.Bid1Price ?? 0m, Ask = ticker?.Ask1Price ?? 0m,
            OpenInterest = ticker?.OpenInterest ?? 0m, Volume24h = ticker?.Volume24h ?? 0m,
            GreeksUnknown = ticker is null || ticker.GreeksMissing, OpenInterestUnknown = ticker is null || ticker.OpenInterestMissing, VolumeUnknown = ticker is null || ticker.VolumeMissing,
            SourceTimeUtc = ticker?.ObservedAtUtc,
        };
    }
}

/// <summary>View-ready matrix cell: text, value, background, foreground and tooltip.</summary>
public sealed record OptionMatrixCell(string Text, decimal? Value, string Background, string Foreground, string Tooltip);

/// <summary>One row of the matrix; <paramref name="Cells"/> align with the presentation's column headers.</summary>
public sealed record OptionMatrixRow(string StrikeText, string IvText, IReadOnlyList<OptionMatrixCell> Cells);

/// <summary>Matrix projection: title, column headers and tooltips, rows, completeness and caveat.</summary>
public sealed record OptionMatrixPresentation
{
    public required string Title { get; init; }
    public required IReadOnlyList<string> ColumnHeaders { get; init; }
    public required IReadOnlyList<string> ColumnTooltips { get; init; }
    public required IReadOnlyList<OptionMatrixRow> Rows { get; init; }
    public required bool IsComplete { get; init; }
    public string? Caveat { get; init; }
    /// <summary>
    /// Rows without headers, or headers without rows, count as no data.
    /// </summary>
    public bool HasData => Rows.Count > 0 && ColumnHeaders.Count > 0;

    /// <summary>
    /// The empty form has no title, headers or rows and is marked incomplete, with only the caveat
    /// set.
    /// </summary>
    public static OptionMatrixPresentation Empty(string caveat) => new()
    {
        Title = "", ColumnHeaders = Array.Empty<string>(), ColumnTooltips = Array.Empty<string>(),
        Rows = Array.Empty<OptionMatrixRow>(), IsComplete = false, Caveat = caveat,
    };
}
