/*
 * Holds the rate and dividend-yield inputs for option pricing, plus the date the rate was set.
 * Default combines a 0.20 rate with zero yield. IsValid accepts a finite rate strictly between -1
 * and 5, and a finite yield in [0, 1).
 */
using System;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

public sealed record IranOptionPricingSettings(
    double RiskFreeRate,
    double DividendYield,
    DateOnly RateSetOn)
{
    public const double DefaultRiskFreeRate = 0.20;
    public const double DefaultDividendYield = 0.0;
    public static readonly DateOnly DefaultRateSetOn = new(2026, 11, 20);

    public bool PriceEachSide { get; init; }

    /// <summary>
    /// Uses an exact comparison, so even a tiny positive yield counts as dividends included.
    /// </summary>
    public bool DividendsExcluded => DividendYield == 0.0;

    public static IranOptionPricingSettings Default { get; } =
        new(DefaultRiskFreeRate, DefaultDividendYield, DefaultRateSetOn);

    public bool IsValid =>
        double.IsFinite(RiskFreeRate) && RiskFreeRate > -1.0 && RiskFreeRate < 5.0 &&
        double.IsFinite(DividendYield) && DividendYield >= 0.0 && DividendYield < 1.0;
}
