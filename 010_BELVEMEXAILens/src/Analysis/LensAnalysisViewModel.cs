/*
 * Holds the analysis pane's state and wiring. The chart session, page, fetcher and saved settings
 * come in through the constructor, which hooks every settings object and the chart's change event
 * to the redraw paths in the other parts. Toggle properties redraw their own overlay only when
 * SetProperty reports a change; mirror properties pass through to settings objects whose handlers
 * do the work. Swing strength and deviation are stored in SwingStrengthService rather than here.
 * Commands are gated on chart candles, loading state and counts.
 */
using System.Globalization;
using System.Windows.Input;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Interfaces;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Chart;
using BELVEMEX.AI.Lens.Main;
using LastCandleExtremeStyleHost = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views.Appearance.ILastCandleExtremeStyleHost;
using DebugLogHost = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.Host.IDebugLogHost;
using SwingStrengthReceiver = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.IReceiver;
using LiquidityGapInspector = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.ILiquiditySetupHost;
using LmgProjection = BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1.LiquidityLevelProjectionV1;

namespace BELVEMEX.AI.Lens.Analysis;

/// <summary>Local SMC analysis on the Lens chart: the overlays are computed client-side from candle series
/// and drawn through the chart page's scripts.</summary>
internal sealed partial class LensAnalysisViewModel : ViewModelBase, LastCandleExtremeStyleHost, SwingStrengthReceiver, LiquidityGapInspector
{
    /// <summary>
    /// The recent-trend lookback is clamped to 2..20, both when loaded from saved state and in its
    /// setter.
    /// </summary>
    public const int DefaultLookback = 4;
    public const int MinLookback = 2;
    public const int MaxLookback = 20;

    /// <summary>Raised with a user-facing message when a fetch or a drawing fails.</summary>
    public event Action<string>? Problem;

    private readonly LensChartSession _chart;
    private readonly IChartPage _page;
    private readonly IMarketDataFetcher _fetcher;
    private readonly string _statePath;
    private readonly Func<LastCandleExtremeSettings, Task> _saveLastCandle;
    private readonly Action<string, string> _showText;
    private readonly TimeProvider _time;
    private readonly LastCandleExtremeSettings _lastCandle;
    /// <summary>
    /// Candles per MTF interval, kept across refreshes until a chart load or the load command
    /// clears them.
    /// </summary>
    private readonly Dictionary<KlineInterval, IReadOnlyList<CandleDto>> _mtfCandles = [];
    /// <summary>
    /// Blocks per interval, rebuilt by RecomputeMtf and exposed as HigherTimeframeOrderBlocks.
    /// </summary>
    private readonly Dictionary<KlineInterval, List<OrderBlockDto>> _mtfBlocks = [];

