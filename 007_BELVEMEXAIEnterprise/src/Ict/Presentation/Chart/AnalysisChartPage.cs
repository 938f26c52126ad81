namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Chart
{
    /// <summary>
    /// The identity-analysis chart. The page hooks that draw order/position lines are swapped for no-ops,
    /// because this page has no trading.
    /// </summary>
    public static partial class AnalysisChartPage
    {
        // No trading here, so the order/position mouse paths are dead. The stand-ins keep the shared chart's
        // empty-state branches (singlePositionLine() === null) safe.
        public const string NoTradingStandIns =
            "// BELVEMEX Lens has no order, position or price-line code. The shared chart\r\n" +
            "        // calls these from its mouse handlers and context menu; on this page there is never a line to find.\r\n" +
            "        function hitTestDraggableLine() { return null; }\r\n" +
            "        function hitTestActionLine() { return null; }\r\n" +
            "        function startPriceLineDrag() { }\r\n" +
            "        function showPriceLineActions() { }\r\n" +
            "        function singlePositionLine() { return null; }";
    }
}
