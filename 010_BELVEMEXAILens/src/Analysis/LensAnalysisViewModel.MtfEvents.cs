/*
 * Routes PropertyChanged events from the settings objects to the cheapest matching action.
 * Properties that change the data fetch again, properties that only change what is drawn recompute
 * or resend from cached results, and the view model's mirror properties are raised again. The MTF
 * timeframe rows are watched both one by one and as a collection, so rows added later are wired
 * too.
 */
using System.ComponentModel;
using System.Collections.Specialized;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Lens.Analysis;

internal sealed partial class LensAnalysisViewModel
{
    private void OnFvgSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // ShowGapProjections mirrors FvgSettings.ShowProjections, so the view model raises it for
        // its own bindings.
        if (e.PropertyName == nameof(FvgSettings.ShowProjections))
            OnPropertyChanged(nameof(ShowGapProjections));
        Redraw(Local.Gaps);
    }

    private void OnOrderBlockSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        Redraw(Local.OrderBlocks);
        // The consumption type also feeds the MTF recipe, so the MTF blocks are rebuilt from
        // cached candles as well.
        if (e.PropertyName == nameof(OrderBlockSettings.ConsumptionType))
        {
            RecomputeMtf();
            Run(SendAsync(MtfScripts()));
        }
    }

    private void OnMtfSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MtfOrderBlockSettings.IsEnabled):
                // Enabling reuses cached candles; disabling clears blocks and page but keeps the
                // cache.
                if (MtfOrderBlockSettings.IsEnabled) Run(RefreshMtfAsync(refetch: false));
                else ClearMtf();
                break;
            case nameof(MtfOrderBlockSettings.TimeFrameConfigs):
                // A replaced row collection is rewired before the refresh, which fetches only
                // intervals not yet cached.
                WatchTimeframeRows(MtfOrderBlockSettings.TimeFrameConfigs);
                Run(RefreshMtfAsync(refetch: false));
                break;
            default:
                // Any other MTF setting is recomputed from the cached candles without fetching.
                RecomputeMtf();
                Run(SendAsync(MtfScripts()));
                break;
        }
    }

    private void WatchTimeframeRows(IEnumerable<MtfTimeFrameConfig> rows)
    {
        foreach (var row in rows)
        {
            // Detach before attaching so repeated calls (settings load + VM bind) cannot
            // double-subscribe and double-refresh every row.
            row.PropertyChanged -= OnTimeframeRowChanged;
            row.PropertyChanged += OnTimeframeRowChanged;
        }
        // Collection events are hooked only when the rows are an observable collection.
        if (rows is INotifyCollectionChanged changed)
        {
            changed.CollectionChanged -= OnTimeframeRowsChanged;
            changed.CollectionChanged += OnTimeframeRowsChanged;
        }
    }

    /// <summary>
    /// Any add, remove or reset rewires every row; detaching before attaching keeps existing rows
    /// at a single subscription.
    /// </summary>
    private void OnTimeframeRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => WatchTimeframeRows(MtfOrderBlockSettings.TimeFrameConfigs);

    private void OnTimeframeRowChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Enabling or disabling a row can need new data, so it refreshes when MTF is on. Other row
        // properties only change the drawing and resend MtfScripts from the current blocks.
        if (e.PropertyName == nameof(MtfTimeFrameConfig.IsEnabled))
        {
            if (MtfOrderBlockSettings.IsEnabled) Run(RefreshMtfAsync(refetch: false));
        }
        else Run(SendAsync(MtfScripts()));
    }

    private void OnMssSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MssSettings.IsEnabled):
                OnPropertyChanged(nameof(ShowMss));
                Run(RefreshMssAsync());
                break;
            case nameof(MssSettings.MssTimeFrame):
                OnPropertyChanged(nameof(SelectedMssTimeFrame));
                Run(RefreshMssAsync());
                break;
            // Other MSS properties are styling and redraw the cached zones.
            default:
                Run(SendAsync(MssScripts()));
                break;
        }
    }

    private void OnPremiumDiscountSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(PremiumDiscountSettings.IsEnabled):
                OnPropertyChanged(nameof(ShowPremiumDiscount));
                Run(RefreshPremiumDiscountAsync());
                break;
            case nameof(PremiumDiscountSettings.TimeFrame):
                OnPropertyChanged(nameof(SelectedPremiumDiscountTimeFrame));
                Run(RefreshPremiumDiscountAsync());
                break;
            case nameof(PremiumDiscountSettings.FollowChartTimeFrame):
                OnPropertyChanged(nameof(PremiumDiscountFollowChartTimeFrame));
                OnPropertyChanged(nameof(IsPremiumDiscountTimeFrameManual));
                // Turning following on snaps the timeframe to the chart's when it is offered; that
                // assignment raises TimeFrame, which refreshes through this same handler.
                if (PremiumDiscountSettings.FollowChartTimeFrame
                    && PremiumDiscountTimeFrames.Any(choice => choice.Interval == _chart.Interval))
                    PremiumDiscountSettings.TimeFrame = _chart.Interval;
                break;
            default:
                Run(SendAsync(PremiumDiscountScripts()));
                break;
        }
    }

    private void OnSessionSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The display time zone is applied before the session script is sent.
        if (e.PropertyName == nameof(SessionSettings.ChartTimezone))
            DisplayTimeZoneService.Apply(SessionSettings.ChartTimezone);

        LiquiditySetup.EvaluateLiquiditySetup();
        Run(SendAsync([IctChartScripts.UpdateSessionSettings(IctOverlayJson.SerializeSessionSettingsToJson(SessionSettings))]));
    }
}
