using BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Lens.Activation;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>
/// One symbol on the chart: its history, and the page that draws it. A class rather than a
/// method because it has state — the bars downloaded so far, and which requests are still in
/// flight — and because the window has to be able to forget all of it when the trader switches
/// symbol or interval.
/// </summary>
internal sealed class LensChartSession
{
    /// <summary>
    /// The first load asks for this many bars, and a scroll batch for OlderBatchCandles. Both are
    /// counts of bars, not a span of time.
    /// </summary>
    public const int FirstLoadCandles = 5000;
    public const int OlderBatchCandles = 500;

    private readonly IMarketDataFetcher _fetcher;
    private readonly IChartPage _page;

    // A test or another clock would rather not race the machine's.
    private readonly TimeProvider _time;
    private List<CandleDto> _candles;
    /// <summary>
    /// Bumped by every LoadAsync. Each async method captures it before awaiting and compares it
    /// afterwards, so results that arrive for a symbol or interval no longer shown are dropped.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Guards scrolling only. Polling has its own flag, so a poll and a history fetch can run at
    /// the same time.
    /// </summary>
    private bool _historyBusy;
    private bool _tickBusy;

    public LensChartSession(IMarketDataFetcher fetcher, IChartPage page,
        TimeProvider? time = null)
    {
        _fetcher = fetcher;
        _page = page;
        _time = time ?? TimeProvider.System;
        _candles = [];
        Symbol = string.Empty;
        Interval = KlineInterval.OneHour;
    }

    /// <summary>The symbol and interval the candles below are for.</summary>
    public string Symbol { get; private set; }

    public KlineInterval Interval { get; private set; }

    /// <summary>The bars already on the chart, oldest → newest.</summary>
    public IReadOnlyList<CandleDto> Candles => _candles;

    /// <summary>What changed, so the window can react.</summary>
    public event Action<ChartChange>? CandlesChanged;

    /// <summary>
    /// The length of one bar in seconds. For example, OneHour gives 3600. Every range below is
    /// built from bar open times plus or minus this.
    /// </summary>
    private long Step => (long)Interval.ToTimeSpan().TotalSeconds;

    /// <summary>
    /// Starts over for one symbol and interval: the bars in hand are dropped and the first page is
    /// downloaded and drawn.
    /// </summary>
    public async Task<ChartLoad> LoadAsync(string symbol, KlineInterval interval,
        CancellationToken cancellationToken)
    {
        // Incremented before the first await, so any call still in flight sees a mismatch as soon
        // as it resumes.
        int generation = ++_generation;
        Symbol = symbol;
        Interval = interval;
        _candles = [];
        // A scroll for the previous symbol would otherwise block this one. Its finally will not
        // clear the flag, because its generation no longer matches.
        _historyBusy = false;

        IReadOnlyList<CandleDto> page;
        try
        {
            page = await _fetcher.GetRecentCandlesAsync(symbol, interval, FirstLoadCandles,
                cancellationToken);
        }
        catch (LensServerException exception)
        {
            // A failure is reported only while this load is still the current one.
            return new ChartLoad(generation == _generation, LensMessages.For(exception));
        }

        // Someone else is now in charge of the chart; this result is no longer wanted.
        if (generation != _generation)
            return new ChartLoad(false, null);
        if (page.Count == 0)
            return new ChartLoad(true, $"برای {symbol} کندلی نیامد.");

        var ordered = Ordered(page);
        // Checked turns a thrown or falsy result into text starting with "ERROR:", which the next
        // check looks for.
        var answer = await _page.RunAsync(Checked($"loadHistory({ChartCandleJson.Candles(ordered)})"));
        if (generation != _generation)
            return new ChartLoad(false, null);
        if (answer is null || answer.Contains("ERROR:", StringComparison.Ordinal))
            return new ChartLoad(true, "چارت کندل‌ها را نپذیرفت. دوباره امتحان کنید.");

        // The list is replaced only after the page accepted the bars, so Candles always matches
        // what is drawn.
        _candles = ordered;
        CandlesChanged?.Invoke(ChartChange.Loaded);
        return new ChartLoad(true, null, ordered.Count);
    }