    private bool _showGaps, _hideMitigatedGaps, _showMarketStructure, _showTrendlines, _showBos,
        _showOrderBlocks;
    private int _lookback = DefaultLookback;
    // Swing-dependent redraws are driven by SwingStrengthService, so the pane asks
    // the service (never its own stored value) and remembers what it last drew with.
    private int _appliedStrength = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.Current;
    private decimal _appliedDeviation = BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.DeviationPercent;
    // Request counters discard stale results: an older fetch must not overwrite the drawing of a newer
    // request or chart load.
    private int _loadGeneration, _mssRequest, _premiumRequest, _mtfRequest, _extremesRequest;
    /// <summary>
    /// Null until the first load; FollowChartTimeframe uses that to tell the first load from later
    /// interval changes.
    /// </summary>
    private KlineInterval? _lastLoadedInterval;
    // The series MSS/PD were last drawn over (fetched at the overlay timeframe), kept so the
    // debug inputs can inspect the same kline list instead of refetching.
    private IReadOnlyList<CandleDto> _mssCandles = [], _premiumCandles = [];
    private List<MssDto> _mssZones = [];
    private IReadOnlyList<LastCandleExtremeLevel> _extremes = [];
    private int _mssCount, _mtfCount;
    private bool _isMtfLoading;
    private string _currentTrendDisplay = string.Empty, _overallTrendDisplay = string.Empty;
    private string _currentTrendTooltip = string.Empty, _overallTrendTooltip = string.Empty;
    private string _debugCandleIndex = string.Empty, _debugMssCandleIndex = string.Empty;
    private bool _isFvgSettingsExpanded, _isTrendlineSettingsExpanded, _isOrderBlockSettingsExpanded,
        _isMtfOrderBlockSettingsExpanded, _isMssSettingsExpanded, _isPremiumDiscountSettingsExpanded;

/// <summary>
/// The settings objects are the saved state's own, so Save hands the same objects back; their
/// handlers are attached before any redraw can run.
/// </summary>
public LensAnalysisViewModel(
    LensChartSession chart, IChartPage page, IMarketDataFetcher fetcher, AnalysisState state, string statePath,
    LastCandleExtremeSettings lastCandle, Func<LastCandleExtremeSettings, Task> saveLastCandle,
    Action<string, string> showText, TimeProvider? time = null, LiquidityMssGapDebuggerViewModel? lmg = null)
{
    _chart = chart;
    _page = page;
    _fetcher = fetcher;
    _statePath = statePath;
    _saveLastCandle = saveLastCandle;
    _showText = showText;
    _time = time ?? TimeProvider.System;
    // Every chart change goes through Run, so a failure while handling it reaches Problem.
    _chart.CandlesChanged += change => Run(OnCandlesChangedAsync(change));
    // Registers this view model as a receiver of the swing-strength service.
    SwingStrengthService.Register(this);

    FvgSettings = state.Fvg;
    TrendlineSettings = state.Trendlines;
    OrderBlockSettings = state.OrderBlocks;
    MtfOrderBlockSettings = state.MultiTimeframe;
    MssSettings = state.Mss;
    PremiumDiscountSettings = state.PremiumDiscount;
    SessionSettings = state.Sessions;
    FvgSettings.PropertyChanged += OnFvgSettingsChanged;
    // Any trendline setting redraws the three overlays styled from TrendlineSettings.
    TrendlineSettings.PropertyChanged += (_, _) => Redraw(LensAnalysisViewModel.Local.Trendlines,
        LensAnalysisViewModel.Local.Breaks, LensAnalysisViewModel.Local.ZigZag);
    OrderBlockSettings.PropertyChanged += OnOrderBlockSettingsChanged;
    MtfOrderBlockSettings.PropertyChanged += OnMtfSettingsChanged;
    MssSettings.PropertyChanged += OnMssSettingsChanged;
    PremiumDiscountSettings.PropertyChanged += OnPremiumDiscountSettingsChanged;
    SessionSettings.PropertyChanged += OnSessionSettingsChanged;
    // The saved display zone is applied once here; OnSessionSettingsChanged applies later changes.
    DisplayTimeZoneService.Apply(SessionSettings.ChartTimezone);
    // The rows present at start are wired here; later replacements are wired by
    // OnMtfSettingsChanged.
    WatchTimeframeRows(MtfOrderBlockSettings.TimeFrameConfigs);
    _lastCandle = lastCandle;
    // The liquidity setup is built with this view model as its host.
    LiquiditySetup = new LiquiditySetupViewModel(this);

    // The LMG debugger the shell built over the live feed; LensLmgChart draws it on the chart.
    LiquidityMssGapInspector = lmg;

    // Backing fields are set directly, so no setter redraws fire during construction.
    _showGaps = state.ShowGaps;
    _hideMitigatedGaps = state.HideMitigatedGaps;
    _showMarketStructure = state.ShowMarketStructure;
    _showTrendlines = state.ShowTrendlines;
    _showBos = state.ShowBOS;
    _showOrderBlocks = state.ShowOrderBlocks;
    // A saved lookback of 30 becomes 20 and one of 0 becomes 2.
    _lookback = Math.Clamp(state.RecentTrendLookbackCount, MinLookback, MaxLookback);
    // A missing saved value leaves whatever the service already holds.
    if (state.SwingStrength is { } strength) SwingStrengthService.Apply(strength);
    if (state.ZigZagDeviationPercent is { } deviation) SwingStrengthService.ApplyDeviation(deviation);

    // MSS offers five timeframes and premium/discount seven; FollowChartTimeframe only follows
    // intervals present in these lists.
    MssTimeFrames = Choices(KlineInterval.FifteenMinutes, KlineInterval.ThirtyMinutes, KlineInterval.OneHour,
        KlineInterval.FourHours, KlineInterval.OneDay);
    PremiumDiscountTimeFrames = Choices(KlineInterval.FifteenMinutes, KlineInterval.ThirtyMinutes, KlineInterval.OneHour,
        KlineInterval.TwoHours, KlineInterval.FourHours, KlineInterval.TwelveHours, KlineInterval.OneDay);
    // The load command refetches every enabled interval and is available only with chart candles,
    // MTF on, at least one enabled timeframe and no load in progress.
    LoadMtfOrderBlocksCommand = new AsyncRelayCommand(_ => RefreshMtfAsync(refetch: true),
        () => _chart.Candles.Count > 0 && !IsMtfLoading && MtfOrderBlockSettings.IsEnabled
             && MtfOrderBlockSettings.EnabledTimeFrameCount > 0);
    ClearMtfOrderBlocksCommand = new RelayCommand(_ => ClearMtf(),
        _ => MtfOrderBlockCount > 0);
    ResetMtfSettingsCommand = new RelayCommand(_ => MtfOrderBlockSettings.ResetToDefaults());
    ResetFvgSettingsCommand = new RelayCommand(_ => FvgSettings.ResetToDefaults());
    ResetTrendlineSettingsCommand = new RelayCommand(_ => TrendlineSettings.ResetToDefaults());
    ApplyTrendlineSettingsCommand = new RelayCommand(_ => Redraw(LensAnalysisViewModel.Local.Trendlines,
        LensAnalysisViewModel.Local.Breaks, LensAnalysisViewModel.Local.ZigZag));
    ResetMarketStructureSettingsCommand = new RelayCommand(_ =>
    {
        // The reset goes through the properties, so the service is updated and the swing-dependent
        // overlays redraw.
        SwingStrength = SwingStrengthService.FirstRunDefault;
        ZigZagDeviationPercent = 0m;
        RecentTrendLookbackCount = DefaultLookback;
    });
    // Both inspectors start from the chart's current candle for convenience but stay independently
    // editable (their own UI never follows automatically); the buttons disable while their series is empty.
    DebugOrderBlockCommand = new RelayCommand(_ => DiagnoseOrderBlock(), _ => _chart.Candles.Count > 0);
    DebugMssCommand = new RelayCommand(_ => DiagnoseMss(), _ => _mssCandles.Count > 0);
    // With an empty chart this is "-1", which the inspectors reject as out of range.
    _debugCandleIndex = (_chart.Candles.Count - 1).ToString(CultureInfo.InvariantCulture);
    _debugMssCandleIndex = _debugCandleIndex;
}

