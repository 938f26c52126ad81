/*
 * Validates a typed candle index against the relevant series and shows that candle's order-block
 * or MSS debug text through the injected text window. The order-block inspector reads the chart's
 * own candles with the service's current swing strength and deviation and the order-block
 * settings. The MSS inspector reads the series last stored for the MSS overlay, so it only has
 * data after a refresh has filled it.
 */
namespace BELVEMEX.AI.Lens.Analysis;

internal sealed partial class LensAnalysisViewModel
{
    // Text-only diagnostics: both inspectors post their text through the shell's window.
    private void DiagnoseOrderBlock()
    {
        // Parsing uses the invariant culture. A non-number, a negative value or an index past the
        // end all lead to the error message; with 50 candles, valid indexes are 0 to 49.
        if (!int.TryParse(DebugCandleIndex, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var index)
            || index < 0 || index >= _chart.Candles.Count)
        {
            _showText("بررسی اردر بلاک", $"شمارهٔ کندل باید بین 0 و {_chart.Candles.Count - 1} باشد.");
            return;
        }

        // Strength and deviation are read from the shared service, the same source LocalScripts
        // uses, so the text matches what the chart draws.
        var info = BELVEMEX.AI.Enterprise.Library.Services.TechnicalIndicators.GetOrderBlockDebugInfo(_chart.Candles, index,
            BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.Current,
            OrderBlockSettings.RequireFreshFVG, OrderBlockSettings.RequireBOS,
            OrderBlockSettings.RequireColorPolarity, OrderBlockSettings.ConsumptionType,
            BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services.SwingStrengthService.DeviationPercent);
        _showText($"بررسی اردر بلاک، کندل {index}", info.Trim());
    }

    private void DiagnoseMss()
    {
        // The range check uses _mssCandles, which RefreshMssAsync replaces, so the valid indexes
        // follow the MSS timeframe's series, not the chart's.
        if (!int.TryParse(DebugMssCandleIndex, System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var index)
            || index < 0 || index >= _mssCandles.Count)
        {
            _showText("بررسی MSS", $"شمارهٔ کندل باید بین 0 و {_mssCandles.Count - 1} باشد.");
            return;
        }

        var info = BELVEMEX.AI.Enterprise.Library.Services.TechnicalIndicators.GetMssDebugInfo(_mssCandles, index);
        _showText($"بررسی MSS، کندل {index}", info.Trim());
    }

}
