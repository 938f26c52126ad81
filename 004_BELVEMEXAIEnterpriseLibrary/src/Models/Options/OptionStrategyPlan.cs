using System;
using System.Collections.Generic;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// One strategy plan; Strikes and Expiries are supplied separately and are not derived from Legs.
/// </summary>
public sealed record OptionStrategyPlan
{
    public required OptionStrategyDefinition Definition { get; init; }
    public required string Underlying { get; init; }
    public decimal UnderlyingPrice { get; init; }
    public required decimal Quantity { get; init; }
    public required IReadOnlyList<OptionStrategyLeg> Legs { get; init; }
    public required IReadOnlyList<decimal> Strikes { get; init; }
    public required IReadOnlyList<DateOnly> Expiries { get; init; }
    public OptionExecutionPricing Pricing { get; init; }
    /// <summary>
    /// پای دارایی پایه برای ترکیب‌های «آپشن + دارایی پایه».
    /// <c>null</c> یعنی این طرح فقط آپشن است.
    /// </summary>
    public OptionStockLeg Stock { get; init; }
    public IReadOnlyList<string> Problems { get; init; } = [];
    /// <summary>
    /// A plan with fewer or more legs than its definition requires is never executable, even with
    /// no problems listed.
    /// </summary>
    public bool IsExecutable => Problems.Count == 0 && Legs.Count == Definition.LegCount;
    /// <summary>
    /// Takes the first leg's coin only and yields an empty string when there are no legs.
    /// </summary>
    public string SettleCoin => Legs.FirstOrDefault()?.SettleCoin ?? "";
    /// <summary>
    /// True for an empty leg list as well.
    /// </summary>
    public bool IsSingleExpiry => Legs.Select(l => l.Expiry).Distinct().Count() <= 1;

    /// <summary>
    /// روزهای تقویمی تا نزدیک‌ترین سررسید؛ بدون سررسید صفر.
    /// </summary>
    public int DaysToNearestExpiry(DateOnly today) =>
        Expiries.Count == 0 ? 0 : Expiries.Min(e => e.DayNumber) - today.DayNumber;
}
