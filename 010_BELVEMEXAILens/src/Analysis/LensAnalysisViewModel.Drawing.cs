/*
 * Turns chart events and setting changes into chart-page scripts. Local overlays (gaps, structure,
 * trendlines, breaks, zigzag, order blocks) are recomputed from the chart's candles by
 * LocalScripts and sent in order by SendAsync. MSS, premium/discount, last-candle extremes and
 * multi-timeframe blocks fetch a series of their own and keep it in fields, so later style or
 * swing changes can redraw without refetching. Each fetching refresh captures a request number and
 * the load generation before awaiting, and drops its result if either has moved on.
 * OnCandlesChangedAsync chooses how much to redo from the kind of chart change.
 */
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Lens.Chart;

namespace BELVEMEX.AI.Lens.Analysis;

internal sealed partial class LensAnalysisViewModel
{
    /// <summary>
    /// The equality check against _appliedStrength turns repeated reports of the same value into a
    /// no-op, so only a real change raises the property and redraws.
    /// </summary>
    public void OnSwingStrengthChanged(int strength)
    {
        if (strength == _appliedStrength) return;
        _appliedStrength = strength;
        // The property reads the service, so raising it makes bindings pick up the new service
        // value.
        OnPropertyChanged(nameof(SwingStrength));
        // Fire-and-forget through Run; a failure in the redraw surfaces as a Problem message.
        Run(RedrawSwingDependentAsync());
    }

    /// <summary>
    /// Same guard as for strength; a repeated deviation value does nothing.
    /// </summary>
    public void OnZigZagDeviationChanged(decimal deviationPercent)
    {
        if (deviationPercent == _appliedDeviation) return;
        _appliedDeviation = deviationPercent;
        OnPropertyChanged(nameof(ZigZagDeviationPercent));
        Run(RedrawSwingDependentAsync());
    }

    /// <summary>
    /// Saves the style rows and redraws the extremes from the cached _extremes with the new styles,
    /// without refetching; the two tasks are started side by side.
    /// </summary>
    public void ApplyLastCandleExtremeStyles()
    {
        Run(SaveLastCandleAsync());
        Run(SendAsync(ExtremesScripts()));
    }

    public void ResetLastCandleExtremeStyles()
    {
        // Each row is set back to the default style for its timeframe (StyleFor with null), and
        // the apply path then saves and redraws.
        foreach (var row in _lastCandle.Timeframes)
        {
            var style = LastCandleExtremeLevels.StyleFor(row.Timeframe, null);
            row.Color = style.Color;
            row.LineWidth = style.LineWidth;
            row.DashPattern = style.DashPattern;
        }
        ApplyLastCandleExtremeStyles();
    }

    /// <summary>
    /// Builds a fresh AnalysisState from the current toggles and the settings objects received at
    /// construction, then writes it to _statePath. Strength and deviation are read from the service
    /// through their properties.
    /// </summary>
    public void Save() => new AnalysisState
    {
        ShowGaps = ShowGaps, HideMitigatedGaps = HideMitigatedGaps, ShowMarketStructure = ShowMarketStructure,
        ShowTrendlines = ShowTrendlines, ShowBOS = ShowBOS, ShowOrderBlocks = ShowOrderBlocks,
        SwingStrength = SwingStrength, ZigZagDeviationPercent = ZigZagDeviationPercent,
        RecentTrendLookbackCount = RecentTrendLookbackCount, Fvg = FvgSettings, Trendlines = TrendlineSettings,
        OrderBlocks = OrderBlockSettings, MultiTimeframe = MtfOrderBlockSettings, Mss = MssSettings,
        PremiumDiscount = PremiumDiscountSettings, Sessions = SessionSettings
    }.Save(_statePath);

