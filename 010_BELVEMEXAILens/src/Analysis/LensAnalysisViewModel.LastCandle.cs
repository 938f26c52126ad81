/*
 * Fetches the last few candles of each source timeframe tied to the chart's interval, turns them
 * into extreme levels and draws them with the user's per-timeframe line styles. The fetched levels
 * are cached in _extremes, so style changes redraw without refetching.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;

namespace BELVEMEX.AI.Lens.Analysis;

internal sealed partial class LensAnalysisViewModel
{
    private async Task RefreshExtremesAsync()
    {
        var request = ++_extremesRequest;
        var generation = _loadGeneration;
        var sources = LastCandleExtremeLevels.SourcesForChart(_chart.Interval);
        // The overlay clears when it is switched off, when the chart interval has no source
        // timeframes, or when there is no symbol yet.
        if (!ShowLastCandleExtremes || sources.Count == 0 || _chart.Symbol.Length == 0)
        {
            _extremes = [];
            await SendAsync(ExtremesScripts());
            return;
        }

        var levels = new List<LastCandleExtremeLevel>();
        foreach (var interval in sources)
        {
            // Timeframes are fetched one after another, three recent candles each, and the
            // counters are rechecked after every await so a superseded run stops without drawing.
            // A timeframe whose fetch failed is skipped and the others still draw.
            var series = await FetchAsync(() => _fetcher.GetRecentCandlesAsync(_chart.Symbol, interval, 3));
            if (request != _extremesRequest || generation != _loadGeneration) return;
            if (series is not null)
                levels.AddRange(LastCandleExtremeLevels.FromSeries(
                    LastCandleExtremeLevels.NameOf(interval), series, _time.GetUtcNow()));
        }

        // The cache is replaced only after all sources are fetched, so an abandoned run leaves the
        // previous levels in place.
        _extremes = levels;
        await SendAsync(ExtremesScripts());
    }

    private IReadOnlyList<string> ExtremesScripts() =>
        ShowLastCandleExtremes && _extremes.Count > 0
            ? [IctChartScripts.DrawLastCandleExtremes(
                IctOverlayJson.SerializeLastCandleExtremesToJson(_extremes, _lastCandle.ToStyles()))]
            : [IctChartScripts.ClearLastCandleExtremes()];
}