    /// <summary>
    /// Downloads a batch of <see cref="OlderBatchCandles"/> bars ending one interval before the
    /// given one, or before the first bar on the chart if that is earlier, and puts them in front.
    /// </summary>
    public async Task LoadOlderAsync(long beforeTimestamp, CancellationToken cancellationToken)
    {
        // The default answer ends the page's pending request. The finally sends whatever answer is
        // set, so an early return, a failure or a cancellation still releases the page.
        var answer = IctChartScripts.AbortHistoryLoad();
        var generation = _generation;
        if (_historyBusy || _candles.Count == 0)
        { await _page.RunAsync(answer); return; }
        _historyBusy = true;
        try
        {
            // The window ends before the first bar already drawn, so no bar held is asked for again.
            var first = _candles[0];
            // For example, with a first bar at 1000000, a later beforeTimestamp and a 3600 s step,
            // end is 996400 and start is 499 steps earlier, so 500 bars are asked for.
            var end = DateTimeOffset.FromUnixTimeSeconds(Math.Min(beforeTimestamp, first.Time) - Step).UtcDateTime;
            var start = end.AddSeconds(-Step * (OlderBatchCandles - 1));
            var page = await _fetcher.GetHistoricalDataAsync(Symbol, Interval, start, end,
                cancellationToken);
            if (generation != _generation) return;

            // Read again after the await, because the list may have been replaced while the
            // download ran.
            first = _candles[0];
            // Only bars strictly before the first held bar are kept, so any overlap or duplicate
            // from the server is dropped.
            var older = Ordered(page.Where(candle => candle.Time < first.Time));
            if (older.Count == 0)
            { answer = IctChartScripts.SetNoMoreHistory(); return; }

            _candles = [..older, .._candles];
            answer = IctChartScripts.PrependHistory(ChartCandleJson.Candles(older));
            CandlesChanged?.Invoke(ChartChange.Older);
        }
        // Scrolling is asked again the next time, so a failure here costs a retry and reports nothing.
        catch (Exception exception) when (exception is LensServerException or OperationCanceledException)
        {
            return;
        }
        finally
        {
            // Cleared only for the same generation. Otherwise LoadAsync has already reset the
            // flag, and a newer call may be holding it.
            if (generation == _generation) _historyBusy = false;
            await _page.RunAsync(answer);
        }
    }

    /// <summary>
    /// Downloads the bars from one interval after the given one, or after the last bar on the
    /// chart if that is later, up to now, and puts them behind the drawn history. The forward twin
    /// of <see cref="LoadOlderAsync"/>.
    /// </summary>
    public async Task LoadNewerAsync(long afterTimestamp, CancellationToken cancellationToken)
    {
        var answer = IctChartScripts.AbortHistoryLoad();
        var generation = _generation;
        if (_historyBusy || _candles.Count == 0)
        { await _page.RunAsync(answer); return; }
        _historyBusy = true;
        try
        {
            var last = _candles[^1];
            // Starts one bar after the later of the two times, so the last held bar is never asked
            // for again.
            var start = DateTimeOffset.FromUnixTimeSeconds(Math.Max(afterTimestamp, last.Time) + Step).UtcDateTime;
            var now = _time.GetUtcNow().UtcDateTime;
            // A start in the future means there is nothing to fetch. The finally still sends the
            // abort answer.
            if (start > now) return;
            var page = await _fetcher.GetHistoricalDataAsync(Symbol, Interval, start, now,
                cancellationToken);
            if (generation != _generation) return;

            last = _candles[^1];
            var newer = Ordered(page.Where(candle => candle.Time > last.Time));
            if (newer.Count == 0) return;

            _candles = [.._candles, ..newer];
            answer = IctChartScripts.PrependHistory(ChartCandleJson.Candles(newer));
            CandlesChanged?.Invoke(ChartChange.Newer);
        }
        catch (Exception exception) when (exception is LensServerException or OperationCanceledException)
        {
            return;
        }
        finally
        {
            if (generation == _generation) _historyBusy = false;
            await _page.RunAsync(answer);
        }
    }

