namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum OptionScanSort
{
    ReturnOnRisk,
    Probability,
    ExpectedValue,
    MaxProfit,
    LeggingCost,

    /// <summary>The structure's nearest leg's days-to-expiry, fewest first — "نزدیک‌ترین
    /// سررسید". A stable option-model property, not runtime state.</summary>
    NearestExpiry,

    /// <summary>Profit/USD at the trader's target price, where one is set — the
    /// effective Custom target itself, or the dominant directional mode's canonical target
    /// (Off touches no directional geometry); falls back to the highest breakeven-touch
    /// probability only where no target geometry is defined (nondirectional modes) or the
    /// directional target could not be priced at all.</summary>
    ProfitAtTarget,

    /// <summary>Secondary rank for the derived Range tab — downside (then upside)
    /// wing width, transaction cost, the larger-premium leg, and the nearer nominal expiry
    /// decide first, before ResultId's credit-first tie-break reaches the budget axis.
    /// When Range is the selected primary tab, <c>IssuancePlanner.ScanRanked</c> applies this
    /// as the primary key instead of whatever <c>ScanOptions.Sort</c> holds.</summary>
    RangeResult
}
