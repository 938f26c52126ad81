/*
 * Holds the market's margin coefficients, with exchange defaults, and a check that each lies in
 * its allowed range.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>ضرایب وثیقه بازار</summary>
public sealed record TsetmcMarginRules(decimal A,
                                       decimal B,
                                       decimal RoundingRial,
                                       decimal MaintenanceRatio)
{
    /// <summary>ضرایب پیش‌فرض بورس</summary>
    public static TsetmcMarginRules Exchange { get; } = new(
        A: 0.20m, B: 0.10m, RoundingRial: 10_000m, MaintenanceRatio: 0.70m);

    /// <summary>
    /// `A`, `B` and `MaintenanceRatio` must each fall in (0, 1], and `RoundingRial` must be
    /// positive; the `Exchange` defaults pass.
    /// </summary>
    public bool IsValid => A is > 0 and <= 1 && B is > 0 and <= 1 && RoundingRial > 0 && MaintenanceRatio is > 0 and <= 1;
}
