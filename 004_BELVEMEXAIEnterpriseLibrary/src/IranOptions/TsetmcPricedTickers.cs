using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Tickers built from a live TSETMC snapshot, with <see cref="OptionTickerDto.MarkIv"/> and the
/// Greek group filled in by the Black-Scholes calculator.
/// </summary>
/// <remarks>
/// This exists separately from <see cref="TsetmcDtoMapper.ToTickers"/> because that method is a
/// <b>pure projection</b> — a price input would change its signature and its contract. Implied
/// volatility is not a field of the feed, so something has to compute it; this is the something,
/// kept apart from the mechanical mapping.
/// </remarks>
public static class TsetmcPricedTickers
{
    /// <summary>Tickers for one underlying's chain, at <paramref name="nowUtc"/>.</summary>
    public static IReadOnlyList<OptionTickerDto> Build(
        TsetmcOptionSnapshot snapshot,
        string underlyingInsCode,
        DateTime nowUtc,
        IranOptionPricingSettings settings)
        => BuildWithReasons(snapshot, underlyingInsCode, nowUtc, settings)
            .Select(x => x.Ticker)
            .ToList();

    /// <summary>
    /// The same tickers, each paired with the reason it carries no implied volatility
    /// (<see cref="IranOptionIvExclusion.None"/> when it has one).
    /// </summary>
    public static IReadOnlyList<(OptionTickerDto Ticker, IranOptionIvExclusion Reason)> BuildWithReasons(
        TsetmcOptionSnapshot snapshot,
        string underlyingInsCode,
        DateTime nowUtc,
        IranOptionPricingSettings settings)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(settings);
        // A Local instant would shift time to expiry by the machine's offset; Unspecified is
        // accepted and taken as already UTC.
        if (nowUtc.Kind == DateTimeKind.Local) throw new ArgumentException("Pass a UTC instant.", nameof(nowUtc));
        nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);

        var pairs = snapshot.PairsOf(underlyingInsCode).ToDictionary(p => p.CallSymbol, StringComparer.Ordinal);
        var tickers = TsetmcDtoMapper.ToTickers(snapshot, underlyingInsCode);
        var result = new List<(OptionTickerDto Ticker, IranOptionIvExclusion Reason)>(tickers.Count);
        foreach (var t in tickers)
        {
            // The parse result is ignored; every symbol from the mapper is taken to parse,
            // otherwise sym holds defaults and the lookup below throws.
            TsetmcOptionSymbol.TryParse(t.Symbol, out var sym);
            // Pairs are keyed by the call symbol, so a put rebuilds its call twin's symbol to find
            // the shared pair.
            var key = TsetmcOptionSymbol.Compose(sym.UnderlyingInsCode, sym.Expiry, sym.Strike, isCall: true);
            // The indexer throws KeyNotFoundException when a ticker's pair is absent from this
            // underlying's set.
            var pair = pairs[key];
            var quote = sym.IsCall ? pair.Call : pair.Put;
            // Expiry minus now in days, converted to years; an expired pair gives a non-positive
            // count left to the calculator to reject.
            var years = IranOptionBlackScholes.YearsFromCalendarDays((pair.ExpiryUtc - nowUtc).TotalDays);
            if (settings.PriceEachSide)
            {
                result.Add(PricedEachSide(t, pair, quote, sym.IsCall, years, settings));
                continue;
            }
            var iv = IranOptionIvCalculator.Compute(
                (double)pair.UnderlyingPrice,
                (double)pair.Strike,
                years,
                (double)quote.BestBid,
                (double)quote.BestAsk,
                sym.IsCall,
                settings);
            if (!iv.HasIv || iv.Greeks is null)
            {
                // The ticker goes out unchanged, keeping whatever missing flags the mapper set,
                // with the calculator's reason attached.
                result.Add((t, iv.Reason));
                continue;
            }
            result.Add((t with
            {
                MarkIv = ToDecimal(iv.ImpliedVol!.Value),
                Delta = ToDecimal(iv.Greeks.Delta),
                Gamma = ToDecimal(iv.Greeks.Gamma),
                Vega = ToDecimal(iv.Greeks.Vega),
                Theta = ToDecimal(iv.Greeks.Theta),
                IvMissing = false,
                GreeksMissing = false,
            }, IranOptionIvExclusion.None));
        }
        return result;
    }

    /// <summary>
    /// Prices the bid and the ask separately, reporting each inverted side (<c>Bid1Iv</c>/<c>Ask1Iv</c>);
    /// a crossed book yields no implied volatility.
    /// </summary>
    private static (OptionTickerDto Ticker, IranOptionIvExclusion Reason) PricedEachSide(
        OptionTickerDto t,
        TsetmcOptionPair pair,
        TsetmcOptionQuote quote,
        bool isCall,
        double years,
        IranOptionPricingSettings settings)
    {
        // Only checked when both sides are quoted; a zero on either side means no quote, not a
        // crossed book.
        if (quote.BestBid > 0m && quote.BestAsk > 0m && quote.BestBid > quote.BestAsk)
            return (t, IranOptionIvExclusion.CrossedBook);

        var spot = (double)pair.UnderlyingPrice;
        var strike = (double)pair.Strike;

        // The ask carries the mark and the greeks; the bid only fills its own IV column.
        var ask = IranOptionIvCalculator.ComputeAtPrice(spot, strike, years, (double)quote.BestAsk, isCall, settings);
        var bid = IranOptionIvCalculator.ComputeAtPrice(spot, strike, years, (double)quote.BestBid, isCall, settings);

        // The bid column fills independently, so a ticker can carry Bid1Iv yet be excluded by the
        // ask's reason.
        var ticker = bid.HasIv ? t with { Bid1Iv = ToDecimal(bid.ImpliedVol!.Value) } : t;
        if (!ask.HasIv || ask.Greeks is null)
            return (ticker, ask.Reason);

        var withIv = ticker with
        {
            MarkIv = ToDecimal(ask.ImpliedVol!.Value),
            Ask1Iv = ToDecimal(ask.ImpliedVol!.Value),
            Delta = ToDecimal(ask.Greeks.Delta),
            Gamma = ToDecimal(ask.Greeks.Gamma),
            Vega = ToDecimal(ask.Greeks.Vega),
            Theta = ToDecimal(ask.Greeks.Theta),
            IvMissing = false,
            GreeksMissing = false,
        };
        return (withIv, IranOptionIvExclusion.None);
    }

    /// <summary>
    /// NaN, infinities and magnitudes beyond decimal's range of about 7.9e28 become 0 instead of
    /// throwing OverflowException on the cast; the bound sits a factor of ten inside it.
    /// </summary>
    private static decimal ToDecimal(double value)
        => double.IsFinite(value) && Math.Abs(value) < 7.9e27 ? (decimal)value : 0m;
}
