using System.Globalization;
using System.Text.Json;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization;
using BELVEMEX.AI.Lens.Chart;

namespace BELVEMEX.AI.Lens.Analysis;

/// <summary>
/// Feeds the Enterprise LMG engine from the operator's Bybit source and the chart behind it. This type owns
/// lifecycle only: load facts into the debugger after the first paint, retain its latest replay, draw/clear
/// shapes idempotently, and focus a selected level. It does not calculate or alter LMG semantics.
/// </summary>
internal sealed class LensLmgChart
{
    /// <summary>
    /// How long the timeframe change keeps waiting for the chart before the focus is dropped.
    /// </summary>
    public static readonly TimeSpan PendingFocusLife = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The only venue the LMG operator target exposes; the debugger stamps nothing and the shell passes this.
    /// </summary>
    public const string Exchange = "BYBIT";

    private readonly LiquidityMssGapDebuggerViewModel _lmg;
    private readonly LensChartSession _chart;
    private readonly IChartPage _page;
    private readonly IMarketDataFetcher _fetcher;
    private readonly Func<string, Task<LmgMarket>> _market;
    private readonly Action<KlineInterval> _switchTimeframe;
    private readonly Action<string> _problem;
    private readonly TimeProvider _time;
    /// <summary>
    /// Captured at construction, so the constructor must run on the UI thread. If there is no
    /// context here, OnUi runs every handler inline on whichever thread raised the event.
    /// </summary>
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;

    /// <summary>
    /// Goes up by one on each full chart load. Stale loads and pending focuses are measured against
    /// it.
    /// </summary>
    private int _revision;
    /// <summary>
    /// A focus waiting for the chart to reload after a timeframe switch. Revision is the first load
    /// allowed to satisfy it, and At starts its PendingFocusLife.
    /// </summary>
    private (string LevelId, long? EventTime, int Revision, DateTimeOffset At)? _pendingFocus;

    /// <param name="lmg">The Enterprise debugger; its settings, replay and live source are its single truth.</param>
    /// <param name="chart">The shell's single chart session.</param>
    /// <param name="page">The chart WebView; shape calls and page caches are serialized onto its thread.</param>
    /// <param name="fetcher">Bybit's market-data boundary; the live source sockets share it.</param>
    /// <param name="switchTimeframe">The shell's own timeframe action, so the toggle can reach an unlisted interval.</param>
    /// <param name="problem">reports a fact LMG could not get, in one line;</param>
    /// <param name="time">Clock used by the transient focus retry session.</param>
    public LensLmgChart(LiquidityMssGapDebuggerViewModel lmg, LensChartSession chart, IChartPage page,
                        IMarketDataFetcher fetcher, Func<string, Task<LmgMarket>> market,
                        Action<KlineInterval> switchTimeframe, Action<string> problem, TimeProvider? time = null)
    {
        ArgumentNullException.ThrowIfNull(lmg);
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(page);
        ArgumentNullException.ThrowIfNull(fetcher);
        ArgumentNullException.ThrowIfNull(market);
        ArgumentNullException.ThrowIfNull(switchTimeframe);
        ArgumentNullException.ThrowIfNull(problem);
        _lmg = lmg;
        _chart = chart;
        _page = page;
        _fetcher = fetcher;
        _market = market;
        _switchTimeframe = switchTimeframe;
        _problem = problem;
        _time = time ?? TimeProvider.System;

        // Only a full load resets context. Older, newer and forming candles leave it as it is.
        _chart.CandlesChanged += change =>
        {
            if (change == ChartChange.Loaded)
            {
                OnUi(OnChartLoadedAsync);
            }
        };
        // Every engine event is marshalled onto the UI thread, because page calls are serialized
        // there.
        _lmg.ProjectionReady += projection => OnUi(() => DrawAsync(projection));
        _lmg.OverlayClearRequested += () => OnUi(() => _page.RunAsync(Call("clear")));
        _lmg.DisplayOptionsChanged += () => OnUi(() => _page.RunAsync(DisplayOptionsScript()));
        _lmg.OwnZigZagRequested += _ => OnUi(() => _page.RunAsync(DisplayOptionsScript()));
        // A null id clears the page's selection. Any other id goes through the full focus path.
        _lmg.LevelSelectionRequested += levelId => OnUi(() => levelId is null
            ? _page.RunAsync(Call("select", "null"))
            : FocusAsync(levelId, eventTime: null));
    }

