/*
 * Builds a live liquidity-level projection for the LMG debugger panel and chart overlay. It loads
 * seed candles, merges them with live closed candles queued from the feed, detects structure
 * swings for each timeframe and runs a projection engine, then shows the result in the panel lists
 * and hands it to the chart host through events. Context changes such as StartOrUpdateLiveAsync,
 * PrepareChartContext, ResetForMarketChange and SetUnavailableAsync bump a generation counter and
 * cancel the context token, so IsCurrent rejects work still running for an older context. Refresh
 * triggers all go through ScheduleRefresh, whose coalesced background pump backs off after
 * failures, and a semaphore serializes RefreshProjectionAsync. Bound state is changed through
 * RunOnUi, and the overlay is published only once MarkChartReady has confirmed that the chart
 * shows the expected symbol on live data.
 */
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Application;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

/// <summary>
/// Registered as a receiver of the display time-zone and swing-strength services: a time-zone
/// change re-projects the cached engine, and a strength change schedules a fresh refresh.
/// </summary>
public sealed class LiquidityMssGapDebuggerViewModel
    : ViewModelBase,
      BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.DisplayTimeZoneService.IReceiver,
      BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.IReceiver
{
    /// <summary>
    /// The panel rows are the current projection's levels that pass the mitigation and timeframe
    /// filters, in OrderForPanel order; RebuildVisibleLevels replaces the whole list instead of
    /// editing it in place.
    /// </summary>
    public ObservableCollection<LiquidityLevelProjectionV1> Levels { get; } = [];
    /// <summary>
    /// Holds timeline entries for the selected level only; RefreshSelectionDetails clears and
    /// refills it on every selection change.
    /// </summary>
    public ObservableCollection<LiquidityTimelineDisplayItem> SelectedTimeline { get; } = [];

    private readonly LiquidityMssGapSeedLoader _seedLoader;
    private readonly ILiquidityMssGapFeed _feed;
    private readonly ILiquidityStructureSwingSource _swingSource;
    /// <summary>
    /// Lets only one RefreshProjectionAsync run its body at a time, so two passes cannot both drain
    /// _pendingClosed or overwrite _lastEngine and _referencePrice together.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Live closed candles wait here for the next refresh. Each entry keeps its context, so candles
    /// from an older generation are discarded when the queue is drained instead of being merged
    /// into the new symbol.
    /// </summary>
    private readonly ConcurrentQueue<(LiquidityMssGapFeedContext Context, ClosedCandleV1 Candle)> _pendingClosed = new();
    /// <summary>
    /// Folds bursts of refresh triggers into passes of one background pump; ScheduleRefresh shows
    /// the order of its Request, TryBeginPass, MarkDirty and EndPump calls.
    /// </summary>
    private readonly RefreshCoalescer _coalescer = new();
    /// <summary>
    /// The wait before each pass while nothing has failed, and the base value that the back-off
    /// doubles.
    /// </summary>
    private static readonly TimeSpan CoalesceDelay = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan MaxBackoff = TimeSpan.FromMinutes(2);
    private const int MaxBackoffDoublings = 8;       // caps the back-off exponent; the delay itself is also capped at MaxBackoff.
    private const int MaxRetriesAfterGoodProjection = 5; // after this many straight failures, stop retrying and say so.
    /// <summary>
    /// Reset to zero by every successful refresh and by every new context, so back-off never
    /// carries over from a previous symbol.
    /// </summary>
    private int _consecutiveFailures;                // drives the pump's back-off delay.
    private CancellationTokenSource? _contextCancellation;

    private IMarketDataFetcher? _fetcher;       // the live REST source; captured on a live start, used for every (re)load.
    private bool _isOverlayVisible = true;
    private bool _showLines = true;             // base horizontal lines at the level price
    private bool _showLabels = true;
    private bool _show1H = true;
    private bool _show4H = true;
    private bool _show1D = true;
    private bool _show1W = true;
    /// <summary>
    /// True only after MarkChartReady has confirmed the expected symbol on live data. Every context
    /// change, mismatch or unavailable state sets it back to false, and PublishCurrentProjection
    /// refuses to publish while it is false.
    /// </summary>
    private bool _chartReady;
    /// <summary>
    /// Set by the declutter button; while true, publishing is blocked even if the overlay is
    /// visible.
    /// </summary>
    private bool _declutterHidden;
    /// <summary>
    /// The symbol the chart is expected to show. PrepareChartContext and StartOrUpdateLiveAsync set
    /// it, and MarkChartReady compares against it.
    /// </summary>
    private string? _expectedChartSymbol;
    /// <summary>
    /// The live feed's context, or null while nothing is live. IsCurrent accepts work only for a
    /// context whose Generation equals both this context's Generation and _generation.
    /// </summary>
    private LiquidityMssGapFeedContext? _feedContext;
    /// <summary>
    /// Passed to the detector options. StartOrUpdateLiveAsync rejects zero or negative values
    /// before this is ever written.
    /// </summary>
    private decimal _tickSize;
    /// <summary>
    /// Bumped with Interlocked on every context change and on Shutdown. A context keeps the value
    /// it was created with, so any lower value marks its candles, state events and refresh results
    /// as stale.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Mirrors SwingStrengthService.Current. It is read by the refresh, where it sets swing
    /// detection and guard bars, and by the summary text.
    /// </summary>
    private int _zigZagStrength = 2;
    private bool _showOriginBoxes;
    private bool _showMitigated;
    private bool _showOwnZigZag;
    private bool _showTooltip;
    private bool _instantMode;
    private bool _isProcessing;
    private int _zigZagStrengthInput;      // the TextBox's value; the strength actually changes only when the user applies it.
    private RelayCommand? _applyZigZagStrengthCommand;
    private decimal _referencePrice;            // the last merged candle's close: orders the panel's rows by distance to the current price.
    private LiquidityReplayProjectionV1? _currentProjection;
    private LiquidityMssGapLiveProjectionEngineV1? _lastEngine;  // the live engine behind _currentProjection, kept so a style or time-zone change can be re-projected from it.
    private LiquidityLevelProjectionV1? _selectedLevel;
    private RelayCommand? _applyLineStylesCommand;
    private RelayCommand? _resetLineStylesCommand;
    /// <summary>
    /// The per-timeframe cap passed to both the engine and the re-projection factory; a refresh
    /// logs a warning when any timeframe reaches it.
    /// </summary>
    private const int MaxLevelsPerTimeframe = 400;
    /// <summary>
    /// While true, changes to SelectedLevel do not raise LevelSelectionRequested. This keeps
    /// selections made by code, or coming from the chart, from being sent back to the chart.
    /// </summary>
    private bool _suppressSelectionEvent;
    /// <summary>
    /// The last reason publishing was blocked, or null. PublishCurrentProjection uses it to log
    /// each change of reason once instead of on every call.
    /// </summary>
    private string? _lastPublishBlockReason;
    /// <summary>
    /// Loaded once and then changed in place by the style commands; ToStyles turns it into the
    /// styles passed to the engine and the factory.
    /// </summary>
    private readonly LmgLineStyleSettings _lineStyles = LmgLineStyleSettings.Load();

    private string _liveContextText = "LMG Live هنوز به نمودار جاری متصل نشده است";
    private string _lastEvaluationText = "آخرین ارزیابی: —";
    private string _statusMessage = "در انتظار Context زنده همان نمودار";

    private string _moduleStatusText = "Status: Starting • Shadow only";

    private string _missingDecisionSummary = "V1 policies approved • no order path";

    /// <summary>
    /// Subscribes to the feed's candle and state events and registers with both services before
    /// reading the persisted flags; Shutdown removes the feed subscriptions. A null dependency
    /// throws ArgumentNullException.
    /// </summary>
    internal LiquidityMssGapDebuggerViewModel(
        LiquidityMssGapSeedLoader seedLoader,
        ILiquidityMssGapFeed feed,
        ILiquidityStructureSwingSource swingSource)
    {
        _seedLoader = seedLoader ?? throw new ArgumentNullException(nameof(seedLoader));
        _feed = feed ?? throw new ArgumentNullException(nameof(feed));
        _swingSource = swingSource ?? throw new ArgumentNullException(nameof(swingSource));
        _feed.ClosedCandleReceived += OnClosedCandleReceived;
        _feed.StateChanged += OnFeedStateChanged;
        DisplayTimeZoneService.Register(this);
        SwingStrengthService.Register(this);   // the one strength every structure reader shares.

        /* The persisted display flags. */
        var persisted = LmgDisplaySettings.Load();
        _showLines = persisted.ShowLines;
        _showOriginBoxes = persisted.ShowOriginBoxes;
        _showLabels = persisted.ShowLabels;
        _showMitigated = persisted.ShowMitigated;
        _show1H = persisted.Show1H;
        _show4H = persisted.Show4H;
        _show1D = persisted.Show1D;
        _show1W = persisted.Show1W;
        _showOwnZigZag = persisted.ShowOwnZigZag;
        _showTooltip = persisted.ShowTooltip;
        _instantMode = persisted.InstantMode;
        _zigZagStrength = SwingStrengthService.Current;     // not from LmgDisplaySettings: the shared strength service is the single source.
        _zigZagStrengthInput = _zigZagStrength;
    }

    /// <summary>
    /// Saves eleven flags in one settings object on every toggle. The zigzag strength is not among
    /// them, and the result of SaveAsync is discarded.
    /// </summary>
    private void PersistDisplaySettings() =>
        LmgDisplaySettings.SaveAsync(new LmgDisplaySettings
        {
            ShowLines = _showLines,
            ShowOriginBoxes = _showOriginBoxes,
            ShowLabels = _showLabels,
            ShowMitigated = _showMitigated,
            Show1H = _show1H,
            Show4H = _show4H,
            Show1D = _show1D,
            Show1W = _show1W,
            ShowOwnZigZag = _showOwnZigZag,
            ShowTooltip = _showTooltip,
            InstantMode = _instantMode
        });

    /// <summary>Re-projects the last engine's state in the newly selected display time zone, through the current line styles.</summary>
    void DisplayTimeZoneService.IReceiver.OnDisplayTimeZoneChanged(string ianaId) => RebuildProjectionFromLastSnapshot();

    /// <summary>
    /// Always true: this panel does not report its own availability, and the unavailable state is
    /// shown through the status texts instead.
    /// </summary>
    public bool IsAvailable => true;

    public bool IsOverlayVisible
    {
        get => _isOverlayVisible;
        set
        {
            // An assignment that SetProperty reports as unchanged returns here, so setting the
            // same value again neither republishes nor clears.
            if (!SetProperty(ref _isOverlayVisible, value))
                return;
            /* Turning visibility back on republishes immediately instead of waiting for a feed event. */
            if (value)
                PublishCurrentProjection();
            else
                OverlayClearRequested?.Invoke();
        }
    }

    /// <summary>
    /// These display toggles ask the host to restyle the overlay that is already drawn and persist
    /// the flag; they do not re-run detection.
    /// </summary>
    public bool ShowLines { get => _showLines; set { if (SetProperty(ref _showLines, value)) { DisplayOptionsChanged?.Invoke(); PersistDisplaySettings(); } } }

    public bool ShowOriginBoxes { get => _showOriginBoxes; set { if (SetProperty(ref _showOriginBoxes, value)) { DisplayOptionsChanged?.Invoke(); PersistDisplaySettings(); } } }

    public bool ShowLabels { get => _showLabels; set { if (SetProperty(ref _showLabels, value)) { DisplayOptionsChanged?.Invoke(); PersistDisplaySettings(); } } }

    /// <summary>
    /// Also rebuilds the rows, because IsVisibleByFilters keeps only Active levels while this flag
    /// is off.
    /// </summary>
    public bool ShowMitigated { get => _showMitigated; set { if (SetProperty(ref _showMitigated, value)) { DisplayOptionsChanged?.Invoke(); PersistDisplaySettings(); RebuildVisibleLevels(); } } }

    /// <summary>The four timeframe toggles choose which timeframes the feed subscribes to and which levels are shown.</summary>
    public bool Show1H { get => _show1H; set { if (SetProperty(ref _show1H, value)) OnTimeframeTickChanged(); } }

    public bool Show4H { get => _show4H; set { if (SetProperty(ref _show4H, value)) OnTimeframeTickChanged(); } }

    public bool Show1D { get => _show1D; set { if (SetProperty(ref _show1D, value)) OnTimeframeTickChanged(); } }

    public bool Show1W { get => _show1W; set { if (SetProperty(ref _show1W, value)) OnTimeframeTickChanged(); } }

    /// <summary>
    /// Set around each refresh on the UI thread. IsPanelEnabled is its inverse and is notified with
    /// it, so the panel is locked while a refresh runs.
    /// </summary>
    public bool IsProcessing { get => _isProcessing; private set { if (SetProperty(ref _isProcessing, value)) OnPropertyChanged(nameof(IsPanelEnabled)); } }
    public bool IsPanelEnabled => !_isProcessing;

    /// <summary>Persisted. Flipping it kicks one refresh right away when a context is loaded.</summary>
    public bool InstantMode
    {
        get => _instantMode;
        set
        {
            // The flag is persisted and the summary refreshed before a refresh is scheduled. The
            // refresh runs only when a live context and fetcher exist, because the seed loader
            // receives this flag.
            if (!SetProperty(ref _instantMode, value)) return;
            PersistDisplaySettings();
            OnPropertyChanged(nameof(VisibleLevelSummary));
            if (_feedContext is { } context && _fetcher is not null)
                ScheduleRefresh(context);
        }
    }

    /// <summary>The zigzag strength as typed into its TextBox; it takes effect only through <see cref="ApplyZigZagStrengthCommand"/>.</summary>
    public int ZigZagStrengthInput
    {
        get => _zigZagStrengthInput;
        set
        {
            // Typing only updates the dirty flag and the apply command's enabled state; nothing
            // refreshes until the command runs.
            if (!SetProperty(ref _zigZagStrengthInput, value))
                return;
            OnPropertyChanged(nameof(IsZigZagStrengthDirty));
            ApplyZigZagStrengthCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>True while the TextBox holds a (clamped) value that differs from the applied strength.</summary>
    public bool IsZigZagStrengthDirty => SwingStrengthService.Clamp(_zigZagStrengthInput) != SwingStrengthService.Current;

    /// <summary>
    /// Created on first use and enabled only while IsZigZagStrengthDirty holds. Running it hands
    /// the raw input to SwingStrengthService.Apply.
    /// </summary>
    public RelayCommand ApplyZigZagStrengthCommand => _applyZigZagStrengthCommand ??= new RelayCommand(_ => SwingStrengthService.Apply(_zigZagStrengthInput), _ => IsZigZagStrengthDirty);

    public bool ShowTooltip { get => _showTooltip; set { if (SetProperty(ref _showTooltip, value)) { DisplayOptionsChanged?.Invoke(); PersistDisplaySettings(); } } }
    /// <summary>
    /// Persists the flag and raises OwnZigZagRequested with the new value instead of
    /// DisplayOptionsChanged.
    /// </summary>
    public bool ShowOwnZigZag { get => _showOwnZigZag; set { if (SetProperty(ref _showOwnZigZag, value)) { PersistDisplaySettings(); OwnZigZagRequested?.Invoke(value); } } }

    /// <summary>
    /// Exposes the live style rows themselves, so bound edits change _lineStyles at once. They are
    /// saved and reach the overlay only when ApplyLineStylesCommand runs.
    /// </summary>
    public IReadOnlyList<LmgTimeframeLineStyle> LineStyles => _lineStyles.Timeframes;
    public RelayCommand ApplyLineStylesCommand => _applyLineStylesCommand ??= new RelayCommand(_ =>
    {
        LmgLineStyleSettings.SaveAsync(_lineStyles);
        RebuildProjectionFromLastSnapshot();   // re-project the already-seen candles; a style edit doesn't re-seed.
    });
    /// <summary>
    /// Zip pairs rows with the defaults by position, so only as many rows as the shorter sequence
    /// are reset. Each row's Timeframe name is left untouched.
    /// </summary>
    public RelayCommand ResetLineStylesCommand => _resetLineStylesCommand ??= new RelayCommand(_ =>
    {
        foreach (var (current, defaults) in _lineStyles.Timeframes.Zip(LmgLineStyleSettings.Defaults()))
        {
            current.HighColor = defaults.HighColor;
            current.LowColor = defaults.LowColor;
            current.LineWidth = defaults.LineWidth;
            current.DashPattern = defaults.DashPattern;
        }
        LmgLineStyleSettings.SaveAsync(_lineStyles);
        RebuildProjectionFromLastSnapshot();
    });

    /// <summary>A detached copy of the current line styles, so edits elsewhere never alias the live settings.</summary>
    internal LmgLineStyleSettings SnapshotLineStyles() => new()
    {
        Timeframes = _lineStyles.Timeframes.Select(row => new LmgTimeframeLineStyle
        {
            Timeframe = row.Timeframe,
            HighColor = row.HighColor,
            LowColor = row.LowColor,
            LineWidth = row.LineWidth,
            DashPattern = row.DashPattern
        }).ToList()
    };

    /// <summary>Merges the incoming styles by timeframe into the live settings, saves them and re-projects once.</summary>
    internal void ApplyLineStyles(LmgLineStyleSettings incoming)
    {
        // A null Timeframes list counts as empty, and an empty one returns without saving or
        // re-projecting.
        ArgumentNullException.ThrowIfNull(incoming);
        var incomingRows = incoming.Timeframes ?? new List<LmgTimeframeLineStyle>();
        if (incomingRows.Count == 0)
            return;
        foreach (var row in _lineStyles.Timeframes)
        {
            // Matches by ordinal timeframe name; null incoming entries never match, and with
            // duplicate names the first one wins.
            var source = incomingRows.FirstOrDefault(item => string.Equals(item?.Timeframe, row.Timeframe, StringComparison.Ordinal));
            if (source is null) continue;                                   // unknown to the incoming snapshot → untouched.
            row.HighColor = source.HighColor;
            row.LowColor = source.LowColor;
            row.LineWidth = source.LineWidth;
            row.DashPattern = source.DashPattern;
        }
        LmgLineStyleSettings.SaveAsync(_lineStyles);
        RebuildProjectionFromLastSnapshot();
    }

    /// <summary>
    /// Goes through the same command as the button, so resetting saves and re-projects in the same
    /// way.
    /// </summary>
    internal void ResetLineStyles() => ResetLineStylesCommand.Execute(null);

    /// <summary>One re-projection of the cached engine snapshot through the current line styles.</summary>
    private void RebuildProjectionFromLastSnapshot()
    {
        // Reads the field once. It is null before the first successful refresh and after
        // ClearProjectionState, and then there is nothing to re-project.
        var engine = _lastEngine;
        if (engine is null)
            return;
        try
        {
            // Rebuilds from the cached engine's audit snapshot instead of re-running detection, so
            // no candles are fetched. Line styles, the display zone and its labels are read again
            // at this point, which is why style and time-zone changes both end here.
            var audit = engine.GetAuditSnapshot();
            var projection = new LiquidityLiveProjectionFactoryV1(_lineStyles.ToStyles()).Create(
                audit,
                maxLevelsPerSourceTimeframe: MaxLevelsPerTimeframe,
                displayZone: DisplayTimeZoneService.Resolve(null),
                zoneLabelFa: DisplayTimeZoneService.CurrentLabel,
                zoneAbbrEn: DisplayTimeZoneService.Abbr(null),
                liquidityOnly: true);
            // Marshalled because ApplyProjection changes bound collections; ApplyProjection still
            // rejects a result whose market no longer matches _feedContext.
            RunOnUi(() => ApplyProjection(projection));
        }
        catch (Exception exception)
        {
            // A failure is only logged, and the previously applied projection stays on screen.
            Serilog.Log.Error(exception, "[LMG-VM] Re-projecting with new line styles failed: {Message}", exception.Message);
        }
    }

    /// <summary>When <paramref name="interval"/> is one of the module's four timeframes, makes it the only one enabled; any other interval leaves the selection alone.</summary>
    public void SelectTimeframeExclusively(BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval interval)
    {
        // Maps the interval to four flags. For example, OneDay gives (false, false, true, false),
        // and any other interval yields the current values so that the early return below fires.
        var (newShow1H, newShow4H, newShow1D, newShow1W) = interval switch
        {
            BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.OneHour => (true, false, false, false),
            BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.FourHours => (false, true, false, false),
            BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.OneDay => (false, false, true, false),
            BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.OneWeek => (false, false, false, true),
            _ => (Show1H, Show4H, Show1D, Show1W),
        };
        if (newShow1H == Show1H && newShow4H == Show4H && newShow1D == Show1D && newShow1W == Show1W)
            return;
        // Writes the fields directly instead of using the four setters. Each setter would call
        // OnTimeframeTickChanged and restart the feed, up to four times; here it runs once, after
        // all four notifications.
        _show1H = newShow1H;
        _show4H = newShow4H;
        _show1D = newShow1D;
        _show1W = newShow1W;
        OnPropertyChanged(nameof(Show1H));
        OnPropertyChanged(nameof(Show4H));
        OnPropertyChanged(nameof(Show1D));
        OnPropertyChanged(nameof(Show1W));
        OnTimeframeTickChanged();
    }

    /// <summary>The enabled timeframe ticks as the labels the feed and seed loader use.</summary>
    public IReadOnlySet<string> EnabledTimeframes
    {
        get
        {
            // Builds a new set on each read. Its labels must match the SourceTimeframe strings
            // that IsVisibleByFilters switches on and the keys the feed and seed loader receive.
            var enabled = new HashSet<string>(StringComparer.Ordinal);
            if (_show1H) enabled.Add("1H");
            if (_show4H) enabled.Add("4H");
            if (_show1D) enabled.Add("1D");
            if (_show1W) enabled.Add("1W");
            return enabled;
        }
    }

    /// <summary>Persists the ticks, re-filters the cached levels right away and restarts the feed for the new set in the background.</summary>
    private void OnTimeframeTickChanged()
    {
        // Runs in this order: persist, ask for a restyle, re-filter the cached rows synchronously,
        // update the summary, then start the feed restart without awaiting it. The restart catches
        // its own exceptions.
        PersistDisplaySettings();
        DisplayOptionsChanged?.Invoke();
        RebuildVisibleLevels();
        OnPropertyChanged(nameof(VisibleLevelSummary));
        _ = RestartFeedForEnabledTimeframesAsync();
    }

    /// <summary>Stops the feed when no timeframe is left, otherwise re-subscribes to the enabled set and schedules a refresh.</summary>
    private async Task RestartFeedForEnabledTimeframesAsync()
    {
        // Without a live context or fetcher, the ticks affect only the row filter until
        // StartOrUpdateLiveAsync runs.
        var context = _feedContext;
        if (context is null || _fetcher is null) return;
        try
        {
            if (EnabledTimeframes.Count == 0)
            {
                // With no ticks left, the feed is stopped outright rather than re-subscribed.
                // ConfigureAwait(true) resumes on the captured context before bound state is
                // cleared.
                await _feed.StopAsync().ConfigureAwait(true);
                ClearForNoEnabledTimeframes();
                return;
            }
            // Falls back to CancellationToken.None when no context token exists.
            var token = _contextCancellation?.Token ?? CancellationToken.None;
            await _feed.UpdateTimeframesAsync(context, EnabledTimeframes, token).ConfigureAwait(true);
            ScheduleRefresh(context);
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            Serilog.Log.Error(exception, "[LMG-VM] Re-subscribing after a timeframe tick change failed: {Message}", exception.Message);
        }
    }

    /* Called when the last tick is turned off: nothing is left to seed or process, so the panel and overlay show the empty state. */
    private void ClearForNoEnabledTimeframes()
    {
        // Clears both the projection and the engine, so neither publishing nor a later style or
        // time-zone re-projection can bring the old levels back.
        _currentProjection = null;
        _lastEngine = null;
        ClearProjectionState();
        OverlayClearRequested?.Invoke();
        ModuleStatusText = "Status: Idle • هیچ تایم\u200Cفریمی انتخاب نشده";
        StatusMessage = "همهٔ تیک\u200Cهای تایم\u200Cفریم خاموش\u200Cاند — نه دانلودی انجام می\u200Cشود نه محاسبه\u200Cای.";
    }

    /// <summary>Raised after a display option changes, so the host restyles the already-projected overlay.</summary>
    public event Action? DisplayOptionsChanged;

    /// <summary>
    /// Raised whenever the chart must drop the drawn levels: hiding, declutter, context changes,
    /// mismatches, unavailability, and a failed refresh that has no good projection.
    /// </summary>
    public event Action? OverlayClearRequested;

    /// <summary>Shows or hides the module's own zigzag line set on the chart.</summary>
    public event Action<bool>? OwnZigZagRequested;

    /// <summary>The shared swing strength; writes go through <see cref="SwingStrengthService"/>.</summary>
    public int ZigZagStrength
    {
        // Reads the service rather than _zigZagStrength, so the getter reflects the shared value
        // even before the receiver callback has run.
        get => SwingStrengthService.Current;
        set => SwingStrengthService.Apply(value);   // the service's receiver callback below does the rest.
    }

    void SwingStrengthService.IReceiver.OnSwingStrengthChanged(int strength)
    {
        // Both the applied value and the TextBox value take the new strength, so
        // IsZigZagStrengthDirty becomes false. A live context then gets a refresh, because swings
        // are detected with this strength.
        _zigZagStrength = strength;
        _zigZagStrengthInput = strength;
        OnPropertyChanged(nameof(ZigZagStrength));
        OnPropertyChanged(nameof(ZigZagStrengthInput));
        OnPropertyChanged(nameof(IsZigZagStrengthDirty));
        OnPropertyChanged(nameof(VisibleLevelSummary));
        ApplyZigZagStrengthCommand.RaiseCanExecuteChanged();
        if (_feedContext is { } context && _fetcher is not null)
            ScheduleRefresh(context);
    }

    public string VisibleLevelSummary
    {
        get
        {
            // Counts the rows in Levels that pass the current filters, then adds the mitigation
            // mode and strength. For example, 12 rows with strength 2 read as 12 lines with N=2.
            var visible = Levels.Count(IsVisibleByFilters);
            var mode = _showMitigated ? "با لمس\u200Cشده\u200Cها" : "فقط لمس\u200Cنشده";
            return $"{visible} خط روی چارت • {mode} • زیگزاگ N={_zigZagStrength}";
        }
    }

    /// <summary>Highest timeframe first; within a timeframe, closest to the reference price (or highest price while none is known), then by level id.</summary>
    private IEnumerable<LiquidityLevelProjectionV1> OrderForPanel(IReadOnlyList<LiquidityLevelProjectionV1> levels)
    {
        // Sorted by the timeframe style's Rank; a higher rank sorts first.
        var byTimeframe = levels.OrderByDescending(level => TimeframeStyleV1.For(level.SourceTimeframe).Rank);
        // With reference price 100, levels at 98 and 103 have distances 2 and 3, so 98 comes
        // first. Before any candle has set the price, higher prices come first.
        var byPrice = _referencePrice > 0m
            ? byTimeframe.ThenBy(level => Math.Abs(LevelPrice(level) - _referencePrice))
            : byTimeframe.ThenByDescending(LevelPrice);
        // The ordinal LevelId tiebreak keeps equal-distance rows in a stable order across
        // rebuilds.
        return byPrice.ThenBy(level => level.LevelId, StringComparer.Ordinal);
    }

    /// <summary>
    /// Horizontal levels use their price and segments use their midpoint, so P1 100 and P2 110 give
    /// 105. Any other geometry counts as 0, which places it at the far end of either price order
    /// when prices are positive.
    /// </summary>
    private static decimal LevelPrice(LiquidityLevelProjectionV1 level) => level.Geometry switch
    {
        HorizontalLiquidityGeometryV1 horizontal => horizontal.Price,
        SegmentLiquidityGeometryV1 segment => (segment.P1 + segment.P2) / 2m,
        _ => 0m,
    };

    /// <summary>The visible row list is just a filter over the cached projection; a toggle never re-scans.</summary>
    private bool IsVisibleByFilters(LiquidityLevelProjectionV1 level)
    {
        // While mitigated levels are hidden, only Active levels pass. Timeframe labels other than
        // the four ticks never pass.
        if (!_showMitigated && level.Status != LiquidityLevelStatusV1.Active) return false;
        return level.SourceTimeframe switch
        {
            "1H" => _show1H,
            "4H" => _show4H,
            "1D" => _show1D,
            "1W" => _show1W,
            _ => false,
        };
    }

    public string LiveContextText { get => _liveContextText; private set => SetProperty(ref _liveContextText, value); }
    public string LastEvaluationText { get => _lastEvaluationText; private set => SetProperty(ref _lastEvaluationText, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    public string ModuleStatusText { get => _moduleStatusText; private set => SetProperty(ref _moduleStatusText, value); }
    public string MissingDecisionSummary { get => _missingDecisionSummary; private set => SetProperty(ref _missingDecisionSummary, value); }

    /// <summary>
    /// Empty when there is no projection, so the counts below read zero.
    /// </summary>
    private IReadOnlyList<LiquidityLevelProjectionV1> AllLevels => _currentProjection?.Levels ?? [];
    /// <summary>
    /// These counts cover the whole projection, not the filtered rows shown in Levels.
    /// </summary>
    public int ActiveCount => AllLevels.Count(level => level.Status == LiquidityLevelStatusV1.Active);
    public int MitigatedCount => AllLevels.Count(level => level.Status == LiquidityLevelStatusV1.Mitigated);
    public int WaitingForMssCount => AllLevels.Count(level => level.ScenarioState == LiquidityScenarioStateV1.WaitingForMss);
    public int WaitingForGapCount => AllLevels.Count(level => level.ScenarioState == LiquidityScenarioStateV1.WaitingForGap);

    public LiquidityLevelProjectionV1? SelectedLevel
    {
        get => _selectedLevel;
        set
        {
            // Every change refreshes the timeline and details. The chart is told only when the
            // change is not suppressed and the overlay is visible, and a null selection sends a
            // null id.
            if (!SetProperty(ref _selectedLevel, value))
                return;
            RefreshSelectionDetails();
            if (!_suppressSelectionEvent && IsOverlayVisible)
                LevelSelectionRequested?.Invoke(value?.LevelId);
        }
    }

    /// <summary>
    /// Joins the tooltip lines that are not blank, one per line, in the fixed order below; with no
    /// selection it shows a prompt.
    /// </summary>
    public string SelectedLevelDetails =>
        SelectedLevel is null
            ? "یک سطح LMG را از فهرست یا نمودار انتخاب کنید."
            : string.Join(Environment.NewLine, new[]
                {
                    SelectedLevel.Tooltip.Title,
                    SelectedLevel.Tooltip.SourceTimeframeText,
                    SelectedLevel.Tooltip.PivotTimeText,
                    SelectedLevel.Tooltip.ConfirmationTimeText,
                    SelectedLevel.Tooltip.FirstCloseText,
                    SelectedLevel.Tooltip.SecondCloseText,
                    SelectedLevel.Tooltip.StateText,
                    SelectedLevel.Tooltip.MitigationTimeText,
                    SelectedLevel.Tooltip.MssConfirmationText,
                    SelectedLevel.Tooltip.GapDetectionText,
                    SelectedLevel.Tooltip.AlgorithmVersionText,
                }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>The selected level's plain-Persian narrative, or a prompt while nothing is selected.</summary>
    public string SelectedLevelNarrativeFa =>
        SelectedLevel?.Tooltip.NarrativeFa ?? "یک سطح LMG را انتخاب کنید تا توضیحِ ساده\u200Cاش را ببینید.";

    /// <summary>
    /// Raised only by PublishCurrentProjection, and only after every block reason has cleared.
    /// </summary>
    public event Action<LiquidityReplayProjectionV1>? ProjectionReady;
    /// <summary>
    /// Carries the selected level's id to the chart, or null when the selection is cleared.
    /// </summary>
    public event Action<string?>? LevelSelectionRequested;

    /// <summary>Called before the chart confirms a new context: clears the overlay, and on a symbol change also drops the previous symbol's feed and projection.</summary>
    public void PrepareChartContext(string symbol)
    {
        // With the same symbol, only the overlay is cleared and _chartReady reset, so the kept
        // projection waits for MarkChartReady. A new symbol also invalidates the old context.
        ArgumentException.ThrowIfNullOrWhiteSpace(symbol);
        _chartReady = false;
        var symbolChanged = !string.Equals(_expectedChartSymbol, symbol, StringComparison.Ordinal);
        _expectedChartSymbol = symbol;
        /* The previous symbol's levels must not survive into the window in which the new context is not yet confirmed. */
        OverlayClearRequested?.Invoke();
        if (!symbolChanged)
            return;
        // The generation is bumped before cancelling, so a refresh that finishes during
        // cancellation already fails IsCurrent. The feed stop is not awaited.
        Interlocked.Increment(ref _generation);
        _contextCancellation?.Cancel();
        _feedContext = null;
        _currentProjection = null;
        ClearProjectionState();
        _ = _feed.StopAsync();
    }

    /// <summary>The chart's venue or product changed: detaches the previous market's feed and clears everything it produced.</summary>
    public void ResetForMarketChange()
    {
        Serilog.Log.Information("[LMG-VM] ResetForMarketChange: venue/product changed; detaching the previous market's feed.");
        // Unlike PrepareChartContext, this also drops the fetcher and the expected symbol, so
        // nothing refreshes until StartOrUpdateLiveAsync supplies both again.
        Interlocked.Increment(ref _generation);      // any in-flight refresh publishes into a dead generation → dropped.
        // The token source is cancelled, disposed and then set to null, so later passes fall back
        // to CancellationToken.None.
        _contextCancellation?.Cancel();
        _contextCancellation?.Dispose();
        _contextCancellation = null;
        _feedContext = null;
        _fetcher = null;
        _currentProjection = null;
        _chartReady = false;
        _expectedChartSymbol = null;
        ClearProjectionState();
        ModuleStatusText = "Status: Context changed • waiting for the new market";
        StatusMessage = "بازار عوض شد — LMG در انتظار کانتکست جدید است";
        MissingDecisionSummary = "Live projection cleared; no fallback data was used.";
        OverlayClearRequested?.Invoke();
        _ = _feed.StopAsync();
    }

    public async Task StartOrUpdateLiveAsync(
        IMarketDataFetcher fetcher,
        string exchange,
        string marketType,
        string symbol,
        decimal tickSize,
        bool chartUsesLiveData,
        string product = "",
        string environment = "",
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(fetcher);
        Serilog.Log.Information("[LMG-VM] StartOrUpdateLive: exchange={Exchange} market={Market} product={Product} env={Environment} symbol={Symbol} tick={Tick} usesLiveData={Live}", exchange, marketType, product, environment, symbol, tickSize, chartUsesLiveData);
        // Historical or local charts are not served: the panel goes fully unavailable and the feed
        // is stopped.
        if (!chartUsesLiveData)
        {
            Serilog.Log.Information("[LMG-VM] StartOrUpdateLive bail: chart is not on a live data source.");
            await SetUnavailableAsync("LMG Live روی نمودار Historical/Local نمایش داده نمی\u200Cشود.").ConfigureAwait(true);
            return;
        }
        // The detector needs a positive tick size. For example, 0.01 passes, while 0 makes the
        // panel unavailable instead of running detection.
        if (tickSize <= 0m)
        {
            Serilog.Log.Warning("[LMG-VM] StartOrUpdateLive bail: tickSize<=0 for {Symbol}; detection fail-closed.", symbol);
            await SetUnavailableAsync("Tick size نماد مشخص نیست؛ Detection به\u200Cصورت fail-closed متوقف شد.").ConfigureAwait(true);
            return;
        }

        // Set before the same-context check, so MarkChartReady accepts this symbol even when the
        // feed is kept.
        _expectedChartSymbol = symbol;
        // The same context means all five fields are equal under ordinal comparison; a different
        // product or environment alone counts as a new context.
        var sameContext = _feedContext is not null
            && string.Equals(_feedContext.Exchange, exchange, StringComparison.Ordinal)
            && string.Equals(_feedContext.MarketType, marketType, StringComparison.Ordinal)
            && string.Equals(_feedContext.Symbol, symbol, StringComparison.Ordinal)
            && string.Equals(_feedContext.Product, product, StringComparison.Ordinal)
            && string.Equals(_feedContext.Environment, environment, StringComparison.Ordinal);
        // The fetcher and tick size are replaced even for the same context, so the next refresh
        // uses the newest values without restarting the feed.
        _fetcher = fetcher;
        _tickSize = tickSize;
        if (sameContext)
        {
            Serilog.Log.Debug("[LMG-VM] StartOrUpdateLive: same context ({Symbol}); keeping existing feed.", symbol);
            return;
        }
        Serilog.Log.Information("[LMG-VM] StartOrUpdateLive: new context {Symbol}; starting feed + seeding.", symbol);

        // The previous token source is cancelled and disposed. The new one is linked to the
        // caller's token, so cancelling either one stops this context's work.
        _contextCancellation?.Cancel();
        _contextCancellation?.Dispose();
        _contextCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The context stores the bumped generation, so from here on only work tagged with this
        // context passes IsCurrent.
        var context = new LiquidityMssGapFeedContext(exchange, marketType, symbol, Interlocked.Increment(ref _generation), product, environment);
        _feedContext = context;
        Volatile.Write(ref _consecutiveFailures, 0);
        _currentProjection = null;
        ClearProjectionState();
        LiveContextText = $"{exchange} • {marketType} • {product} • {symbol} • 1H/4H/1D/1W";
        ModuleStatusText = "Status: Seeding • closed candles only";
        StatusMessage = "در حال دریافت Batch مستقل LMG...";
        MissingDecisionSummary = "V1 approved • Shadow=true • Alert=false • Execution=false";
        // The feed start is awaited before the first refresh is scheduled. Live candles that
        // arrive meanwhile are queued and merged into that refresh.
        await _feed.StartAsync(context, EnabledTimeframes, _contextCancellation.Token).ConfigureAwait(true);
        ScheduleRefresh(context);
    }

    public void MarkChartReady(string symbol, bool chartUsesLiveData)
    {
        // Ready requires live data, the expected symbol, and either no projection yet or a
        // projection for this same symbol. A leftover projection for another symbol keeps the
        // overlay cleared.
        _chartReady = chartUsesLiveData
            && string.Equals(symbol, _expectedChartSymbol, StringComparison.Ordinal)
            && (_currentProjection is null || string.Equals(_currentProjection.Symbol, symbol, StringComparison.Ordinal));
        Serilog.Log.Information("[LMG-PUBLISH] MarkChartReady: symbol={Symbol} usesLiveData={Live} expected={Expected} ⇒ chartReady={Ready}", symbol, chartUsesLiveData, _expectedChartSymbol, _chartReady);
        if (_chartReady)
            PublishCurrentProjection();
        else
            OverlayClearRequested?.Invoke();
    }

    public async Task SetUnavailableAsync(string reason)
    {
        Serilog.Log.Information("[LMG-VM] SetUnavailable: {Reason}", reason);
        // Does the same clearing as ResetForMarketChange but keeps _expectedChartSymbol, and it
        // awaits the feed stop instead of discarding it.
        Interlocked.Increment(ref _generation);
        _contextCancellation?.Cancel();
        _contextCancellation?.Dispose();
        _contextCancellation = null;
        _feedContext = null;
        _fetcher = null;
        _currentProjection = null;
        _chartReady = false;
        ClearProjectionState();
        ModuleStatusText = "Status: Unavailable";
        StatusMessage = reason;
        MissingDecisionSummary = "Live projection cleared; no fallback data was used.";
        OverlayClearRequested?.Invoke();
        await _feed.StopAsync().ConfigureAwait(true);
    }

    public void ReportChartMismatch(string message)
    {
        // Keeps the feed and the projection but blocks publishing until MarkChartReady accepts the
        // chart again.
        _chartReady = false;
        ModuleStatusText = "Status: Degraded";
        StatusMessage = message;
        MissingDecisionSummary = "Context mismatch; projection rejected without fallback.";
        OverlayClearRequested?.Invoke();
    }

    public void SelectLevelFromChart(string levelId)
    {
        // An id that is not among the visible rows selects nothing and clears the current
        // selection.
        var level = Levels.FirstOrDefault(item => string.Equals(item.LevelId, levelId, StringComparison.Ordinal));
        // Suppressed because the selection came from the chart, so there is no point echoing it
        // back through LevelSelectionRequested.
        _suppressSelectionEvent = true;
        try
        {
            SelectedLevel = level;
        }
        finally
        {
            _suppressSelectionEvent = false;
        }
    }

    /// <summary>Re-publishes the already-computed projection to the overlay when nothing blocks it; a block reason is logged once per change.</summary>
    public void PublishCurrentProjection()
    {
        // Checks run in a fixed order, and the first one that blocks becomes the reason: overlay
        // hidden, then declutter, then chart not ready, then no projection.
        var blockReason = !IsOverlayVisible
            ? "IsOverlayVisible=false (تیکِ «نمایش LMG» خاموش است)"
            : _declutterHidden
                ? "declutter=on (دکمهٔ «محوِ خطوط» روشن است)"
                : !_chartReady
                    ? "chartReady=false (چارت هنوز داده\u200Cاش را نگرفته یا منبع زنده نیست)"
                    : _currentProjection is null
                        ? "projection=null (هنوز هیچ محاسبهٔ موفقی انجام نشده)"
                        : null;
        if (blockReason is null)
        {
            // The recovery is logged once, and only when a block had been logged before.
            if (_lastPublishBlockReason is not null)
            {
                Serilog.Log.Information("[LMG-PUBLISH] رسم از سر گرفته شد (مانعِ قبلی: {Reason}).", _lastPublishBlockReason);
                _lastPublishBlockReason = null;
            }
            // The null-projection check above guarantees a value here.
            ProjectionReady?.Invoke(_currentProjection!);
            return;
        }
        // A repeated block reason is not logged again; only a new reason is.
        if (!string.Equals(_lastPublishBlockReason, blockReason, StringComparison.Ordinal))
        {
            Serilog.Log.Information("[LMG-PUBLISH] رسم انجام نشد — {Reason}", blockReason);
            _lastPublishBlockReason = blockReason;
        }
    }

    /// <summary>The declutter button: hiding clears the overlay, showing republishes the current projection.</summary>
    public void SetOverlayHiddenByDeclutter(bool hidden)
    {
        // Setting the current value does nothing, so the button can be pressed twice without
        // clearing or publishing twice.
        if (_declutterHidden == hidden)
            return;
        _declutterHidden = hidden;
        if (hidden)
        {
            OverlayClearRequested?.Invoke();
        }
        else
        {
            PublishCurrentProjection();
        }
    }

    /* ClosedCandleReceived may fire off the UI thread; all UI mutation is marshalled through RunOnUi. */
    private void OnClosedCandleReceived(LiquidityMssGapFeedContext context, ClosedCandleV1 candle)
    {
        // Candles from stale contexts are dropped at once. The candle is enqueued before the
        // refresh is scheduled, so any pass that this trigger starts finds it in the queue.
        if (!IsCurrent(context))
            return;
        _pendingClosed.Enqueue((context, candle));
        ScheduleRefresh(context);
    }

    private void OnFeedStateChanged(LiquidityMssGapFeedContext context, LiquidityMssGapFeedState state, string? detail)
    {
        if (!IsCurrent(context))
            return;
        Serilog.Log.Information("[LMG-VM] Feed state {State} for {Symbol}. {Detail}", state, context.Symbol, detail);
        RunOnUi(() =>
        {
            // Unknown states keep the current message. The Reconnecting and Faulted texts append
            // the feed's detail, and Unavailable falls back to its own text when detail is null.
            StatusMessage = state switch
            {
                LiquidityMssGapFeedState.Connecting => "اتصال Feed عمومی اختصاصی LMG...",
                LiquidityMssGapFeedState.Connected => "Feed LMG متصل است؛ فقط confirm=true پردازش می\u200Cشود.",
                LiquidityMssGapFeedState.Reconnecting => "Feed LMG در حال اتصال مجدد است. " + detail,
                LiquidityMssGapFeedState.Faulted => "خطای Feed LMG: " + detail,
                LiquidityMssGapFeedState.Unavailable => detail ?? "جریانِ زنده برای این بازار در دسترس نیست.",
                _ => StatusMessage
            };
            // An unavailable feed clears the projection and overlay just as SetUnavailableAsync
            // does, but it leaves the context, fetcher and token in place.
            if (state == LiquidityMssGapFeedState.Unavailable)
            {
                _currentProjection = null;
                _chartReady = false;
                ClearProjectionState();
                ModuleStatusText = "Status: Unavailable";
                MissingDecisionSummary = "Live projection cleared; no fallback data was used.";
                OverlayClearRequested?.Invoke();
            }
        });
        // Scheduled outside the UI marshalling; the refresh reloads the seed batch for the
        // connected feed.
        if (state == LiquidityMssGapFeedState.Connected)
            ScheduleRefresh(context);
    }

    /// <summary>Coalesces refresh triggers into one background pump; repeated failures lengthen the delay between passes.</summary>
    private void ScheduleRefresh(LiquidityMssGapFeedContext context)
    {
        // A trigger that arrives while a pump is running folds into it.
        if (!_coalescer.Request())
            return;
        // The pump runs on the thread pool, so every UI change inside it goes through RunOnUi.
        _ = Task.Run(async () =>
        {
            try
            {
                while (_coalescer.TryBeginPass())
                {
                    // The token is read again on each pass, so a context switch during the loop
                    // cancels the next delay.
                    var token = _contextCancellation?.Token ?? CancellationToken.None;
                    /* Each consecutive failure doubles the delay, up to MaxBackoff. */
                    await Task.Delay(_consecutiveFailures == 0 ? CoalesceDelay : TimeSpan.FromMilliseconds(Math.Min(CoalesceDelay.TotalMilliseconds * Math.Pow(2, Math.Min(_consecutiveFailures, MaxBackoffDoublings)), MaxBackoff.TotalMilliseconds)), token).ConfigureAwait(false);
                    /* A trigger that arrived during the delay folds into this same pass. */
                    _coalescer.TryBeginPass();
                    // Until the delay below is capped, it doubles with each consecutive failure: 0
                    // failures wait 500 ms, 1 waits 1000 ms and 3 wait 4000 ms. At 8 or more the
                    // doubling gives 128000 ms, so the wait is capped at 120000 ms.
                    await RefreshProjectionAsync(context, token).ConfigureAwait(false);
                    if (!IsCurrent(context))
                        break;   // the context changed under the pump.
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Whether the pump ended normally, by a break or by cancellation, candles still
                // queued lead to a new pump for the current context, not for the one this pump
                // captured.
                if (_coalescer.EndPump(extraWork: !_pendingClosed.IsEmpty))
                {
                    var current = _feedContext;
                    if (current is not null)
                        ScheduleRefresh(current);
                }
            }
        });
    }

    private async Task RefreshProjectionAsync(LiquidityMssGapFeedContext context, CancellationToken cancellationToken)
    {
        // Checked before waiting on the gate to skip pointless waits, and checked again after
        // acquiring it, because the context may have changed while waiting.
        if (!IsCurrent(context) || _fetcher is null)
            return;
        await _refreshGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        RunOnUi(() => IsProcessing = true);
        try
        {
            if (!IsCurrent(context) || _fetcher is null)
                return;
            var enabled = EnabledTimeframes;
            if (enabled.Count == 0)
            {
                // With every tick off, queued candles are dropped rather than kept for later, and
                // neither seeds nor detection run.
                _pendingClosed.Clear();
                Serilog.Log.Debug("[LMG-VM] All timeframe ticks are off — skipping fetch and detection.");
                RunOnUi(ClearForNoEnabledTimeframes);
                return;
            }
            // Seeds are loaded as of the current UTC time for the enabled timeframes, and the
            // instant flag is passed on.
            var seeds = await _seedLoader.LoadAsync(_fetcher, context, DateTimeOffset.UtcNow, enabled, _instantMode, cancellationToken).ConfigureAwait(false);
            var buffered = new List<ClosedCandleV1>();
            // Drains the whole queue, keeping only candles whose generation matches the context
            // being refreshed.
            while (_pendingClosed.TryDequeue(out var queued))
                if (queued.Context.Generation == context.Generation)
                    buffered.Add(queued.Candle);
            /* Seeded and buffered live candles can overlap; merge, dedup by key (the live candle wins ties), then run the engine once. */
            var mergedByKey = seeds.Values.SelectMany(series => series)
                .Concat(buffered)
                .GroupBy(candle => string.Join('|', candle.Key.Exchange, candle.Key.MarketType, candle.Key.Symbol, candle.Key.Timeframe, candle.Key.OpenTimeUtc.ToString("O")))
                .Select(group => group.Last())
                .ToArray();
            // The reference price is the close of the candle with the latest close time across all
            // timeframes; with no candles the previous reference is kept.
            if (mergedByKey.Length > 0)
                _referencePrice = mergedByKey.MaxBy(candle => candle.CloseTimeUtc).Close;
            var externalSwings = new List<ExternalSwingV1>();
            var pendingSwings = new List<ExternalSwingV1>();
            // Swings are detected for each timeframe separately, over candles sorted by open time,
            // with leading guard bars derived from the same strength.
            foreach (var timeframeCandles in mergedByKey.GroupBy(candle => candle.Key.Timeframe, StringComparer.Ordinal))
            {
                var timeframeSorted = timeframeCandles.OrderBy(candle => candle.Key.OpenTimeUtc).ToArray();
                var swings = _swingSource.DetectSwingsWithPending(timeframeCandles.Key, timeframeSorted, _zigZagStrength, LiquidityStructureSwingSource.RecommendedLeadingGuardBars(_zigZagStrength));
                externalSwings.AddRange(swings.Confirmed);
                var pendingSwing = swings.Pending;
                if (pendingSwing is not null)
                    pendingSwings.Add(pendingSwing);
            }
            Serilog.Log.Debug("[LMG-VM] Structure swings for {Symbol} at N={Strength}: {Count}", context.Symbol, _zigZagStrength, externalSwings.Count);
            // A new engine is built on every refresh with the MSS and gap stages turned off; it
            // receives the confirmed swings and, separately, at most one pending swing per
            // timeframe.
            var engine = new LiquidityMssGapLiveProjectionEngineV1(new LiquidityMssGapDetectorOptionsV1
            {
                Exchange = context.Exchange,
                MarketType = context.MarketType,
                Symbol = context.Symbol,
                TickSize = _tickSize,
                ZigZagStrength = _zigZagStrength,
                Swings = externalSwings,
                PendingSwings = pendingSwings,
                EnableMssStage = false,
                EnableGapStage = false,
                MaxProjectionLevelsPerTimeframe = MaxLevelsPerTimeframe
            }, _lineStyles.ToStyles());
            var projection = engine.ProcessBatch(mergedByKey, DisplayTimeZoneService.Resolve(null), DisplayTimeZoneService.CurrentLabel, DisplayTimeZoneService.Abbr(null));
            // Kept for style and time-zone re-projection; it is stored before the currency check
            // below.
            _lastEngine = engine;
            Serilog.Log.Information("[LMG-VM] Refresh {Symbol}: seedCandles={Seed} bufferedWs={Buf} merged={Merged} → levels={Levels}", context.Symbol, seeds.Values.Sum(series => series.Count), buffered.Count, mergedByKey.Length, projection.Levels.Count);
            // A timeframe that reaches the cap gets a warning because its oldest levels are not
            // projected, so the counts understate the real total.
            foreach (var timeframeBatch in projection.Levels.GroupBy(level => level.SourceTimeframe))
                if (timeframeBatch.Count() >= MaxLevelsPerTimeframe)
                    Serilog.Log.Warning("[LMG-VM] {Symbol} {Timeframe}: به سقفِ {Cap} سطح در پروجکشن رسید — قدیمی\u200Cترین سطوح نمایش داده نمی\u200Cشوند و شمارنده\u200Cها کمتر از واقعیت\u200Cاند.", context.Symbol, timeframeBatch.Key, MaxLevelsPerTimeframe);
            // A result for a context that changed during detection is discarded instead of
            // applied.
            if (!IsCurrent(context))
                return;
            Volatile.Write(ref _consecutiveFailures, 0);
            RunOnUi(() => ApplyProjection(projection));
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A context-switch cancellation is expected: the new context triggers its own refresh.
        }
        catch (Exception exception)
        {
            Serilog.Log.Error(exception, "[LMG-VM] Refresh failed for {Symbol}: {Message}", context.Symbol, exception.Message);
            if (!IsCurrent(context))
                return;
            /* Keep the last good projection visible, say that it is stale, and count consecutive failures. */
            var failureCount = Interlocked.Increment(ref _consecutiveFailures);
            // Read on this thread before marshalling, so the message reflects whether a good
            // result was on screen when the failure happened.
            var hadGoodProjection = _currentProjection is not null;
            var willRetry = failureCount <= MaxRetriesAfterGoodProjection;
            RunOnUi(() =>
            {
                /* Nothing good has landed for this context yet: show an honest empty state instead of a previous context's leftovers. */
                if (!hadGoodProjection)
                {
                    ClearProjectionState();
                    OverlayClearRequested?.Invoke();
                    MissingDecisionSummary = willRetry
                        ? $"دریافتِ داده ناموفق بود؛ تلاشِ دوباره ({failureCount}/{MaxRetriesAfterGoodProjection})."
                        : "دریافتِ داده ناموفق ماند؛ تلاشِ خودکار متوقف شد — تنظیمی را عوض کنید تا دوباره تلاش شود.";
                }
                else
                    MissingDecisionSummary = willRetry
                        ? $"آخرین نتیجهٔ سالم نمایش داده می\u200Cشود؛ تلاشِ دوباره ({failureCount}/{MaxRetriesAfterGoodProjection})."
                        : "آخرین نتیجهٔ سالم نمایش داده می\u200Cشود؛ تلاشِ خودکار متوقف شد — تنظیمی را عوض کنید تا دوباره تلاش شود.";
                ModuleStatusText = hadGoodProjection ? "Status: Stale" : "Status: Degraded";
                StatusMessage = exception.Message;
            });
            /* After the cap the pump stops; the next settings change or context switch schedules a new pass. */
            if (willRetry)
                _coalescer.MarkDirty();
        }
        finally
        {
            // Runs on every path, including the early returns, so the processing flag is cleared
            // and the gate released exactly once per acquisition.
            RunOnUi(() => IsProcessing = false);
            _refreshGate.Release();
        }
    }

    private void ApplyProjection(LiquidityReplayProjectionV1 projection)
    {
        // Compares exchange, market and symbol with the live context. A mismatch blocks publishing
        // through ReportChartMismatch rather than showing levels of another market.
        if (_feedContext is null || !string.Equals(projection.Exchange, _feedContext.Exchange, StringComparison.Ordinal)
            || !string.Equals(projection.MarketType, _feedContext.MarketType, StringComparison.Ordinal)
            || !string.Equals(projection.Symbol, _feedContext.Symbol, StringComparison.Ordinal))
        {
            ReportChartMismatch("LMG projection context با Feed جاری یکسان نیست.");
            return;
        }
        // The projection is stored before the rows are rebuilt and published, because both of
        // those read _currentProjection.
        _currentProjection = projection;
        RebuildVisibleLevels();
        ModuleStatusText = $"Status: {projection.ModuleStatus} • Live Shadow • {projection.ContractVersion}";
        LastEvaluationText = $"آخرین کندل بسته: {projection.AsOfUtc:yyyy-MM-dd HH:mm:ss} UTC";
        MissingDecisionSummary = "V1 approved • closed-only • public alerts/orders disabled";
        StatusMessage = $"{projection.Levels.Count} سطح LMG برای {projection.Symbol} آماده است.";
        PublishCurrentProjection();
    }

    /// <summary>Rebuilds the visible rows, keeping the selected level when it still exists (matched by id), otherwise selecting the first row.</summary>
    private void RebuildVisibleLevels()
    {
        // With no projection the existing rows are left as they are.
        if (_currentProjection is null)
            return;
        var previousLevelId = SelectedLevel?.LevelId;
        // Suppressed so that clearing and refilling the rows, and restoring the selection, never
        // send selection requests to the chart.
        _suppressSelectionEvent = true;
        try
        {
            Levels.Clear();
            foreach (var level in OrderForPanel(_currentProjection.Levels).Where(IsVisibleByFilters))
                Levels.Add(level);
            // The previous selection is kept when a level with the same id survives; otherwise the
            // first row is selected, or none when the list is empty.
            SelectedLevel = Levels.FirstOrDefault(level => string.Equals(level.LevelId, previousLevelId, StringComparison.Ordinal)) ?? Levels.FirstOrDefault();
        }
        finally
        {
            _suppressSelectionEvent = false;
        }
        NotifyProjectionSummaryChanged();
    }

    private void RefreshSelectionDetails()
    {
        // Always cleared first, so a null selection or a missing projection leaves the timeline
        // empty.
        SelectedTimeline.Clear();
        if (_currentProjection is not null && SelectedLevel is not null)
        {
            foreach (var item in _currentProjection.Timeline.Where(item => string.Equals(item.LevelId, SelectedLevel.LevelId, StringComparison.Ordinal)))
                SelectedTimeline.Add(new LiquidityTimelineDisplayItem(
                    $"#{item.Sequence} • {item.OccurredAtUtc:yyyy-MM-dd HH:mm:ss} UTC • {item.Label}",
                    item.EvidenceSummary,
                    item.LevelId,
                    item.OccurredAtUtc));
        }
        OnPropertyChanged(nameof(SelectedLevelDetails));
        OnPropertyChanged(nameof(SelectedLevelNarrativeFa));
    }

    private void ClearProjectionState()
    {
        // Dropping the engine stops a later style or time-zone change from re-projecting data that
        // has been cleared.
        _lastEngine = null;
        Levels.Clear();
        SelectedTimeline.Clear();
        _suppressSelectionEvent = true;
        try
        {
            // Clearing the selection runs RefreshSelectionDetails, which empties the timeline and
            // notifies the detail texts.
            SelectedLevel = null;
        }
        finally
        {
            _suppressSelectionEvent = false;
        }
        LastEvaluationText = "آخرین ارزیابی: —";
        NotifyProjectionSummaryChanged();
    }

    /// <summary>
    /// Notifies every property derived from the projection or the rows in one call after they
    /// change.
    /// </summary>
    private void NotifyProjectionSummaryChanged() => OnPropertiesChanged(
        nameof(ActiveCount),
        nameof(MitigatedCount),
        nameof(WaitingForMssCount),
        nameof(WaitingForGapCount),
        nameof(VisibleLevelSummary),
        nameof(SelectedLevelDetails));

    /// <summary>
    /// Compares the generation with both the stored context and the live counter, then all five
    /// identifying fields, so a context whose generation matches but whose market differs is still
    /// rejected.
    /// </summary>
    private bool IsCurrent(LiquidityMssGapFeedContext context) =>
        _feedContext is not null
        && _feedContext.Generation == context.Generation
        && Volatile.Read(ref _generation) == context.Generation
        && string.Equals(_feedContext.Exchange, context.Exchange, StringComparison.Ordinal)
        && string.Equals(_feedContext.MarketType, context.MarketType, StringComparison.Ordinal)
        && string.Equals(_feedContext.Symbol, context.Symbol, StringComparison.Ordinal)
        && string.Equals(_feedContext.Product, context.Product, StringComparison.Ordinal)
        && string.Equals(_feedContext.Environment, context.Environment, StringComparison.Ordinal);

    private static void RunOnUi(Action action)
    {
        // When no WPF application is running, the action runs inline. Off the UI thread,
        // Dispatcher.Invoke runs it synchronously, so the caller continues only after the UI
        // change is done.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }

    public void Shutdown()
    {
        // Bumps the generation so any in-flight refresh discards its result, then cancels the
        // context token, removes the feed subscriptions and stops the feed without awaiting it.
        Interlocked.Increment(ref _generation);
        _contextCancellation?.Cancel();
        _feed.ClosedCandleReceived -= OnClosedCandleReceived;
        _feed.StateChanged -= OnFeedStateChanged;
        _ = _feed.StopAsync();
    }
}