    /// <summary>
    /// Loaded redoes everything. Older and Newer change the range, so they redraw local overlays
    /// and refetch MSS and premium/discount; extremes and MTF keep their data. NewCandle redraws
    /// only local overlays. FormingCandle, and any other value, redraws nothing here.
    /// </summary>
    private async Task OnCandlesChangedAsync(ChartChange change)
    {
        switch (change)
        {
            case ChartChange.Loaded:
                // Bumping the generation makes any fetch still running from the previous load
                // discard its result.
                _loadGeneration++;
                // The MTF cache belongs to the previous symbol and range, so it is emptied; the
                // refresh below then fetches every enabled interval.
                _mtfCandles.Clear();
                // Runs before the refreshes so MSS and premium/discount fetch at the timeframe
                // that follows the new chart interval.
                FollowChartTimeframe();
                await _page.RunAsync(IctChartScripts.UpdateSessionSettings(
                    IctOverlayJson.SerializeSessionSettingsToJson(SessionSettings)));
                await DrawLocalAsync(Enum.GetValues<LensAnalysisViewModel.Local>());
                // These refreshes run concurrently. When MTF is off, the page's MTF blocks are
                // still cleared so blocks from an earlier load do not remain.
                await Task.WhenAll(RefreshMssAsync(), RefreshPremiumDiscountAsync(), RefreshExtremesAsync(),
                    MtfOrderBlockSettings.IsEnabled
                        ? RefreshMtfAsync(refetch: false)
                        : SendAsync([IctChartScripts.ClearMtfOrderBlocks()]));
                break;
            case ChartChange.Older:
            case ChartChange.Newer:
                await DrawLocalAsync(Enum.GetValues<LensAnalysisViewModel.Local>());
                await Task.WhenAll(RefreshMssAsync(), RefreshPremiumDiscountAsync());
                break;
            case ChartChange.NewCandle:
                await DrawLocalAsync(Enum.GetValues<LensAnalysisViewModel.Local>());
                break;
        }

        // The liquidity setup is re-evaluated after every change except ticks of the forming
        // candle.
        if (change != ChartChange.FormingCandle)
        {
            LiquiditySetup.EvaluateLiquiditySetup();
        }
    }

    /// <summary>Points the MSS and premium/discount timeframe choosers at the chart's new timeframe. Their
    /// settings' events are detached for the move so it does not start a refresh of its own.</summary>
    private void FollowChartTimeframe()
    {
        var interval = _chart.Interval;
        var previousInterval = _lastLoadedInterval;
        _lastLoadedInterval = interval;
        // A reload at the same interval, for example after a symbol change, leaves both choosers
        // alone.
        if (previousInterval == interval)
        {
            return;
        }

        MssSettings.PropertyChanged -= OnMssSettingsChanged;
        PremiumDiscountSettings.PropertyChanged -= OnPremiumDiscountSettingsChanged;
        // A null previous interval means the first load, and then the saved MSS timeframe is kept.
        // Otherwise MSS follows only intervals it offers; a 2h chart leaves MSS unchanged because
        // 2h is not among its choices.
        if (previousInterval is not null && MssTimeFrames.Any(choice => choice.Interval == interval))
        {
            MssSettings.MssTimeFrame = interval;
        }

        // Unlike MSS, premium/discount also follows on the first load, but only when its follow
        // flag is set.
        if (PremiumDiscountSettings.FollowChartTimeFrame
            && PremiumDiscountTimeFrames.Any(choice => choice.Interval == interval))
        {
            PremiumDiscountSettings.TimeFrame = interval;
        }
        MssSettings.PropertyChanged += OnMssSettingsChanged;
        PremiumDiscountSettings.PropertyChanged += OnPremiumDiscountSettingsChanged;
        // The handlers were detached during the move and so raised nothing, so the selection
        // properties are raised here for the combo boxes.
        OnPropertyChanged(nameof(SelectedMssTimeFrame));
        OnPropertyChanged(nameof(SelectedPremiumDiscountTimeFrame));
    }

    /// <summary>
    /// The overlays whose recipes take swing strength or deviation; Gaps is left out because
    /// FairValueGaps takes neither.
    /// </summary>
    private static readonly Local[] Swings = [Local.Structure, Local.Trendlines, Local.Breaks, Local.ZigZag, Local.OrderBlocks];

