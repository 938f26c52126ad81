namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// A range-bet hedger's directional view of where the underlying ends up — Radar's
/// "راهبرد دامنه‌ای" goal (see <see cref="OptionStrategyFamily.Wing"/>,
/// <see cref="OptionStrategyFamily.Vertical"/>'s bear/bull spreads). Separate from
/// <see cref="RadarOutlook"/>, which describes a view on the underlying's own directional
/// path; this describes how close to the current price the structure needs to keep it (or how
/// far it needs to move) to profit.
/// </summary>
public enum OptionRangeView
{
    /// <summary>View: the underlying stays close to its current price at expiry.</summary>
    StayInside,

    /// <summary>View: the underlying moves meaningfully higher than its current price at expiry.</summary>
    MoveUp,

    /// <summary>View: the underlying moves meaningfully lower than its current price at expiry.</summary>
    MoveDown,

    /// <summary>View: the underlying moves meaningfully in either direction (well clear of both edges at once).</summary>
    MoveEitherWay
}