    /// <summary>The revision the latest chart load was stamped with.</summary>
    public int Revision => _revision;

    /// <summary>Answers a selection or focus message posted by the chart page.</summary>
    public Task OnPageMessageAsync(ChartMessage message)
    {
        switch (message.Type)
        {
            // Messages without text fail the pattern and fall to the default, which ignores them.
            case "liquidityMssGapSelected" when message.Text is { } levelId:
                _lmg.SelectLevelFromChart(levelId);
                return Task.CompletedTask;
            case "liquidityMssGapFocus" when message.Text is { } focusId:
                return FocusAsync(focusId, eventTime: null);
            default:
                return Task.CompletedTask;
        }
    }

    /// <summary>Navigate from a history item to the exact source-change marker inside this screen's TTL.</summary>
    public Task FocusEventAsync(string levelId, DateTimeOffset occurredAt)
    {
        // Sent as Unix seconds, so any sub-second part of the time is dropped.
        return FocusAsync(levelId, occurredAt.ToUnixTimeSeconds());
    }

    /// <summary>The screen is going away; the Enterprise activation ends with it.</summary>
    public void Shutdown() => _lmg.Shutdown();

    private async Task OnChartLoadedAsync()
    {
        var symbol = _chart.Symbol;
        // The revision is claimed before the market await, so a load that starts during the await
        // makes this one stale.
        var revision = ++_revision;
        _lmg.PrepareChartContext(symbol);

        LmgMarket market;
        try
        {
            market = await _market(symbol);
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates instead of being reported. OnUi reports only faulted tasks,
            // so it stays silent.
            throw;
        }
        catch (Exception rejection)
        {
            _problem($"بازار این نماد برای سطوح LMG معلوم نشد: {rejection.Message}");
            return; // the current context revision is deliberately not marked ready
        }
        // A newer load started while this one awaited. Stop here so an older symbol's context
        // never overwrites it.
        if (revision != _revision)
        {
            return;
        }

        // This revision is the same number that later render calls are stamped with.
        var context = JsonSerializer.Serialize(new
        {
            exchange = Exchange,
            marketType = market.MarketType,
            symbol,
            revision,
        });
        // The page gets its context before the chart is marked ready and the projection is
        // published, so the first render follows it.
        await _page.RunAsync(Call("setContext", context));

        _lmg.MarkChartReady(symbol, chartUsesLiveData: true);
        _lmg.PublishCurrentProjection();
        await _lmg.StartOrUpdateLiveAsync(_fetcher, Exchange, market.MarketType, symbol, market.TickSize, chartUsesLiveData: true);
    }

    private async Task DrawAsync(LiquidityReplayProjectionV1 projection)
    {
        // Options are sent again before every render, so the shapes always follow the current
        // toggles.
        await _page.RunAsync(DisplayOptionsScript());
        await _page.RunAsync(Call("render", LiquidityReplayProjectionJson.Serialize(projection), _revision.ToString(CultureInfo.InvariantCulture)));
        // Renders from before the switch leave the pending focus alone. Example: switching at
        // revision 4 waits for 5, so a render stamped 4 is skipped and the render stamped 5 runs
        // the focus.
        if (_pendingFocus is { } pending && _revision >= pending.Revision)
        {
            _pendingFocus = null;
            // The pending focus is cleared either way. After 30 seconds it is dropped without
            // running.
            if (_time.GetUtcNow() - pending.At <= PendingFocusLife)
            {
                await RunFocusAsync(pending.LevelId, pending.EventTime);
            }
        }
    }

