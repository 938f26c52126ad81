using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// ریسک قطعی هر پای یک استراتژی.
/// «MaxLossUsd» کرانِ سقف-زیانِ همان پاست.
/// «null» یعنی برای این پا کرانی وجود ندارد. «null» هرگز
/// «صفر» نیست: صفر یعنی «کرانی هست و کاملاً محدود».
/// </summary>
public sealed record OptionStrategyRisk(string StrategyId,
                                        string StrategyName,
                                        decimal? MaxLossUsd,
                                        int LegCount,
                                        int LegIndex)
{
    /// <summary>آیا برای این پا کرانِ قطعیِ مثبت ارائه شده است؟</summary>
    public bool IsRiskDefined => MaxLossUsd is { } v && v > 0m;

    /// <summary>
    /// Prints the loss with two decimals in invariant culture, so the text is the same on every
    /// machine; null prints the unbounded label, while zero still prints a number.
    /// </summary>
    public string Describe() =>
        $"{StrategyName} [{StrategyId}] پای {LegIndex}/{LegCount} · حداکثر زیان: " +
        (MaxLossUsd is { } v ? v.ToString("N2", CultureInfo.InvariantCulture) + "$"
                             : "کران\u200cناپذیر");
}
