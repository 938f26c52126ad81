namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// A strategy's own directional lean, derived from its structure (never configured as a Radar
/// setting) — used to filter a per-goal catalog selection down to the trader's chosen trend
/// direction, see <c>OptionStrategyCatalog.ForGoalAndFamilies</c>.
/// </summary>
public enum OptionStrategyOutlook
{
    /// <summary>
    /// Bullish is the zero value, so an unset outlook reads as bullish.
    /// </summary>
    Bullish,
    Bearish,
    Neutral,
    Volatile
}