    /// <summary>
    /// Runs after a strength or deviation change. It redraws the local swing overlays,
    /// premium/discount from its cached series and MTF blocks recomputed from cached candles, with
    /// no fetch. MSS is not redrawn because its recipe takes MssSettings, not the swing strength.
    /// </summary>
    private async Task RedrawSwingDependentAsync()
    {
        LiquiditySetup.EvaluateLiquiditySetup();
        await DrawLocalAsync(Swings);
        await SendAsync(PremiumDiscountScripts());
        RecomputeMtf();
        await SendAsync(MtfScripts());
    }

    /// <summary>
    /// Fire-and-forget wrapper used by setters and settings handlers.
    /// </summary>
    private void Redraw(params Local[] overlays) => Run(DrawLocalAsync(overlays));

        /// <summary>
        /// Overlays go one after another, each overlay's scripts finishing before the next starts,
        /// so scripts reach the page in the given order.
        /// </summary>
        private async Task DrawLocalAsync(IEnumerable<Local> overlays)
    {
        foreach (var overlay in overlays)
        {
            await SendAsync(LocalScripts(overlay));
        }
    }

    /// <summary>
    /// Each case returns either a single clear script or the scripts that restyle and draw the
    /// overlay; a hidden overlay, too few candles or an empty result all clear. Strength and
    /// deviation are read from the service on every call.
    /// </summary>
    private IReadOnlyList<string> LocalScripts(Local overlay)
    {
        var candles = _chart.Candles;
        var strength = SwingStrengthService.Current;
        var deviation = SwingStrengthService.DeviationPercent;
        switch (overlay)
        {
            case Local.Gaps:
            {
                if (!ShowGaps || candles.Count < IctOverlayRecipes.MinimumCandlesForGaps) return [IctChartScripts.ClearGaps()];
                var gaps = IctOverlayRecipes.FairValueGaps(candles);
                // Styles and the mitigation filter travel with the draw; the filter argument is
                // true, showing mitigated gaps, when HideMitigatedGaps is off.
                return gaps.Count == 0
                    ? [IctChartScripts.ClearGaps()]
                    : [
                        IctChartScripts.UpdateFvgStyles(IctOverlayJson.SerializeFvgSettingsToJson(FvgSettings)),
                        IctChartScripts.DrawGaps(IctOverlayJson.SerializeGapsWithMitigationToJson(gaps, candles)),
                        IctChartScripts.UpdateFvgFilter(!HideMitigatedGaps),
                    ];
            }
            case Local.Structure:
            {
                // DescribeTrend also runs on the hidden path, with an empty list, so the trend
                // text resets instead of keeping values from an earlier drawing.
                if (!ShowMarketStructure || candles.Count < IctOverlayRecipes.MinimumCandlesForSwings(strength))
                {
                    DescribeTrend([]);
                    return [IctChartScripts.ClearMarketStructure()];
                }
                var points = IctOverlayRecipes.MarketStructure(candles, strength, deviation);
                DescribeTrend(points);
                return points.Count == 0
                    ? [IctChartScripts.ClearMarketStructure()]
                    : [IctChartScripts.DrawMarketStructure(IctOverlayJson.SerializeMarketStructureToJson(points))];
            }
            case Local.Trendlines:
            {
                // Trendlines share the breaks' minimum candle count.
                if (!ShowTrendlines || candles.Count < IctOverlayRecipes.MinimumCandlesForBreaks(strength))
                    return [IctChartScripts.ClearTrendlines()];
                var lines = IctOverlayRecipes.Trendlines(candles, strength, RecentTrendLookbackCount, deviation);
                return lines.Count == 0
                    ? [IctChartScripts.ClearTrendlines()]
                    : [TrendlineStyle(), IctChartScripts.DrawTrendlines(IctOverlayJson.SerializeTrendlinesToJson(lines))];
            }
            case Local.Breaks:
            {
                if (!ShowBOS || candles.Count < IctOverlayRecipes.MinimumCandlesForBreaks(strength))
                    return [IctChartScripts.ClearBOS()];
                var breaks = IctOverlayRecipes.BreaksOfStructure(candles, strength, deviation);
                return breaks.Count == 0
                    ? [IctChartScripts.ClearBOS()]
                    : [TrendlineStyle(), IctChartScripts.DrawBOS(IctOverlayJson.SerializeBOSToJson(breaks))];
            }
            case Local.ZigZag:
            {
                if (!TrendlineSettings.ShowZigZag || candles.Count < IctOverlayRecipes.MinimumCandlesForSwings(strength))
                    return [IctChartScripts.ClearZigZag()];
                // The zigzag is rebuilt from the swing points on every redraw; when the forming candle
                // yields a leg point, it extends the line to the live bar.
                var structure = IctOverlayRecipes.MarketStructure(candles, strength, deviation);
                // A zigzag needs at least two swing points to form a leg.
                if (structure.Count < 2) return [IctChartScripts.ClearZigZag()];
                if (IctOverlayJson.ComputeFormingLegPoint(candles, structure) is { } formingLeg)
                    structure.Add(formingLeg);
                return [IctChartScripts.DrawZigZag(IctOverlayJson.SerializeZigZagToJson(structure, TrendlineSettings))];
            }
            default:
            {
                // The default branch serves Local.OrderBlocks, the one value not matched above.
                if (!ShowOrderBlocks || candles.Count < IctOverlayRecipes.MinimumCandlesForOrderBlocks(strength))
                    return [IctChartScripts.ClearOrderBlocks()];
                var blocks = IctOverlayRecipes.OrderBlocks(candles, strength, OrderBlockSettings, deviation);
                return blocks.Count == 0
                    ? [IctChartScripts.ClearOrderBlocks()]
                    : [
                        IctChartScripts.UpdateOrderBlockFilter(!OrderBlockSettings.ShowOnlyUnmitigated),
                        IctChartScripts.DrawOrderBlocks(IctOverlayJson.SerializeOrderBlocksToJson(blocks, OrderBlockSettings)),
                    ];
            }
        }
    }

