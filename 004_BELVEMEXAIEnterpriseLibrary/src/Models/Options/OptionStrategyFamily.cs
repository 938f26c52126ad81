namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum OptionStrategyFamily
{
    /// <summary>Custom: one free-standing, independently-searchable call/put per
    /// query, in any combination of long/short per model — unlike
    /// <see cref="OptionStrategyFamily.Vertical"/>/<see cref="OptionStrategyFamily.Volatility"/>,
    /// which always build a pair/straddle as one indivisible unit even when each leg could
    /// otherwise be searched on its own.</summary>
    Single,
    /// <summary>
    /// Vertical and Volatility build their legs as one unit, unlike Single.
    /// </summary>
    Vertical,
    Volatility,
    Wing,
    Calendar,
    Combo
}
