using System;
using System.Collections.Generic;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>تصویرِ یک نوبتِ نظارت: همۀ جفت‌های بازار در یک نگاه.</summary>
public sealed record TsetmcOptionSnapshot
{
    /// <summary>لحظه مشاهده، همیشه UTC، یکسان برای همۀ جفت‌های یک نوبت.</summary>
    public required DateTime ObservedAtUtc { get; init; }

    /// <summary>جفت‌های سالم.</summary>
    public required IReadOnlyList<TsetmcOptionPair> Pairs { get; init; }

    /// <summary>ردیف‌هایی که خوانده نشدند و حذف شدند.</summary>
    public IReadOnlyList<TsetmcSkippedRow> Skipped { get; init; } = [];

    /// <summary>فعالیتِ این نوبت، جمع تعداد معاملاتِ همۀ جفت‌های سالم.</summary>
    public decimal TotalTradeCount => Pairs.Sum(static p => p.Call.TradeCount + p.Put.TradeCount);

    /// <summary>هر دارایی پایه یک‌بار، با تعداد جفت‌ها و سررسیدهایش.</summary>
    public IReadOnlyList<TsetmcUnderlying> Underlyings() =>
        Pairs
            .GroupBy(static p => p.UnderlyingInsCode, StringComparer.Ordinal)
            .Select(static g => new TsetmcUnderlying(
                InsCode: g.Key,
                Name: g.First().UnderlyingName,
                PairCount: g.Count(),
                Expiries: g.Select(static p => p.ExpiryDate).Distinct().Order().ToList(),
                LastPrice: g.First().UnderlyingPrice))
            .OrderBy(static u => u.Name, StringComparer.Ordinal)
            .ThenBy(static u => u.InsCode, StringComparer.Ordinal)
            .ToList();

    /// <summary>جفت‌های یک دارایی پایه، به ترتیب سررسید و اعمال.</summary>
    public IReadOnlyList<TsetmcOptionPair> PairsOf(string underlyingInsCode) =>
        Pairs
            .Where(p => string.Equals(p.UnderlyingInsCode, underlyingInsCode, StringComparison.Ordinal))
            .OrderBy(static p => p.ExpiryDate)
            .ThenBy(static p => p.Strike)
            .ToList();
}
