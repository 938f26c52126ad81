/*
 * Keeps a per-interval candle cache (_mtfCandles) and the blocks computed from it (_mtfBlocks).
 * RefreshMtfAsync fetches only the intervals missing from the cache; RecomputeMtf then rebuilds
 * the blocks of every enabled interval and MtfScripts draws them. Changes that need no new data
 * call RecomputeMtf and MtfScripts directly.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;

namespace BELVEMEX.AI.Lens.Analysis;

// Multi-timeframe order blocks fetch each enabled timeframe's candles over the chart's range and compute
// the blocks locally.

internal sealed partial class LensAnalysisViewModel
{
    private async Task RefreshMtfAsync(bool refetch)
    {
        var request = ++_mtfRequest;
        var generation = _loadGeneration;
        // The load command passes true, dropping the cache so every enabled interval is fetched
        // again.
        if (refetch)
        {
            _mtfCandles.Clear();
        }

        if (!MtfOrderBlockSettings.IsEnabled || _chart.Candles.Count == 0)
        {
            ClearMtf();
            return;
        }

        IsMtfLoading = true;
        try
        {
            // The chart's own series serves its timeframe and anything already cached stays; only
            // the genuinely missing frames cost an engine request.
            foreach (var row in MtfOrderBlockSettings.GetEnabledTimeFrames()
                .Where(row => !_mtfCandles.ContainsKey(row.Interval)).ToList())
            {
                var candles = await FetchAsync(() => CandlesOverChartAsync(row.Interval));
                if (request != _mtfRequest || generation != _loadGeneration) return;
                // A failed fetch leaves its interval out of the cache, so a later refresh tries it
                // again.
                if (candles is not null) _mtfCandles[row.Interval] = candles;
            }

            RecomputeMtf();
            await SendAsync(MtfScripts());
        }
        finally
        {
            // Only the newest request clears the flag, so an overtaken run does not end the
            // loading state while a newer one is still fetching.
            if (request == _mtfRequest) IsMtfLoading = false;
        }
    }

    private void RecomputeMtf()
    {
        // Cleared first, so intervals that were switched off or failed drop out of the drawing.
        _mtfBlocks.Clear();
        if (!MtfOrderBlockSettings.IsEnabled) return;

        foreach (var configuration in MtfOrderBlockSettings.GetEnabledTimeFrames())
        {
            // Timeframes with fewer than MinimumCandlesForTimeframeOrderBlocks (20) candles are skipped,
            // as are timeframes whose fetch failed.
            if (!_mtfCandles.TryGetValue(configuration.Interval, out var candles) || candles.Count < IctOverlayRecipes.MinimumCandlesForTimeframeOrderBlocks) continue;
            _mtfBlocks[configuration.Interval] = IctOverlayRecipes.TimeframeOrderBlocks(candles, SwingStrengthService.Current,
                OrderBlockSettings.ConsumptionType, MtfOrderBlockSettings.ShowOnlyUnmitigated,
                SwingStrengthService.DeviationPercent);
        }
        // The total over all intervals, for example 3 and 5 blocks giving 8, decides between draw
        // and clear and enables the clear command.
        MtfOrderBlockCount = _mtfBlocks.Values.Sum(blocks => blocks.Count);
    }

    private IReadOnlyList<string> MtfScripts() => MtfOrderBlockCount > 0
        ? [IctChartScripts.DrawMtfOrderBlocks(IctOverlayJson.SerializeMtfOrderBlocksToJson(_mtfBlocks, MtfOrderBlockSettings))]
        : [IctChartScripts.ClearMtfOrderBlocks()];

    /// <summary>
    /// Only the blocks and the page are cleared; cached candles stay for the next refresh.
    /// </summary>
    private void ClearMtf()
    {
        _mtfBlocks.Clear();
        MtfOrderBlockCount = 0;
        Run(SendAsync([IctChartScripts.ClearMtfOrderBlocks()]));
    }

}
