using System.Linq;

using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

using CandleDto = BELVEMEX.AI.Enterprise.Library.Models.CandleDto;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

/// <summary>
/// Seeds closed candles for each enabled timeframe from one fetcher call per timeframe, fetched
/// concurrently. Partial results are returned with a warning, and the call throws only when every
/// requested timeframe failed.
/// </summary>
internal sealed class LiquidityMssGapSeedLoader
{
    /// <summary>
    /// The instant-readiness window: 5 days of recorded bars per timeframe, so the engine/chart has enough
    /// context to show immediately. Capped to each timeframe's own configured count and never below 2 bars.
    /// </summary>
    internal static readonly System.TimeSpan InstantWindow = System.TimeSpan.FromDays(5);

    /// <summary>
    /// Every timeframe string this loader emits, as one frozen catalogue.
    /// </summary>
    internal static System.Collections.Generic.IReadOnlyList<string> KnownTimeframes { get; } =
        ["1H", "4H", "1D", "1W"];

    /// <summary>
    /// Per-request ceiling on bars. Counts above it are cut before the fetch, but the age gate
    /// below still uses the uncut count.
    /// </summary>
    private const int MaxCandlesPerRequest = 1000;

    /// <summary>
    /// Timeframes not listed here are ignored even if enabled, so the returned dictionary never
    /// holds keys outside this table.
    /// </summary>
    private static readonly (string Timeframe, KlineInterval Interval, int DefaultCount)[] Sources =
    [
        ("1H", KlineInterval.OneHour, 1000),
        ("4H", KlineInterval.FourHours, 1000),
        ("1D", KlineInterval.OneDay, 730),
        ("1W", KlineInterval.OneWeek, 260),
    ];

    internal async System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyDictionary<string,
        System.Collections.Generic.IReadOnlyList<ClosedCandleV1>>> LoadAsync(
        IMarketDataFetcher fetcher,
        LiquidityMssGapFeedContext context,
        System.DateTimeOffset nowUtc,
        System.Collections.Generic.IReadOnlySet<string> enabledTimeframes,
        bool instantMode,
        System.Threading.CancellationToken cancellationToken)
    {
        // The context parameter is not null-checked, though the failure and warning paths
        // dereference it.
        System.ArgumentNullException.ThrowIfNull(fetcher);
        System.ArgumentNullException.ThrowIfNull(enabledTimeframes);

        // The seed is intentionally partial-tolerant: a single timeframe's failure must not abort the
        // whole seed, so each timeframe is fetched independently.
        if (nowUtc.Offset != System.TimeSpan.Zero)
        {
            // Candle close times are compared against nowUtc. A non-zero offset is rejected
            // outright rather than converted.
            throw new System.ArgumentException("Seed clock must be UTC.", nameof(nowUtc));
        }

        // An empty enabled set gives an empty wanted array. That path returns an empty dictionary
        // without throwing or warning.
        var wanted = Sources.Where(s => enabledTimeframes.Contains(s.Timeframe)).ToArray();
        var results = (await System.Threading.Tasks.Task.WhenAll(
            wanted.Select(source => LoadSourceAsync(
                fetcher,
                context,
                source.Timeframe,
                source.Interval,
                // Instant mode fetches only the trailing instant window of recorded bars per timeframe.
                instantMode ? InstantCount(source.Timeframe, source.DefaultCount) : source.DefaultCount,
                nowUtc,
                cancellationToken)))
            .ConfigureAwait(false))
            .Where(item => item.Candles is not null)
            .ToArray();

        // Throws only when nothing at all arrived. A timeframe that fetched but whose bars were
        // all filtered out still counts as arrived, with an empty list.
        if (results.Length == 0 && wanted.Length > 0)
        {
            throw new System.InvalidOperationException(
                $"LMG seed failed for every requested timeframe ({string.Join(", ", wanted.Select(w => w.Timeframe))}).");
        }

        // Missing timeframes are computed by set difference on the timeframe strings, so the log
        // names exactly the skipped sources.
        if (results.Length < wanted.Length)
        {
            Serilog.Log.Warning(
                "[LMG-SEED] {Symbol}: partial seed — {Ok}/{Wanted} timeframes arrived ({Missing} missing).",
                context.Symbol,
                results.Length,
                wanted.Length,
                string.Join(",", wanted.Select(w => w.Timeframe).Except(results.Select(o => o.Timeframe))));
        }

        // Each source appears once in the table, so timeframe keys are unique and ToDictionary
        // cannot hit a duplicate key.
        return results.ToDictionary(
            item => item.Timeframe,
            item => item.Candles!,
            System.StringComparer.Ordinal);
    }

    /// <summary>
    /// How many most-recent bars to fetch per timeframe for instant mode: the instant window's worth, but
    /// never more than the timeframe's own configured count and never fewer than 2.
    /// </summary>
    internal static int InstantCount(string timeframe, int normalCount)
    {
        // Ceiling rounds partial bars up. For example, 5 days on 1H is 120 bars, on 4H it is 30,
        // and on 1D it is 5. On 1W the result is 1, which the clamp lifts to 2.
        var window = LiquidityMssGapFeedTimeframes.Duration(timeframe);
        var barsInInstantWindow = (int)System.Math.Ceiling(InstantWindow.TotalMinutes / window.TotalMinutes);
        // Clamp requires normalCount >= 2. A smaller configured count would make the clamp throw.
        return System.Math.Clamp(barsInInstantWindow, 2, normalCount);
    }

