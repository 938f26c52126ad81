/*
 * Builds default Iran option scan criteria: spread capped at 25 percent, no legging-cost limit,
 * and a quantity of contracts times contract size.
 */
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>پیش‌فرض‌های پویش ترکیب‌های آپشن بورس ایران.</summary>
public static class TsetmcScanDefaults
{
    public const decimal MaxSpreadPercent = 25m;
    public const decimal Contracts = 1m;

    /// <summary>
    /// A contract size of zero or less counts as 1, so Criteria(0) gives Quantity 1 and
    /// Criteria(1000, 2) gives 2000.
    /// </summary>
    public static OptionScanCriteria Criteria(decimal contractSize, decimal contracts = Contracts)
        => new()
        {
            MaxSpreadPercent = MaxSpreadPercent,
            MaxLeggingCostUsd = null,
            Quantity = contracts * (contractSize > 0 ? contractSize : 1),
        };
}