    /// <summary>
    /// Shared by the Trendlines and Breaks cases, which both style lines from TrendlineSettings.
    /// </summary>
    private string TrendlineStyle() =>
        IctChartScripts.UpdateTrendlineSettings(IctOverlayJson.SerializeTrendlineSettingsToJson(TrendlineSettings));

    // Two scopes are described: the last RecentTrendLookbackCount swing points and the whole series,
    // each by its dominant trend and its HH/HL against LH/LL counts.
    private void DescribeTrend(IReadOnlyList<MarketStructurePoint> points)
    {
        if (points.Count == 0)
        {
            CurrentTrendDisplay = NoTrend("اخیر");
            OverallTrendDisplay = NoTrend("کلی");
            CurrentTrendTooltip = OverallTrendTooltip = "نقاط ساختار روشن نیست یا هنوز نقطه‌ای پیدا نشده.";
            return;
        }

        // TakeLast returns every point when there are fewer than the lookback; with lookback 4 and
        // 10 points, recent holds indexes 6 to 9.
        var recent = points.TakeLast(RecentTrendLookbackCount).ToList();
        (CurrentTrendDisplay, CurrentTrendTooltip) = Trend("اخیر", recent);
        (OverallTrendDisplay, OverallTrendTooltip) = Trend("کلی", points);
    }

    /// <summary>
    /// up and down add the bullish pair and the bearish pair: HH 3 and HL 2 give up 5, LH 1 and LL
    /// 1 give down 2. The displayed dominant trend comes from the statistics, not from these sums.
    /// </summary>
    private static (string Display, string Tooltip) Trend(string scope, IReadOnlyList<MarketStructurePoint> points)
    {
        var stats = TechnicalIndicators.CalculateMarketStructureStatistics(points);
        var up = stats.HigherHighCount + stats.HigherLowCount;
        var down = stats.LowerHighCount + stats.LowerLowCount;
        var display = string.Create(CultureInfo.InvariantCulture, $"روند {scope} ({points.Count} نقطه): {stats.DominantTrend}");
        var tooltip = string.Create(CultureInfo.InvariantCulture,
            $"{points.Count} نقطهٔ ساختار\nصعودی: HH {stats.HigherHighCount} + HL {stats.HigherLowCount} = {up}\nنزولی: LH {stats.LowerHighCount} + LL {stats.LowerLowCount} = {down}");
        return (display, tooltip);
    }

    private static string NoTrend(string scope) => $"روند {scope}: نامشخص";

