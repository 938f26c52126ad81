using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// بخش محاسبات پریمیوم و دیسکانت (Premium and Discount Zones)
/// </summary>
public static partial class TechnicalIndicators
{
    /// <summary>
    /// محاسبه ناحیه پریمیوم و دیسکانت بازار (Premium and Discount)
    /// با استفاده از آخرین بازوهای فعال مخالف یکدیگر در ساختار بازار
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="strength">قدرت شناسایی ساختار بازار (پیشفرض: 5)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>نتیجه محاسبات پریمیوم و دیسکانت یا null در صورت عدم کفایت داده</returns>
    public static PremiumDiscountResult? CalculatePremiumDiscount(IReadOnlyList<CandleDto> candles, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        // The same minimum as structure detection; with too few candles no swings can exist.
        if (candles.Count < (2 * strength) + 1)
        {
            return null;
        }

        // شناسایی نقاط ساختاری بازار
        var structurePoints = DetectMarketStructure(candles, strength, deviationPercent);
        if (structurePoints.Count < 2)
        {
            return null;
        }

        MarketStructurePoint? lastHigh = null;
        MarketStructurePoint? lastLow = null;

        // جستجو در فعال‌ترین نقاط ساختاری از آخرین به ابتدا
        for (int i = structurePoints.Count - 1; i >= 0; i--)
        {
            if (lastHigh == null && structurePoints[i].Type == SwingType.High)
            {
                lastHigh = structurePoints[i];
            }

            if (lastLow == null && structurePoints[i].Type == SwingType.Low)
            {
                lastLow = structurePoints[i];
            }

            if (lastHigh != null && lastLow != null)
            {
                break;
            }
        }

        if (lastHigh == null || lastLow == null)
        {
            return null;
        }

        decimal highPrice = lastHigh.Value.Price;
        decimal lowPrice = lastLow.Value.Price;
        // The equilibrium is the midpoint. Example: high 110 and low 90 give 100, regardless of
        // which came first.
        decimal equilibrium = (highPrice + lowPrice) / 2m;

        return new PremiumDiscountResult
        {
            HighPrice = highPrice,
            LowPrice = lowPrice,
            Equilibrium = equilibrium,
            HighTime = lastHigh.Value.Time,
            LowTime = lastLow.Value.Time,
            HighCandleIndex = lastHigh.Value.CandleIndex,
            LowCandleIndex = lastLow.Value.CandleIndex
        };
    }
}
