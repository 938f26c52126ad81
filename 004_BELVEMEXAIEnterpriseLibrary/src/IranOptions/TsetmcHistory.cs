using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// The pure arithmetic behind the historical IV surface: turns a
/// live snapshot into rows for the day's file, isolates the at-the-money read
/// that per-row columns could never carry, and computes a rank.
///
/// Kept apart from the writer: everything here is a function of its
/// arguments. Nothing here reads a clock — the caller states "now".
/// </summary>
public static class TsetmcHistory
{
    /// <summary>
    /// How long after the session close a snapshot stops being "during the
    /// session". Anything before close-plus-grace is treated as an intraday
    /// read and never stored.
    /// </summary>
    public static readonly TimeSpan CloseGrace = TimeSpan.FromMinutes(30);

    /// <summary>
    /// The tenor IV is read at. Thirty days is the common benchmark for
    /// implied-volatility surfaces (the VIX's 30-day window).
    /// </summary>
    public const int TargetTenorDays = 30;

    /// <summary>
    /// The shortest time to expiry, in calendar days, the ATM read will use.
    /// Close to expiry, at-the-money IV is a measurement artefact rather than
    /// a view.
    /// </summary>
    public const int MinTenorDays = 7;

    /// <summary>
    /// How many observations a rank needs before it means anything. Below this
    /// the rank line states the count instead of inventing a position in a
    /// range two points wide.
    /// </summary>
    public const int MinHistoryDays = 20;

    /// <summary>
    /// The Tehran trading day a snapshot is filed under, or null when the
    /// snapshot is not safe to commit to the surface.
    ///
    /// "Safe" is three independent tests, each closing a way to write down a
    /// wrong number rather than a missing one:
    /// <list type="bullet">
    /// <item>it must be a session day at all - snapshots taken on other days
    ///   must be discarded;</item>
    /// <item>its observation time must be past close + <see cref="CloseGrace"/>,
    ///   so an intraday read is never what tomorrow's chart shows;</item>
    /// <item>it must carry at least one <c>TotalTradeCount</c> - a chain with
    ///   no trades has no closing quote to be "as of".</item>
    /// </list>
    /// A snapshot that fails any of them returns null.
    /// </summary>
    public static DateOnly? ClosedTradeDate(TsetmcOptionSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // The day is taken in Tehran time, so a snapshot observed late in the UTC evening can
        // already belong to the next Tehran date.
        var date = DateOnly.FromDateTime(TehranMarketClock.ToTehran(snapshot.ObservedAtUtc));

        // All three tests must hold; any single failure yields null, so a caller cannot file an
        // intraday or untraded chain under a date.
        return TehranMarketClock.IsTradingDay(date)
            && snapshot.ObservedAtUtc >= TehranMarketClock.SessionCloseUtc(date) + CloseGrace
            && snapshot.TotalTradeCount > 0m
            ? date
            : null;
    }

    /// <summary>
    /// One row per listed contract, with the implied volatility and delta
    /// taken from <see cref="TsetmcPricedTickers"/>. A contract whose IV or
    /// greeks are missing carries null rather than zero.
    /// </summary>
    public static IReadOnlyList<TsetmcDailyContract> Contracts(
        TsetmcOptionSnapshot snapshot,
        DateOnly tradeDate,
        DateTime nowUtc,
        IranOptionPricingSettings settings)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Capacity assumes two rows per pair, one call and one put.
        var rows = new List<TsetmcDailyContract>(snapshot.Pairs.Count * 2);