    // MSS, premium/discount and the multi-timeframe blocks run their recipes locally over a series of their
    // own timeframe, fetched over the chart's range; the chart's own timeframe reuses the chart's series.
    private async Task<IReadOnlyList<CandleDto>?> CandlesOverChartAsync(KlineInterval interval)
    {
        var open = _chart.Candles;
        // For the chart's own interval a new list of the chart's candles is returned, so later
        // chart updates do not alter the overlay's series. Otherwise FetchRange derives the window
        // from the chart's candles and the fetcher is asked for that symbol and interval.
        if (interval == _chart.Interval) return open.ToList();
        (DateTime from, DateTime to) = IctOverlayRecipes.FetchRange(open);
        return await _fetcher.GetHistoricalDataAsync(_chart.Symbol, interval, from, to);
    }

    private async Task RefreshMssAsync()
    {
        // The counters are read before any await. A later call or a chart load changes them, and
        // this call then returns without touching fields or the page.
        var request = ++_mssRequest;
        var generation = _loadGeneration;
        // When disabled or with fewer than two candles, the cached series and zones are emptied so
        // the inspector and later style redraws do not use them.
        if (!MssSettings.IsEnabled || _chart.Candles.Count < 2)
        {
            _mssCandles = []; _mssZones = [];
            MssCount = 0;
            await SendAsync([IctChartScripts.ClearMss()]);
            return;
        }

        var interval = MssSettings.MssTimeFrame;
        // FetchAsync yields null after reporting a server error; null becomes an empty series and
        // a zone count of 0.
        var candles = await FetchAsync(() => CandlesOverChartAsync(interval));
        if (request != _mssRequest || generation != _loadGeneration) return;

        _mssCandles = candles ?? [];
        // Below MinimumCandlesForShifts no zones are computed.
        _mssZones = _mssCandles.Count >= IctOverlayRecipes.MinimumCandlesForShifts
            ? IctOverlayRecipes.MarketStructureShifts(_mssCandles, interval, MssSettings)
            : [];
        MssCount = _mssZones.Count;
        await SendAsync(MssScripts());
    }

    /// <summary>
    /// Draws only from the cached zones, so style-only changes redraw without fetching.
    /// </summary>
    private IReadOnlyList<string> MssScripts() =>
        MssSettings.IsEnabled && _mssZones.Count > 0
            ? [IctChartScripts.DrawMss(IctOverlayJson.SerializeMssToJson(_mssZones, MssSettings))]
            : [IctChartScripts.ClearMss()];

    private async Task RefreshPremiumDiscountAsync()
    {
        var request = ++_premiumRequest;
        var generation = _loadGeneration;
        // Premium/discount needs only one chart candle, where MSS needs two.
        if (!PremiumDiscountSettings.IsEnabled || _chart.Candles.Count == 0)
        {
            // Replace the fetched series with an empty one, as RefreshMssAsync does on disable — otherwise
            // re-enabling would draw from a series fetched against a since-changed symbol before clearing.
            _premiumCandles = [];
            await SendAsync([IctChartScripts.ClearPremiumDiscount()]);
            return;
        }

        var interval = PremiumDiscountSettings.TimeFrame;
        var candles = await FetchAsync(() => CandlesOverChartAsync(interval));
        if (request != _premiumRequest || generation != _loadGeneration) return;

        _premiumCandles = candles ?? [];
        await SendAsync(PremiumDiscountScripts());
    }

    /// <summary>
    /// Recomputed from the cached series on each call, so style and swing changes redraw without
    /// fetching. Too few candles or a null PremiumDiscount result clears the overlay.
    /// </summary>
    private IReadOnlyList<string> PremiumDiscountScripts() =>
        PremiumDiscountSettings.IsEnabled && _premiumCandles.Count >= IctOverlayRecipes.MinimumCandlesForPremiumDiscount
        && IctOverlayRecipes.PremiumDiscount(_premiumCandles, SwingStrengthService.Current,
            SwingStrengthService.DeviationPercent) is { } result
            ? [IctChartScripts.DrawPremiumDiscount(IctOverlayJson.SerializePremiumDiscountToJson(result, PremiumDiscountSettings))]
            : [IctChartScripts.ClearPremiumDiscount()];
}