    private static async System.Threading.Tasks.Task<(string Timeframe, System.Collections.Generic.IReadOnlyList<ClosedCandleV1>? Candles)> LoadSourceAsync(
        IMarketDataFetcher fetcher,
        LiquidityMssGapFeedContext context,
        string timeframe,
        KlineInterval interval,
        int count,
        System.DateTimeOffset nowUtc,
        System.Threading.CancellationToken cancellationToken)
    {
        // For example, a count of 1500 would fetch 1000 bars.
        var requestCount = System.Math.Min(count, MaxCandlesPerRequest);

        System.Collections.Generic.IReadOnlyList<CandleDto> fetched;
        try
        {
            // Cancellation that the token did not request, such as a timeout inside the fetcher,
            // falls into the general catch and only skips this timeframe.
            fetched = await fetcher.GetRecentCandlesAsync(context.Symbol, interval, requestCount, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (System.OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A genuine teardown (the session's own shutdown)—never masquerade it as a per-timeframe
            // exchange failure or swallow it into a partial seed.
            throw;
        }
        catch (System.Exception ex)
        {
            // Skip this timeframe only; the remaining timeframes must still seed and the engine must start.
            Serilog.Log.Warning(
                "[LMG-SEED] {Symbol} {Timeframe}: fetch failed ({Error}) — this timeframe is skipped, the rest continue.",
                context.Symbol,
                timeframe,
                ex.Message);
            // A null candle list is the marker for failure. Success always returns a non-null
            // array, which may be empty.
            return (timeframe, null);
        }

        // Close time is derived as open plus the nominal duration, not taken from the exchange.
        var duration = LiquidityMssGapFeedTimeframes.Duration(timeframe);

        // Age gate only — no count cap: bars closing earlier than 1.5 × count bars of this timeframe
        // before now are dropped.
        var earliestCloseUtc = nowUtc - duration * (double)count * 1.5;
        // The closed-candle predicate uses CLOSE time. We accept only history whose close is already known
        // at seed time. The group-and-take-last dedup keeps the last candle delivered for each open time.
        var closedCandles = fetched
            .Select(candle => Map(candle, context, timeframe, duration))
            .Where(candle => candle.CloseTimeUtc <= nowUtc)
            .Where(candle => candle.CloseTimeUtc >= earliestCloseUtc)
            .GroupBy(candle => candle.Key.OpenTimeUtc)
            .Select(group => group.Last())
            .OrderBy(candle => candle.Key.OpenTimeUtc)
            .ToArray();

        // Show requested vs really-closed so a thin timeframe reads as "not enough supply".
        Serilog.Log.Debug(
            "[LMG-SEED] {Symbol} {Timeframe}: requested={Requested} fetched={Fetched} closed={Closed}",
            context.Symbol,
            timeframe,
            count,
            fetched.Count,
            closedCandles.Length);
        return (timeframe, closedCandles);
    }

    private static ClosedCandleV1 Map(
        CandleDto candle,
        LiquidityMssGapFeedContext context,
        string timeframe,
        System.TimeSpan duration)
    {
        // The candle time is read as Unix seconds marking the bar open.
        var openTime = System.DateTimeOffset.FromUnixTimeSeconds(candle.Time).ToUniversalTime();
        return new ClosedCandleV1
        {
            Key = new CandleKeyV1
            {
                Exchange = context.Exchange,
                MarketType = context.MarketType,
                Symbol = context.Symbol,
                Timeframe = timeframe,
                OpenTimeUtc = openTime,
            },
            CloseTimeUtc = openTime + duration,
            Open = candle.Open,
            High = candle.High,
            Low = candle.Low,
            Close = candle.Close,
            Volume = candle.Volume,
        };
    }
}

/// <summary>
/// Presentation-only latest-wins scheduler: many notifications may request a redraw, but only one pump
/// runs at a time.
/// </summary>
internal sealed class RefreshCoalescer
{
    /// <summary>
    /// Both flags hold 0 or 1 and change only by atomic exchange, so Request can be called from any
    /// thread.
    /// </summary>
    private int _pumpRunning;
    private int _dirty;

    public bool IsDirty => System.Threading.Volatile.Read(ref _dirty) == 1;
    public bool IsPumpRunning => System.Threading.Volatile.Read(ref _pumpRunning) == 1;

    /// <summary>
    /// Latest-wins: the request always marks pending work, even when a pump is already running.
    /// </summary>
    /// <returns>True when the caller must schedule a pump; false when one is already running.</returns>
    public bool Request()
    {
        // Dirty is set before the pump claim. A pump that clears dirty in TryBeginPass after this
        // point still sees the request, or EndPump reports it.
        System.Threading.Interlocked.Exchange(ref _dirty, 1);
        // Only the caller that flips the running flag from 0 to 1 gets true, so at most one pump
        // is scheduled at a time.
        return System.Threading.Interlocked.Exchange(ref _pumpRunning, 1) == 0;
    }

    /// <summary>Clears pending display work at the start of one pass. False means no pass is required.</summary>
    public bool TryBeginPass() => System.Threading.Interlocked.Exchange(ref _dirty, 0) == 1;

    /// <summary>Flags pending display work.</summary>
    public void MarkDirty() => System.Threading.Interlocked.Exchange(ref _dirty, 1);

    /// <summary>
    /// Ends the pump; returns true when work is still pending or <paramref name="extraWork"/> is set.
    /// </summary>
    public bool EndPump(bool extraWork = false)
    {
        // Running is released before dirty is read. A request landing in between either sees
        // running as 0 and schedules its own pump, or is caught by this return. In that race both
        // can be true, so the caller should re-claim through Request rather than loop blindly.
        System.Threading.Interlocked.Exchange(ref _pumpRunning, 0);
        return System.Threading.Volatile.Read(ref _dirty) == 1 || extraWork;
    }
}