    /// <summary>
    /// Asks for the bar that is open now or was opened most recently and draws it. When it is a new
    /// bar, the bar held before it is fetched again for its final values, together with any bars
    /// skipped — the server can restart while the chart is open — and drawn in order first.
    /// </summary>
    public async Task<ChartTick> TickAsync(CancellationToken cancellationToken)
    {
        // A poll that starts while another is running does nothing, instead of queuing.
        if (_tickBusy || _candles.Count == 0) return ChartTick.Nothing;
        _tickBusy = true;
        var generation = _generation;
        try
        {
            var latest = await _fetcher.GetLatestCandleAsync(Symbol, Interval, cancellationToken);
            if (generation != _generation || latest is not { } candle)
                return ChartTick.Nothing;

            // Older than the last bar on the chart: nothing to draw.
            if (candle.Time < _candles[^1].Time) return ChartTick.Nothing;

            int before = _candles.Count;
            // A new bar means the held one has closed, and a gap wider than one step means bars
            // were skipped. For example, with the last bar at 3600, the latest at 14400 and a step
            // of 3600, the bars 3600 through 10800 are fetched.
            if (candle.Time > _candles[^1].Time)
            {
                var start = DateTimeOffset.FromUnixTimeSeconds(_candles[^1].Time).UtcDateTime;
                var end = DateTimeOffset.FromUnixTimeSeconds(candle.Time - Step).UtcDateTime;
                var gap = await _fetcher.GetHistoricalDataAsync(Symbol, Interval, start, end,
                    cancellationToken);
                if (generation != _generation) return ChartTick.Nothing;

                // The filter is against the live last bar and the new candle, so of the bars held
                // only the last is redrawn (DrawAsync replaces it), and nothing at or after the
                // candle. Bars are drawn one at a time, oldest first.
                foreach (var missed in Ordered(gap.Where(c => c.Time >= _candles[^1].Time && c.Time < candle.Time)))
                    if (!await DrawAsync(missed, generation)) return ChartTick.Nothing;
            }

            if (!await DrawAsync(candle, generation))
                return ChartTick.Nothing;

            // NewCandle when at least one bar was appended. FormingCandle when only the open bar
            // was replaced.
            CandlesChanged?.Invoke(_candles.Count > before ? ChartChange.NewCandle : ChartChange.FormingCandle);
            return new ChartTick(candle, null);
        }
        catch (LensServerException exception)
        {
            return generation == _generation
                ? new ChartTick(null, LensMessages.For(exception))
                : ChartTick.Nothing;
        }
        finally
        {
            // Always released, including when a cancellation propagates out of this method.
            _tickBusy = false;
        }
    }

    /// <summary>
    /// Draws one bar and remembers it, unless the session has changed symbol while the javascript
    /// call was in flight.
    /// </summary>
    private async Task<bool> DrawAsync(CandleDto candle, int generation)
    {
        await _page.RunAsync(IctChartScripts.UpdateCandle(ChartCandleJson.Candle(candle)));
        if (generation != _generation) return false;

        // A bar with the same open time as the last one replaces it, as the open bar is revised.
        // Anything else is appended.
        if (_candles[^1].Time == candle.Time)
            _candles[^1] = candle;
        else
            _candles.Add(candle);
        return true;
    }

    /// <summary>
    /// <c>executeScriptAsync</c> reports only whether its async function resolved, so the
    /// expression is wrapped and any exception is brought back as a value to be read.
    /// </summary>
    private static string Checked(string expression) =>
        "(function(){ try { return (" + expression + ") ? 'OK' : 'ERROR:refused'; } "
        + "catch (e) { return 'ERROR:' + ((e && e.message) || e); } })()";

    /// <summary>
    /// Duplicates by open time keep the last one seen, and the result is sorted oldest to newest.
    /// An empty input gives an empty list.
    /// </summary>
    private static List<CandleDto> Ordered(IEnumerable<CandleDto> candles) =>
        candles.GroupBy(candle => candle.Time).Select(group => group.Last())
            .OrderBy(candle => candle.Time).ToList();

}