    /// <summary>
    /// Each toggle redraws only its own overlay.
    /// </summary>
    public bool ShowGaps { get => _showGaps; set { if (SetProperty(ref _showGaps, value)) Redraw(LensAnalysisViewModel.Local.Gaps); } }
    public bool HideMitigatedGaps { get => _hideMitigatedGaps; set { if (SetProperty(ref _hideMitigatedGaps, value)) Redraw(LensAnalysisViewModel.Local.Gaps); } }
    public bool ShowGapProjections { get => FvgSettings.ShowProjections; set => FvgSettings.ShowProjections = value; }
    public bool ShowMarketStructure { get => _showMarketStructure; set { if (SetProperty(ref _showMarketStructure, value)) Redraw(LensAnalysisViewModel.Local.Structure); } }
    public bool ShowTrendlines { get => _showTrendlines; set { if (SetProperty(ref _showTrendlines, value)) Redraw(LensAnalysisViewModel.Local.Trendlines); } }
    public bool ShowBOS { get => _showBos; set { if (SetProperty(ref _showBos, value)) Redraw(LensAnalysisViewModel.Local.Breaks); } }
    public bool ShowOrderBlocks { get => _showOrderBlocks; set { if (SetProperty(ref _showOrderBlocks, value)) Redraw(LensAnalysisViewModel.Local.OrderBlocks); } }
    public bool ShowMss { get => MssSettings.IsEnabled; set => MssSettings.IsEnabled = value; }
    public bool ShowPremiumDiscount { get => PremiumDiscountSettings.IsEnabled; set => PremiumDiscountSettings.IsEnabled = value; }
    /// <summary>
    /// The flag is stored in the last-candle settings, so the change is compared by hand, then
    /// saved and the extremes refetched.
    /// </summary>
    public bool ShowLastCandleExtremes { get => _lastCandle.Enabled; set { if (_lastCandle.Enabled != value) { _lastCandle.Enabled = value; OnPropertyChanged(); Run(SaveLastCandleAsync()); Run(RefreshExtremesAsync()); } } }
    /// <summary>
    /// The setter reads back the service's value instead of value, so whatever the service stored
    /// is what gets compared and drawn.
    /// </summary>
    public int SwingStrength { get => SwingStrengthService.Current; set { SwingStrengthService.Apply(value); OnSwingStrengthChanged(SwingStrengthService.Current); } }
    public decimal ZigZagDeviationPercent { get => SwingStrengthService.DeviationPercent; set { SwingStrengthService.ApplyDeviation(value); OnZigZagDeviationChanged(SwingStrengthService.DeviationPercent); } }
    /// <summary>
    /// The value is clamped before SetProperty, so 25 stores 20; structure redraws for its trend
    /// text and trendlines for their lookback.
    /// </summary>
    public int RecentTrendLookbackCount { get => _lookback; set { if (SetProperty(ref _lookback, Math.Clamp(value, MinLookback, MaxLookback))) Redraw(LensAnalysisViewModel.Local.Structure, LensAnalysisViewModel.Local.Trendlines); } }
    public FvgVisualSettings FvgSettings { get; }
    public TrendlineVisualSettings TrendlineSettings { get; }
    public OrderBlockVisualSettings OrderBlockSettings { get; }
    public MtfOrderBlockSettings MtfOrderBlockSettings { get; }
    public MssVisualSettings MssSettings { get; }
    public PremiumDiscountVisualSettings PremiumDiscountSettings { get; }
    public SessionVisualSettings SessionSettings { get; }
    public IReadOnlyList<LastCandleExtremeLineStyle> LastCandleExtremeStyles => _lastCandle.Timeframes;
    /// <summary>Liquidity–MSS–Gap lab state; <see cref="LiquidityMssGapDebuggerView"/> binds to this.</summary>
    public LiquidityMssGapDebuggerViewModel LiquidityMssGapInspector { get; }
    /// <summary>Micro-Setup right rail VM (same control as ICT <c>SetupValidationPanel</c>).</summary>
    public LiquiditySetupViewModel LiquiditySetup { get; }
    public KlineInterval ChartInterval => _chart.Interval;
    public IReadOnlyList<CandleDto> ChartCandles => _chart.Candles;
    public string Symbol => _chart.Symbol;
    public IMarketDataFetcher Fetcher => _fetcher;
    /// <summary>Drawn LMG rows only (<see cref="LiquidityMssGapDebuggerViewModel.Levels"/> — never control-room notes).</summary>
    public IEnumerable<LmgProjection>? LmgLevels => LiquidityMssGapInspector?.Levels;
    public IReadOnlyDictionary<KlineInterval, List<OrderBlockDto>> HigherTimeframeOrderBlocks => _mtfBlocks;

