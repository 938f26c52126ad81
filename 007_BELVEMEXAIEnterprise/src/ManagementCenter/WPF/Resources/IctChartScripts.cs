/*
 * Builds JavaScript call statements as strings for the chart page. Each method wraps its argument
 * in a call to the JavaScript function of the same name and ends it with a semicolon. JSON
 * arguments are inserted verbatim, with no escaping or validation, so callers must pass
 * well-formed JSON. Boolean arguments become lowercase JavaScript literals. The class holds no
 * state and runs no scripts itself.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Resources
{
    /// <summary>
    /// Pure JavaScript string builders for the ICT chart bridge.
    /// </summary>
    public static class IctChartScripts
    {
        /// <summary>
        /// The JSON text is spliced in as is, so "{...}" gives "updateCandle({...});". A null
        /// argument interpolates as empty and gives "updateCandle();".
        /// </summary>
        public static string UpdateCandle(string candleJson)    => $"updateCandle({candleJson});";
        public static string PrependHistory(string candlesJson) => $"prependHistory({candlesJson});";
        public static string SetNoMoreHistory()                  => "setNoMoreHistory();";
        /// <summary>
        /// The page function always receives the fixed string argument 'csharp' from this builder.
        /// </summary>
        public static string AbortHistoryLoad()                  => "abortHistoryLoad('csharp');";

        /// <summary>
        /// The ternary emits true or false directly, because bool.ToString() yields "True" or
        /// "False", and JavaScript would not read those as boolean literals.
        /// </summary>
        public static string SetAllOverlaysHidden(bool hidden)  => $"setAllOverlaysHidden({(hidden ? "true" : "false")});";

        public static string DrawGaps(string gapsJson)           => $"drawGaps({gapsJson});";
        /// <summary>
        /// Some clear builders pass a literal true and others pass no argument. The page script
        /// decides what that argument means, so keep each one as it is.
        /// </summary>
        public static string ClearGaps()                         => "clearGaps(true);";
        /// <summary>
        /// ToString().ToLower() turns "True" or "False" into the JavaScript literals true or false.
        /// It reaches the same result as the ternary in SetAllOverlaysHidden.
        /// </summary>
        public static string SetGapProjections(bool showProjections) => $"setGapProjections({showProjections.ToString().ToLower()});";

        public static string UpdateFvgStyles(string settingsJson) => $"updateFvgStyles({settingsJson});";
        public static string UpdateFvgFilter(bool showAll)        => $"updateFvgFilter({showAll.ToString().ToLower()});";

        public static string DrawMarketStructure(string pointsJson) => $"drawMarketStructure({pointsJson});";
        public static string ClearMarketStructure()                 => "clearMarketStructure();";

        public static string DrawTrendlines(string trendlinesJson) => $"drawTrendlines({trendlinesJson});";
        public static string ClearTrendlines()                     => "clearTrendlines();";

        public static string DrawBOS(string bosJson) => $"drawBOS({bosJson});";
        public static string ClearBOS()              => "clearBOS();";

        public static string UpdateTrendlineSettings(string settingsJson) => $"updateTrendlineSettings({settingsJson});";

        public static string DrawZigZag(string zigZagJson) => $"drawZigZag({zigZagJson});";
        public static string ClearZigZag()                 => "clearZigZag();";

        public static string DrawOrderBlocks(string orderBlocksJson) => $"drawOrderBlocks({orderBlocksJson});";
        public static string ClearOrderBlocks()                      => "clearOrderBlocks(true);";
        public static string UpdateOrderBlockSettings(string settingsJson) => $"updateOrderBlockSettings({settingsJson});";
        public static string UpdateOrderBlockFilter(bool showAll)    => $"updateOrderBlockFilter({showAll.ToString().ToLower()});";

        /// <summary>Higher-timeframe order blocks projected onto the current chart (Market Structure → OrderBlock MTF).</summary>
        public static string DrawMtfOrderBlocks(string orderBlocksJson) => $"drawMtfOrderBlocks({orderBlocksJson});";
        /// <summary>
        /// Like ClearOrderBlocks, this passes a literal true to the page function.
        /// </summary>
        public static string ClearMtfOrderBlocks()                      => "clearMtfOrderBlocks(true);";

        public static string DrawMss(string mssJson) => $"drawMss({mssJson});";
        public static string ClearMss()              => "clearMss();";

        public static string DrawPremiumDiscount(string premiumDiscountJson) => $"drawPremiumDiscount({premiumDiscountJson});";
        public static string ClearPremiumDiscount()                         => "clearPremiumDiscount();";

        public static string UpdateSessionSettings(string settingsJson) => $"updateSessionSettings({settingsJson});";

        public static string DrawLastCandleExtremes(string levelsJson) => $"drawLastCandleExtremes({levelsJson});";
        /// <summary>
        /// Passes a literal true, matching the other clear builders that take an argument.
        /// </summary>
        public static string ClearLastCandleExtremes() => "clearLastCandleExtremes(true);";
    }
}