        foreach (var underlying in snapshot.Underlyings())
        {
            // Pricing is built per underlying, so each dictionary holds only that underlying's
            // tickers, keyed by exact, case-sensitive symbol.
            var priced = TsetmcPricedTickers.Build(snapshot, underlying.InsCode, nowUtc, settings)
                .ToDictionary(t => t.Symbol, StringComparer.Ordinal);

            TsetmcDailyContract Row(TsetmcOptionPair pair, TsetmcOptionQuote q, string symbol)
            {
                // Every call and put symbol must be present in the priced set; a missing one
                // throws rather than producing a row.
                var t = priced[symbol];

                return new TsetmcDailyContract(
                    tradeDate,
                    symbol,
                    pair.UnderlyingInsCode,
                    q.IsCall,
                    pair.Strike,
                    pair.ExpiryDate,
                    q.BestBid,
                    q.BestAsk,
                    q.LastPrice,
                    q.ClosingPrice,
                    q.OpenInterest,
                    q.Volume,
                    pair.UnderlyingPrice,
                    t.IvMissing ? null : t.MarkIv,
                    t.GreeksMissing ? null : t.Delta,
                    snapshot.ObservedAtUtc);
            }

            // Rows come out grouped by underlying, in snapshot order, with each pair's call
            // immediately followed by its put.
            foreach (var pair in snapshot.PairsOf(underlying.InsCode))
            {
                rows.Add(Row(pair, pair.Call, pair.CallSymbol));
                rows.Add(Row(pair, pair.Put, pair.PutSymbol));
            }
        }