    public void Log(string message)
    {
    }

    public void ShowStatus(string message) => Notice?.Invoke(message);
    public event Action<string>? Notice;

    // Timeframe choices for the MSS and premium/discount overlays, which fetch a series of their own.
    public IReadOnlyList<OverlayTimeframe> MssTimeFrames { get; }
    /// <summary>
    /// Returns null when the stored timeframe is not among the choices; the setter ignores null so
    /// a cleared combo box leaves the setting unchanged.
    /// </summary>
    public OverlayTimeframe? SelectedMssTimeFrame
    {
        get => MssTimeFrames.FirstOrDefault(choice => choice.Interval == MssSettings.MssTimeFrame);
        set { if (value is not null) MssSettings.MssTimeFrame = value.Interval; }
    }
    public IReadOnlyList<OverlayTimeframe> PremiumDiscountTimeFrames { get; }
    public OverlayTimeframe? SelectedPremiumDiscountTimeFrame
    {
        get => PremiumDiscountTimeFrames.FirstOrDefault(choice => choice.Interval == PremiumDiscountSettings.TimeFrame);
        set { if (value is not null) PremiumDiscountSettings.TimeFrame = value.Interval; }
    }
    public bool PremiumDiscountFollowChartTimeFrame
    {
        get => PremiumDiscountSettings.FollowChartTimeFrame;
        set => PremiumDiscountSettings.FollowChartTimeFrame = value;
    }
    /// <summary>
    /// Inverse of the follow flag, raised by OnPremiumDiscountSettingsChanged together with it.
    /// </summary>
    public bool IsPremiumDiscountTimeFrameManual => !PremiumDiscountSettings.FollowChartTimeFrame;