    private async Task FocusAsync(string levelId, long? eventTime)
    {
        // Ids are matched ordinally, and the first match wins.
        var level = _lmg.Levels.FirstOrDefault(item => string.Equals(item.LevelId, levelId, StringComparison.Ordinal));
        if (level is null)
        {
            return; // no replay contains that level
        }

        if (!_lmg.IsOverlayVisible)
        {
            _lmg.IsOverlayVisible = true; // an inspection action also buys its own context
        }
        _lmg.SelectLevelFromChart(levelId);

        // An unknown timeframe gives null, so the focus runs on the current chart without
        // switching.
        if (IntervalOf(level.SourceTimeframe) is { } interval && interval != _chart.Interval)
        {
            // Waits for the next load. Only the latest request is kept, and it overwrites any
            // earlier pending focus.
            _pendingFocus = (levelId, eventTime, _revision + 1, _time.GetUtcNow());
            _switchTimeframe(interval);
            return;
        }

        await RunFocusAsync(levelId, eventTime);
    }

    private async Task RunFocusAsync(string levelId, long? eventTime)
    {
        // Serializing produces a quoted, escaped script string literal.
        var id = JsonSerializer.Serialize(levelId);
        var script = eventTime is { } at
            ? Call("focusEventTime", id, at.ToString(CultureInfo.InvariantCulture))
            : Call("focus", id);
        // Any result other than exactly "true" is reported as not found.
        if (await _page.RunAsync(script) != "true")
        {
            _problem("سطح LMG روی این چارت پیدا نشد.");
        }
    }

    /// <summary>
    /// A dictionary keeps keys such as "1H", which are not valid member names, spelled exactly.
    /// </summary>
    private string DisplayOptionsScript() => Call("setDisplayOptions", JsonSerializer.Serialize(new Dictionary<string, object?>
    {
        ["lines"] = _lmg.ShowLines,
        ["boxes"] = _lmg.ShowOriginBoxes,
        ["labels"] = _lmg.ShowLabels,
        ["mitigated"] = _lmg.ShowMitigated,
        ["ownZigZag"] = _lmg.ShowOwnZigZag,
        ["tooltip"] = _lmg.ShowTooltip,
        ["timeframes"] = new Dictionary<string, bool>
        {
            ["1H"] = _lmg.Show1H,
            ["4H"] = _lmg.Show4H,
            ["1D"] = _lmg.Show1D,
            ["1W"] = _lmg.Show1W,
        },
    }));

    /// <summary>
    /// Arguments are inserted unescaped, so each must already be a valid script expression: JSON,
    /// number text or "null".
    /// </summary>
    private static string Call(string function, params string[] arguments)
    {
        return $"window.BELVEMEX.liquidityMssGap.{function}({string.Join(", ", arguments)});";
    }

    /// <summary>
    /// Any other timeframe gives null, which means no timeframe switch.
    /// </summary>
    internal static KlineInterval? IntervalOf(string timeframe) => timeframe switch
    {
        "1H" => KlineInterval.OneHour,
        "4H" => KlineInterval.FourHours,
        "1D" => KlineInterval.OneDay,
        "1W" => KlineInterval.OneWeek,
        _ => null,
    };

    private void OnUi(Func<Task> work)
    {
        // Already on the UI thread, or none was captured: the work runs synchronously here.
        if (_ui is null || SynchronizationContext.Current == _ui)
        {
            Run();
            return;
        }
        _ui.Post(_ => Run(), null);

        // Only faults reach _problem. When a context exists, the report runs on it.
        void Run() => work().ContinueWith(failed => _problem($"LMG روی چارت رسم نشد: {failed.Exception!.GetBaseException().Message}"),
                                          CancellationToken.None,
                                          TaskContinuationOptions.OnlyOnFaulted,
                                          SynchronizationContext.Current is null ? TaskScheduler.Default : TaskScheduler.FromCurrentSynchronizationContext());
    }
}
