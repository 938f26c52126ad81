namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// نتیجه تحلیل Premium/Discount Zone
/// حالت‌های Premium/Discount را با توجه به سطوح Fib 50 شناسایی می‌کند
/// عمدتاً برای Order Block analysis استفاده می‌شود
/// </summary>
public class PremiumDiscountResult
{
    /// <summary>
    /// سطح قیمت بالای محدوده
    /// </summary>
    public decimal HighPrice { get; init; }

    /// <summary>
    /// سطح قیمت پایین محدوده
    /// </summary>
    public decimal LowPrice { get; init; }

    /// <summary>
    /// نقطه تعادل (میانگین قیمت‌های بالا و پایین)
    /// Premium Zone: قیمت > Equilibrium
    /// Discount Zone: قیمت &lt; Equilibrium
    /// </summary>
    public decimal Equilibrium { get; init; }

    /// <summary>
    /// زمان سقف (Unix timestamp)
    /// </summary>
    public long HighTime { get; init; }

    /// <summary>
    /// زمان کف (Unix timestamp)
    /// </summary>
    public long LowTime { get; init; }

    /// <summary>
    /// اندیکس شمع سقف
    /// </summary>
    public int HighCandleIndex { get; init; }

    /// <summary>
    /// اندیکس شمع کف
    /// </summary>
    public int LowCandleIndex { get; init; }

    /// <summary>
    /// محاسبه طول محدوده (High - Low)
    /// </summary>
    public decimal Range => HighPrice - LowPrice;

    /// <summary>
    /// Equilibrium is printed as stored and is not recomputed here, so it can disagree with the
    /// midpoint of HighPrice and LowPrice. Range is derived on each call, for example High 120 and
    /// Low 100 give Range 20.
    /// </summary>
    public override string ToString()
    {
        // N2 formatting follows the current culture, so the separators change with the thread
        // culture. It also rounds to two decimals, which hides finer tick sizes.
        return $"Premium/Discount | High: {HighPrice:N2} | Low: {LowPrice:N2} | EQ: {Equilibrium:N2} | Range: {Range:N2}";
    }
}