    public int MssCount { get => _mssCount; private set => SetProperty(ref _mssCount, value); }
    public int MtfOrderBlockCount { get => _mtfCount; private set => SetProperty(ref _mtfCount, value); }
    public bool IsMtfLoading { get => _isMtfLoading; private set => SetProperty(ref _isMtfLoading, value); }
    public string CurrentTrendDisplay { get => _currentTrendDisplay; private set => SetProperty(ref _currentTrendDisplay, value); }
    public string OverallTrendDisplay { get => _overallTrendDisplay; private set => SetProperty(ref _overallTrendDisplay, value); }
    public string CurrentTrendTooltip { get => _currentTrendTooltip; private set => SetProperty(ref _currentTrendTooltip, value); }
    public string OverallTrendTooltip { get => _overallTrendTooltip; private set => SetProperty(ref _overallTrendTooltip, value); }
    /// <summary>
    /// A null from the binding is stored as an empty string, which the inspector then rejects as
    /// not a number.
    /// </summary>
    public string DebugCandleIndex { get => _debugCandleIndex; set => SetProperty(ref _debugCandleIndex, value ?? string.Empty); }
    public string DebugMssCandleIndex { get => _debugMssCandleIndex; set => SetProperty(ref _debugMssCandleIndex, value ?? string.Empty); }

    public bool IsFvgSettingsExpanded
    {
        get => _isFvgSettingsExpanded;
        set => SetProperty(ref _isFvgSettingsExpanded, value);
    }

    public bool IsTrendlineSettingsExpanded
    {
        get => _isTrendlineSettingsExpanded;
        set => SetProperty(ref _isTrendlineSettingsExpanded, value);
    }

    public bool IsOrderBlockSettingsExpanded
    {
        get => _isOrderBlockSettingsExpanded;
        set => SetProperty(ref _isOrderBlockSettingsExpanded, value);
    }

    public bool IsMtfOrderBlockSettingsExpanded
    {
        get => _isMtfOrderBlockSettingsExpanded;
        set => SetProperty(ref _isMtfOrderBlockSettingsExpanded, value);
    }

    public bool IsMssSettingsExpanded
    {
        get => _isMssSettingsExpanded;
        set => SetProperty(ref _isMssSettingsExpanded, value);
    }

    public bool IsPremiumDiscountSettingsExpanded
    {
        get => _isPremiumDiscountSettingsExpanded;
        set => SetProperty(ref _isPremiumDiscountSettingsExpanded, value);
    }

    public ICommand LoadMtfOrderBlocksCommand { get; }
    public ICommand ClearMtfOrderBlocksCommand { get; }
    public ICommand ResetMtfSettingsCommand { get; }
    public ICommand ResetFvgSettingsCommand { get; }
    public ICommand ResetTrendlineSettingsCommand { get; }
    public ICommand ApplyTrendlineSettingsCommand { get; }
    public ICommand ResetMarketStructureSettingsCommand { get; }
    public ICommand DebugOrderBlockCommand { get; }
    public ICommand DebugMssCommand { get; }

    /// <summary>
    /// Enum.GetValues returns these in declared order, so a full redraw draws Gaps first and
    /// OrderBlocks last.
    /// </summary>
    private enum Local
    {
        Gaps,
        Structure,
        Trendlines,
        Breaks,
        ZigZag,
        OrderBlocks,
    }
}
