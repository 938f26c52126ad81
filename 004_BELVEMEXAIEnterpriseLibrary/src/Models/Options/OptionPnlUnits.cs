namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// واحدهای نمایش سود میز کار آپشن. سلولی که در واحد مقصد معلوم نیست (مخرج صفر یا ناشناخته)
/// <c>null</c> می‌شود.
/// </summary>
public static class OptionPnlUnits
{
    /// <summary>
    /// مخرج واحدهای نسبی: برای درصد از هزینه <c>|NetEntryCost|</c> (و <c>null</c> وقتی صفر است)،
    /// برای درصد از بیشینهٔ ریسک <c>MaxLoss</c>، و برای بقیهٔ واحدها <c>null</c>.
    /// </summary>
    public static decimal? BaseOf(OptionPnlUnit unit, OptionWorkspaceMetrics metrics)
        => unit switch
        {
            OptionPnlUnit.PercentOfCost => metrics.NetEntryCost != 0 ? Math.Abs(metrics.NetEntryCost) : null,
            OptionPnlUnit.PercentOfMaxRisk => metrics.MaxLoss,
            _ => null,
        };

    /// <summary>
    /// سود USD خام را به واحد <paramref name="unit"/> تبدیل می‌کند (گرد به دو رقم اعشار)؛ <c>null</c> وقتی
    /// مقدار مقصد نامعلوم است (واحد قرارداد با <paramref name="contractValue"/> تهی، یا واحد نسبی با مخرج
    /// صفر/ناشناخته).
    /// </summary>
    public static decimal? ToUnit(decimal pnl, OptionPnlUnit unit, OptionWorkspaceMetrics metrics, decimal? contractValue = null)
    {
        ArgumentNullException.ThrowIfNull(metrics);
        switch (unit)
        {
            case OptionPnlUnit.Usd:
                return Math.Round(pnl, 2, MidpointRounding.AwayFromZero);
            case OptionPnlUnit.ContractValue:
                // This unit ignores pnl and shows the cell's contract value. A cell without one
                // yields null.
                return contractValue is { } value ? Math.Round(value, 2, MidpointRounding.AwayFromZero) : null;
            case OptionPnlUnit.PercentOfCost:
            {
                decimal? baseOf = BaseOf(unit, metrics);
                // BaseOf already returns the absolute cost, so the sign of the percentage follows
                // pnl. For example, pnl -25 on cost 200 gives -12.5.
                return baseOf is { } b && b > 0
                    ? Math.Round(pnl / b * 100m, 2, MidpointRounding.AwayFromZero)
                    : null;
            }

            case OptionPnlUnit.PercentOfMaxRisk:
            {
                // MaxLoss is used as stored. A null, zero or negative value gives null instead of
                // a flipped or infinite percentage.
                decimal? baseOf = metrics.MaxLoss;
                return baseOf is { } b && b > 0
                    ? Math.Round(pnl / b * 100m, 2, MidpointRounding.AwayFromZero)
                    : null;
            }

            default:
                // Unlike BaseOf, which returns null for other units, an unknown unit here throws.
                throw new ArgumentOutOfRangeException(nameof(unit), unit, "واحد نمایش ناشناخته.");
        }
    }
}