        return rows;
    }

    /// <summary>
    /// The day's at-the-money implied volatility for one underlying: among the
    /// expiries at least <see cref="MinTenorDays"/> away, the one nearest
    /// <see cref="TargetTenorDays"/>, struck at the contract nearest spot,
    /// averaged across whichever of the call and put carries an IV. When
    /// neither leg of a strike carries an IV the next-nearest strike is tried,
    /// then the next expiry.
    ///
    /// Everything comes from quotes through <see cref="TsetmcPricedTickers"/>.
    /// </summary>
    public static TsetmcDailyUnderlyingIv? AtmIv(
        TsetmcOptionSnapshot snapshot,
        string underlyingInsCode,
        DateOnly tradeDate,
        DateTime nowUtc,
        IranOptionPricingSettings settings)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // An unknown underlying or one with no listed pairs has no read, which is null, not zero.
        var pairs = snapshot.PairsOf(underlyingInsCode);

        if (pairs.Count == 0)
        {
            return null;
        }

        // Spot is taken from the first pair, so all pairs of one underlying are expected to carry
        // the same underlying price.
        var spot = pairs[0].UnderlyingPrice;

        // A non-positive spot would make "nearest strike" meaningless, so there is no read.
        if (spot <= 0m)
        {
            return null;
        }

        var byTicker = TsetmcPricedTickers.Build(snapshot, underlyingInsCode, nowUtc, settings)
            .ToDictionary(t => t.Symbol, StringComparer.Ordinal);

        // Expiries under seven days are dropped, and the rest are ordered by distance from 30
        // days; for example, 25 and 35 days both score 5, and the earlier date goes first.
        var expiries = pairs
            .Select(p => p.ExpiryDate)
            .Distinct()
            .Where(d => TehranMarketClock.CalendarDaysLeft(d, nowUtc) >= MinTenorDays)
            .OrderBy(d => Math.Abs(TehranMarketClock.CalendarDaysLeft(d, nowUtc) - TargetTenorDays))
            .ThenBy(d => d);

        foreach (var expiry in expiries)
        {
            // Strikes nearest spot first; ties go to the lower strike.
            var nearest = pairs
                .Where(p => p.ExpiryDate == expiry)
                .OrderBy(p => Math.Abs(p.Strike - spot))
                .ThenBy(p => p.Strike);

            foreach (var pair in nearest)
            {
                // A leg counts only if its IV is present and positive, so one usable leg gives
                // that leg's IV and two give their mean.
                var legs = new[] { byTicker[pair.CallSymbol], byTicker[pair.PutSymbol] }
                    .Where(t => !t.IvMissing && t.MarkIv > 0m)
                    .Select(t => t.MarkIv)
                    .ToList();

                // With no usable leg, the next-nearest strike of the same expiry is tried before
                // moving to the next expiry.
                if (legs.Count == 0)
                {
                    continue;
                }

                // The strike and expiry recorded are the ones actually used, which may not be the
                // nearest if closer contracts had no IV.
                return new TsetmcDailyUnderlyingIv(
                    tradeDate,
                    underlyingInsCode,
                    pair.UnderlyingName,
                    legs.Average(),
                    expiry,
                    pair.Strike,
                    spot,
                    snapshot.ObservedAtUtc);
            }
        }

        return null;
    }

    /// <summary>
    /// The day's ATM IV for every underlying in the snapshot, in the
    /// snapshot's underlying order. Underlyings with no usable read
    /// are skipped rather than reported as zero: a missing ATM is "no read",
    /// a fabricated 0 is a false rank.
    /// </summary>
    public static IReadOnlyList<TsetmcDailyUnderlyingIv> AtmIvs(
        TsetmcOptionSnapshot snapshot,
        DateOnly tradeDate,
        DateTime nowUtc,
        IranOptionPricingSettings settings)
    {
        // Null reads are filtered out, so the result can be shorter than the underlying list or
        // empty.
        return snapshot.Underlyings()
            .Select(u => AtmIv(snapshot, u.InsCode, tradeDate, nowUtc, settings))
            .Where(r => r is not null)
            .Select(r => r!)
            .ToList();
    }

    /// <summary>
    /// Where the current IV sits in its own history, by both definitions.
    ///
    /// Rank is the position within the observed high/low range, and
    /// Percentile is the fraction of observed days whose IV was below today's.
    /// They disagree exactly when one old day set an extreme, and reporting
    /// only one of them would hide that.
    ///
    /// Returns a value even below <paramref name="minHistoryDays"/>: rank and
    /// percentile are then null, but the count and the range still say
    /// something.
    ///
    /// History days with a non-positive IV are dropped rather than treated as
    /// zero - a zero in the series would drag a Min that is supposed to be
    /// observed.
    /// </summary>
    public static TsetmcIvRank Rank(
        decimal? currentIv,
        IEnumerable<decimal> history,
        int minHistoryDays = MinHistoryDays)
    {
        // A null history is treated as empty, and zero or negative days are discarded before
        // counting toward the minimum.
        var observed = (history ?? Enumerable.Empty<decimal>()).Where(v => v > 0m).ToList();

        // With no usable current IV, the count and range are still returned so the caller can show
        // how much history exists.
        if (currentIv is not { } iv || iv <= 0m)
        {
            return new TsetmcIvRank(null, null, null, observed.Count, Min(observed), Max(observed), "IV امروز محاسبه نشد");
        }

        // Too little history leaves rank and percentile null, and the reason states the count
        // against the minimum.
        if (observed.Count < minHistoryDays)
        {
            return new TsetmcIvRank(
                iv,
                null,
                null,
                observed.Count,
                Min(observed),
                Max(observed),
                $"تاریخچه کافی نیست ({observed.Count} از {minHistoryDays} روز)");
        }

        var low = observed.Min();
        var high = observed.Max();
        // This uses strictly-below, so equal days do not count; for example, 15 of 20 days below
        // today gives 75.
        var percentile = 100m * observed.Count(v => v < iv) / observed.Count;

        // A flat history would divide by zero in rank, so only the percentile is given.
        if (high == low)
        {
            return new TsetmcIvRank(iv, null, decimal.Round(percentile, 1), observed.Count, low, high, "IV همهٔ روزها یکسان بوده است");
        }

        // Today is not part of the history, so it can fall outside the range; the clamp caps it.
        // For example, low 20, high 40 and IV 45 give 100, while IV 35 gives 75.
        var rank = Math.Clamp(100m * (iv - low) / (high - low), 0m, 100m);

        return new TsetmcIvRank(
            iv,
            decimal.Round(rank, 1),
            decimal.Round(percentile, 1),
            observed.Count,
            low,
            high,
            null);
    }

    /// <summary>
    /// These return null on an empty list because Enumerable.Min throws on an empty sequence.
    /// </summary>
    private static decimal? Min(List<decimal> v) => v.Count == 0 ? null : v.Min();

    private static decimal? Max(List<decimal> v) => v.Count == 0 ? null : v.Max();
}
