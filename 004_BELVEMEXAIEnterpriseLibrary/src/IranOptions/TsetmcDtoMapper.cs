using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Maps TSETMC option pairs onto the contract surface the rest of this library's callers
/// already consume. Pure by construction: no I/O, no clock, no configuration.
///
/// Symbols are this library's own form (see <see cref="TsetmcOptionSymbol"/>), so nothing
/// downstream can mistake a TSETMC row for another venue's contract.
/// </summary>
/// <remarks>
/// <b>GreeksMissing=true and IvMissing=true are deliberate, not a gap to fill later.</b>
/// TSETMC's market watch carries no implied volatility and no greeks. Both flags being
/// true tells a consumer "compute this locally if you need it" instead of trusting a zero
/// that would be indistinguishable from a genuinely worthless option.
/// </remarks>
public static class TsetmcDtoMapper
{
    /// <summary>
    /// Every mapped price is in rials, the unit TsetmcDisplayUnit starts from.
    /// </summary>
    public const string SettleCurrency = "IRR";
    /// <summary>
    /// Order limits of zero go with this status: the contracts are for viewing only.
    /// </summary>
    public const string ViewOnlyStatus = "ViewOnly";

    /// <summary>
    /// One instrument per side — call, then put — for every pair of the given underlying.
    /// </summary>
    public static IReadOnlyList<OptionInstrumentDto> ToInstruments(TsetmcOptionSnapshot snapshot, string underlyingInsCode)
    {
        // The underlying code is not checked here; which pairs match it is decided by PairsOf.
        ArgumentNullException.ThrowIfNull(snapshot);

        return snapshot.PairsOf(underlyingInsCode)
            .SelectMany(p => new[] { Instrument(p, isCall: true), Instrument(p, isCall: false) })
            .ToList();
    }

    /// <summary>
    /// Tickers come out in the same call-then-put order as ToInstruments, and all of them carry the
    /// snapshot's observation time.
    /// </summary>
    public static IReadOnlyList<OptionTickerDto> ToTickers(TsetmcOptionSnapshot snapshot, string underlyingInsCode)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        return snapshot.PairsOf(underlyingInsCode)
            .SelectMany(p => new[] { Ticker(p, p.Call, snapshot.ObservedAtUtc), Ticker(p, p.Put, snapshot.ObservedAtUtc) })
            .ToList();
    }

    /// <summary>
    /// DisplayName is null rather than blank when the side has no ticker text.
    /// </summary>
    private static OptionInstrumentDto Instrument(TsetmcOptionPair p, bool isCall) => new()
    {
        Symbol = isCall ? p.CallSymbol : p.PutSymbol,
        OptionsType = isCall ? "Call" : "Put",
        BaseCoin = p.UnderlyingName,
        SettleCoin = SettleCurrency,
        Status = ViewOnlyStatus,
        DeliveryTimeUtc = p.ExpiryUtc,
        // One rial.
        TickSize = 1,
        QtyStep = 1,
        MinOrderQty = 0,
        MaxOrderQty = 0,
        DeliveryFeeRate = null,
        ContractSize = p.ContractSize,
        DisplayName = string.IsNullOrWhiteSpace(isCall ? p.Call.Ticker : p.Put.Ticker)
            ? null
            : (isCall ? p.Call.Ticker : p.Put.Ticker),
    };

    /// <summary>
    /// The symbol is chosen by the quote's own side, so the quote passed in must belong to the
    /// pair.
    /// </summary>
    private static OptionTickerDto Ticker(TsetmcOptionPair p, TsetmcOptionQuote q, DateTime observedAtUtc) => new()
    {
        Symbol = q.IsCall ? p.CallSymbol : p.PutSymbol,
        ObservedAtUtc = observedAtUtc,
        // The mark is the quote's mid (zero when there is none); the index is the
        // underlying's price.
        MarkPrice = q.Mid ?? 0m,
        IndexPrice = p.UnderlyingPrice,
        UnderlyingPrice = p.UnderlyingPrice,
        Bid1Price = q.BestBid,
        Bid1Size = q.BestBidQuantity,
        Ask1Price = q.BestAsk,
        Ask1Size = q.BestAskQuantity,
        OpenInterest = q.OpenInterest,
        Volume24h = q.Volume,
        // Last price against yesterday's price, not a rolling 24h change; zero when
        // either is missing.
        Change24h = q.LastPrice > 0m && q.YesterdayPrice > 0m ? (q.LastPrice - q.YesterdayPrice) / q.YesterdayPrice : 0m,
        // TSETMC has no per-contract IV and no greeks, so neither is manufactured here.
        // Consumers needing iv/greeks must calculate them locally.
        IvMissing = true,
        GreeksMissing = true,
        OpenInterestMissing = false,
        VolumeMissing = false,
    };
}
