/*
 * Holds, in a fixed order, the HTML comment marker strings for the chart page's main app module
 * scripts, as one part of a partial static class.
 */
namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Chart;

public static partial class ChartPageTemplate
{
    /// <summary>
    /// Eight markers, one per chart script, kept read-only in the order written.
    /// </summary>
    public static readonly IReadOnlyList<string> MainAppModuleScripts =
    [
        "<!-- OPEN_INTEREST_CHART_SCRIPT -->",
        "<!-- FUNDING_CHART_SCRIPT -->",
        "<!-- LIQUIDATION_CHART_SCRIPT -->",
        "<!-- ORDER_FLOW_CHART_SCRIPT -->",
        "<!-- ORDER_BOOK_CHART_SCRIPT -->",
        "<!-- SPOT_PERP_CHART_SCRIPT -->",
        "<!-- DERIVATIVES_CHART_COMMIT_SCRIPT -->",
        "<!-- POSITION_LINES_CHART_SCRIPT -->",
    ];
}
