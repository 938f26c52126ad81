using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// ابزارها و شاخص‌های تکنیکال برای تحلیل کندل‌های بازار ارز دیجیتال
/// طراحی شده به گونه‌ای که در آینده بتوان شاخص‌های دیگر را نیز به آن اضافه کرد
/// </summary>
public static partial class TechnicalIndicators
{
    /// <summary>
    /// رنگ پیش‌فرض برای گپ‌های بدون رنگ‌بندی
    /// </summary>
    private const string DefaultGapColor = "#808080"; // خاکستری

    /// <summary>
    /// رنگ گپ صعودی (سبز)
    /// </summary>
    private const string BullishGapColor = "#00C851";

    /// <summary>
    /// رنگ گپ نزولی (قرمز)
    /// </summary>
    private const string BearishGapColor = "#FF3547";

    /// <summary>
    /// دوره میانگین متحرک برای محاسبه اندازه بدنه پیش‌فرض
    /// </summary>
    private const int DefaultBodyAveragePeriod = 10;

    /// <summary>
    /// قدرت پیش‌فرض شناسایی سقف‌ها و کف‌ها (تعداد کندل قبل و بعد برای تأیید)
    /// </summary>
    private const int DefaultSwingStrength = 5;

    /// <summary>
    /// رنگ اردر بلاک صعودی (سبز)
    /// </summary>
    private const string BullishOrderBlockColor = "#00C851";

    /// <summary>
    /// رنگ اردر بلاک نزولی (قرمز)
    /// </summary>
    private const string BearishOrderBlockColor = "#FF3547";

    /// <summary>
    /// رنگ MSS صعودی (سبز)
    /// </summary>
    private const string BullishMssColor = "#00C851";

    /// <summary>
    /// رنگ MSS نزولی (قرمز)
    /// </summary>
    private const string BearishMssColor = "#FF3547";

    /// <summary>
    /// شناسایی گپ‌های ارزش منصفانه (Fair Value Gaps) در کندل‌های بازار
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار که باید تحلیل شوند</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی سبز/قرمز برای گپ‌ها (پیش‌فرض: false)</param>
    /// <returns>لیست گپ‌های شناسایی شده</returns>
    /// <exception cref="ArgumentNullException">در صورت null بودن ورودی</exception>
    /// <remarks>
    /// گپ ارزش منصفانه یک الگوی شمعی سه کندلی است که نشان‌دهنده عدم توازن قیمتی می‌باشد.
    /// 
    /// ساختار گپ صعودی (Bullish FVG):
    /// - کندل اول: High قیمتی دارد
    /// - کندل دوم: کندل میانی (حرکت قوی)
    /// - کندل سوم: Low آن بالاتر از High کندل اول است
    /// - فضای خالی بین این دو قیمت همان گپ صعودی است
    /// 
    /// ساختار گپ نزولی (Bearish FVG):
    /// - کندل اول: Low قیمتی دارد
    /// - کندل دوم: کندل میانی (حرکت قوی)
    /// - کندل سوم: High آن پایین‌تر از Low کندل اول است
    /// - فضای خالی بین این دو قیمت همان گپ نزولی است
    /// 
    /// این شاخص می‌تواند در آینده بهبود یابد و پارامترهای بیشتری اضافه شود.
    /// </remarks>
    public static List<GapDto> FindFairValueGaps(IEnumerable<CandleDto> candles, bool useColorCoding = false)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var gapsList = new List<GapDto>();
        // Reuses the input when it already supports indexing, so a list is not copied; any other
        // sequence is materialized once because the loop indexes it repeatedly.
        var candleList = candles as IList<CandleDto> ?? candles.ToList();

        // نیاز به حداقل 3 کندل برای شناسایی گپ
        if (candleList.Count < 3)
        {
            // Fewer than three candles cannot form the previous/middle/next triple, so an empty
            // list is returned rather than an error.
            return gapsList;
        }

        // پیمایش کندل‌ها (از دومین تا قبل از آخرین)
        for (int i = 1; i < candleList.Count - 1; i++)
        {
            var previousCandle = candleList[i - 1]; // کندل قبلی
            var currentCandle = candleList[i];      // کندل فعلی (نقطه شروع گپ)
            var nextCandle = candleList[i + 1];     // کندل بعدی

            // بررسی گپ صعودی (Bullish FVG)
            // شرط: Low کندل بعدی > High کندل قبلی
            if (nextCandle.Low > previousCandle.High)
            {
                // Bullish and bearish are exclusive per triple because of the else-if; a triple
                // can yield at most one gap.
                var gap = GapDto.CreateBullish(
                    startTime: currentCandle.Time,
                    bottomPrice: previousCandle.High,  // High کندل قبلی
                    topPrice: nextCandle.Low,           // Low کندل بعدی
                    color: useColorCoding ? BullishGapColor : DefaultGapColor,
                    isMitigated: false);

                gapsList.Add(gap);
            }
            // بررسی گپ نزولی (Bearish FVG)
            // شرط: High کندل بعدی < Low کندل قبلی
            else if (nextCandle.High < previousCandle.Low)
            {
                var gap = GapDto.CreateBearish(
                    startTime: currentCandle.Time,
                    topPrice: previousCandle.Low,      // Low کندل قبلی
                    bottomPrice: nextCandle.High,      // High کندل بعدی
                    color: useColorCoding ? BearishGapColor : DefaultGapColor,
                    isMitigated: false);

                gapsList.Add(gap);
            }
        }

        return gapsList;
    }

    /// <summary>
    /// شناسایی گپ‌های ارزش منصفانه با فیلتر حداقل اندازه
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="minimumGapSize">حداقل اندازه گپ قابل قبول</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌هایی که اندازه آنها حداقل برابر با حد آستانه است</returns>
    /// <remarks>
    /// این متد برای حذف گپ‌های کوچک و نامعنادار استفاده می‌شود.
    /// اندازه گپ با فرمول |TopPrice - BottomPrice| محاسبه می‌شود.
    /// </remarks>
    public static List<GapDto> FindFairValueGaps(IEnumerable<CandleDto> candles, decimal minimumGapSize, bool useColorCoding = false)
    {
        // Size filtering happens after detection, so the threshold is inclusive: a gap exactly
        // equal to minimumGapSize is kept.
        var allGaps = FindFairValueGaps(candles, useColorCoding);
        return allGaps.Where(g => g.GetSize() >= minimumGapSize).ToList();
    }

    /// <summary>
    /// شناسایی گپ‌های ارزش منصفانه با فیلتر درصدی نسبت به قیمت متوسط
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="minimumGapPercent">حداقل درصد گپ قابل قبول</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌هایی که درصد آنها حداقل برابر با حد آستانه است</returns>
    /// <remarks>
    /// قیمت متوسط هر کندل: (Open + Close) / 2
    /// 
    /// مثال: برای بیت‌کوین با قیمت 40,000 دلار و حد آستانه 0.5%:
    /// - گپ‌های بزرگتر از 200 دلار نمایش داده می‌شوند
    /// - گپ‌های کوچکتر از 200 دلار حذف می‌شوند
    /// </remarks>
    public static List<GapDto> FindFairValueGapsWithPercentFilter(IEnumerable<CandleDto> candles, decimal minimumGapPercent, bool useColorCoding = false)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var gapsList = new List<GapDto>();
        var candleList = candles as IList<CandleDto> ?? candles.ToList();

        if (candleList.Count < 3)
        {
            return gapsList;
        }

        for (int i = 1; i < candleList.Count - 1; i++)
        {
            var previousCandle = candleList[i - 1];
            var currentCandle = candleList[i];
            var nextCandle = candleList[i + 1];

            // محاسبه قیمت متوسط کندل میانی برای محاسبه درصد
            decimal averagePrice = (currentCandle.Open + currentCandle.Close) / 2m;
            // The threshold is relative to the middle candle's open/close midpoint. Example: open
            // 39,800, close 40,200, percent 0.5 gives average 40,000 and minimum gap 200.
            decimal minimumAllowedGap = averagePrice * (minimumGapPercent / 100m);

            // بررسی گپ صعودی (Bullish FVG)
            if (nextCandle.Low > previousCandle.High)
            {
                // Gap size is computed directly rather than through GetSize so it matches the
                // bullish bounds used below.
                decimal actualGapSize = nextCandle.Low - previousCandle.High;

                // فقط اگر گپ به اندازه کافی بزرگ باشد اضافه می‌شود
                if (actualGapSize >= minimumAllowedGap)
                {
                    var gap = GapDto.CreateBullish(
                        startTime: currentCandle.Time,
                        bottomPrice: previousCandle.High,
                        topPrice: nextCandle.Low,
                        color: useColorCoding ? BullishGapColor : DefaultGapColor,
                        isMitigated: false);

                    gapsList.Add(gap);
                }
            }
            // بررسی گپ نزولی (Bearish FVG)
            else if (nextCandle.High < previousCandle.Low)
            {
                decimal actualGapSize = previousCandle.Low - nextCandle.High;

                // فقط اگر گپ به اندازه کافی بزرگ باشد اضافه می‌شود
                if (actualGapSize >= minimumAllowedGap)
                {
                    var gap = GapDto.CreateBearish(
                        startTime: currentCandle.Time,
                        topPrice: previousCandle.Low,
                        bottomPrice: nextCandle.High,
                        color: useColorCoding ? BearishGapColor : DefaultGapColor,
                        isMitigated: false);

                    gapsList.Add(gap);
                }
            }
        }

        return gapsList;
    }

    /// <summary>
    /// شناسایی گپ‌های ارزش منصفانه با فیلتر بدنه کندل میانی
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="bodyMultiplier">ضریب بزرگ بودن بدنه کندل نسبت به متوسط</param>
    /// <param name="averagePeriod">دوره محاسبه متوسط بدنه کندل‌ها</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌هایی که کندل میانی آنها بدنه بزرگی دارد</returns>
    /// <remarks>
    /// بدنه کندل: |Close - Open|
    /// میانگین بدنه: مجموع بدنه کندل‌های قبلی / تعداد
    /// شرط: بدنه کندل میانی >= میانگین بدنه × ضریب
    /// 
    /// مثال: اگر ضریب = 1.2 و میانگین بدنه کندل‌ها = 100
    /// فقط گپ‌هایی که کندل میانی آنها بدنه >= 120 دارند نمایش داده می‌شوند.
    /// 
    /// این روش برای شناسایی گپ‌های ناشی از حرکت قوی بازار مناسب است.
    /// </remarks>
    public static List<GapDto> FindFairValueGapsWithBodyFilter(IEnumerable<CandleDto> candles, decimal bodyMultiplier = 1.0m, int averagePeriod = DefaultBodyAveragePeriod, bool useColorCoding = true)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (averagePeriod < 1)
        {
            // A period below one would make the average window empty, so it falls back to the
            // default of 10 instead of failing.
            averagePeriod = DefaultBodyAveragePeriod;
        }

        var gapsList = new List<GapDto>();
        var candleList = candles as IList<CandleDto> ?? candles.ToList();

        if (candleList.Count < 3)
        {
            return gapsList;
        }

        for (int i = 1; i < candleList.Count - 1; i++)
        {
            var previousCandle = candleList[i - 1];
            var currentCandle = candleList[i];
            var nextCandle = candleList[i + 1];

            // محاسبه بدنه کندل میانی
            decimal middleCandleBody = Math.Abs(currentCandle.Close - currentCandle.Open);

            // محاسبه میانگین بدنه کندل‌های قبلی
            decimal averageBodySize = CalculateAverageBodySize(candleList, i, averagePeriod);

            // بررسی اینکه بدنه کندل میانی حداقل برابر با ضریب ضربدر میانگین باشد
            bool hasLargeBody = middleCandleBody >= averageBodySize * bodyMultiplier;

            // بررسی گپ صعودی (Bullish FVG)
            if (nextCandle.Low > previousCandle.High)
            {
                if (hasLargeBody)
                {
                    var gap = GapDto.CreateBullish(
                        startTime: currentCandle.Time,
                        bottomPrice: previousCandle.High,
                        topPrice: nextCandle.Low,
                        color: useColorCoding ? BullishGapColor : DefaultGapColor,
                        isMitigated: false);

                    gapsList.Add(gap);
                }
            }
            // بررسی گپ نزولی (Bearish FVG)
            else if (nextCandle.High < previousCandle.Low)
            {
                if (hasLargeBody)
                {
                    var gap = GapDto.CreateBearish(
                        startTime: currentCandle.Time,
                        topPrice: previousCandle.Low,
                        bottomPrice: nextCandle.High,
                        color: useColorCoding ? BearishGapColor : DefaultGapColor,
                        isMitigated: false);

                    gapsList.Add(gap);
                }
            }
        }

        return gapsList;
    }

    /// <summary>
    /// محاسبه میانگین اندازه بدنه کندل‌ها
    /// </summary>
    private static decimal CalculateAverageBodySize(IList<CandleDto> candles, int currentIndex, int period)
    {
        // محاسبه شروع و پایان بازه برای میانگین
        int startIndex = Math.Max(0, currentIndex - period);
        // Near the start of the series the window is shorter than period. Example: currentIndex 3
        // with period 10 gives startIndex 0 and count 3.
        int count = currentIndex - startIndex;

        // Only reachable when currentIndex is 0; callers start at index 1, so this branch does not
        // fire from the body filter.
        if (count == 0)
        {
            // اگر هیچ کندل قبلی وجود نداشته باشد، از نزدیک به صفر استفاده می‌کنیم
            return 0.0001m;
        }

        decimal sum = 0m;
        for (int i = startIndex; i < currentIndex; i++)
        {
            sum += Math.Abs(candles[i].Close - candles[i].Open);
        }

        // Divides by the actual number of candles in the window, not by period, so a short early
        // window is not underweighted.
        return sum / count;
    }

    /// <summary>
    /// شناسایی گپ‌های صعودی (Bullish Gaps) - فیلترشده برای نمایش فقط گپ‌های سبز
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌های صعودی</returns>
    public static List<GapDto> FindBullishFairValueGaps(IEnumerable<CandleDto> candles, bool useColorCoding = false)
    {
        return FindFairValueGaps(candles, useColorCoding)
            .Where(g => g.Type == GapType.Bullish)
            .ToList();
    }

    /// <summary>
    /// شناسایی گپ‌های نزولی (Bearish Gaps) - فیلترشده برای نمایش فقط گپ‌های قرمز
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌های نزولی</returns>
    public static List<GapDto> FindBearishFairValueGaps(IEnumerable<CandleDto> candles, bool useColorCoding = false)
    {
        return FindFairValueGaps(candles, useColorCoding)
            .Where(g => g.Type == GapType.Bearish)
            .ToList();
    }

    /// <summary>
    /// بررسی اینکه آیا یک گپ مصرف‌شده (Mitigated) است یا خیر
    /// </summary>
    /// <param name="gap">گپ مورد بررسی</param>
    /// <param name="subsequentCandles">کندل‌های بعد از گپ</param>
    /// <returns>True اگر قیمت گپ را پر کرده باشد</returns>
    /// <remarks>
    /// یک گپ زمانی مصرف‌شده در نظر گرفته می‌شود که:
    /// - برای گپ صعودی: Low قیمت به BottomPrice یا پایین‌تر برسد
    /// - برای گپ نزولی: High قیمت به TopPrice یا بالاتر برسد
    /// </remarks>
    public static bool IsGapMitigated(GapDto gap, IEnumerable<CandleDto> subsequentCandles)
    {
        // Only the candle list is null-checked; the gap is a value type, as HasValue/.Value on
        // GapDto? show elsewhere.
        ArgumentNullException.ThrowIfNull(subsequentCandles);

        foreach (var candle in subsequentCandles)
        {
            // بررسی فقط کندل‌هایی که بعد از شروع گپ هستند
            if (candle.Time <= gap.StartTime)
            {
                continue;
            }

            if (gap.Type == GapType.Bullish)
            {
                // برای گپ صعودی: آیا قیمت به پایین گپ رسیده است؟
                if (candle.Low <= gap.BottomPrice)
                {
                    // Bullish gaps count as mitigated only when price reaches the bottom edge, not
                    // on a partial entry into the gap.
                    return true;
                }
            }
            else // GapType.Bearish
            {
                // برای گپ نزولی: آیا قیمت به بالای گپ رسیده است؟
                if (candle.High >= gap.TopPrice)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// فیلتر کردن گپ‌های مصرف‌نشده (Unmitigated Gaps)
    /// </summary>
    /// <param name="gaps">لیست گپ‌ها</param>
    /// <param name="allCandles">تمام کندل‌های بازار</param>
    /// <returns>لیست گپ‌هایی که هنوز مصرف نشده‌اند</returns>
    public static List<GapDto> FilterUnmitigatedGaps(IEnumerable<GapDto> gaps, IList<CandleDto> allCandles)
    {
        ArgumentNullException.ThrowIfNull(gaps);
        ArgumentNullException.ThrowIfNull(allCandles);

        // گپ مصرف‌نشده است اگر قیمت هنوز به آن نرسیده باشد
        return gaps.Where(gap => !IsGapMitigated(gap, allCandles)).ToList();
    }

    /// <summary>
    /// محاسبه درصد مصرف گپ (تا چه حد قیمت به داخل گپ نفوذ کرده)
    /// </summary>
    /// <param name="gap">گپ مورد بررسی</param>
    /// <param name="subsequentCandles">کندل‌های بعد از گپ</param>
    /// <returns>درصد مصرف از 0 تا 100</returns>
    /// <remarks>
    /// این متد نشان می‌دهد که قیمت تا چه عمقی به داخل گپ نفوذ کرده است:
    /// - 0% یعنی قیمت هنوز به گپ نرسیده
    /// - 100% یعنی گپ به طور کامل پر شده
    /// - 50% یعنی قیمت در نیمه گپ حرکت کرده
    /// 
    /// محاسبه برای گپ صعودی:
    /// - عمق نفوذ = TopPrice - MinPrice (پایین‌ترین قیمتی که رسیده)
    /// - اندازه گپ = TopPrice - BottomPrice
    /// - درصد مصرف = (عمق نفوذ / اندازه گپ) * 100
    /// 
    /// محاسبه برای گپ نزولی:
    /// - عمق نفوذ = MaxPrice (بالاترین قیمتی که رسیده) - BottomPrice
    /// - اندازه گپ = TopPrice - BottomPrice
    /// - درصد مصرف = (عمق نفوذ / اندازه گپ) * 100
    /// </remarks>
    public static decimal CalculateMitigationPercent(GapDto gap, IEnumerable<CandleDto> subsequentCandles)
    {
        ArgumentNullException.ThrowIfNull(subsequentCandles);

        decimal gapSize = gap.GetSize();
        // A zero-size gap reports 100 percent to avoid dividing by zero below.
        if (gapSize == 0)
        {
            return 100m; // گپ با اندازه صفر کاملاً مصرف شده
        }

        decimal maxPenetration = 0m;

        foreach (var candle in subsequentCandles)
        {
            if (candle.Time <= gap.StartTime)
            {
                continue;
            }

            if (gap.Type == GapType.Bullish)
            {
                // برای گپ صعودی: محاسبه عمق نفوذ به داخل گپ
                decimal penetration = gap.TopPrice - candle.Low;
                if (penetration > 0)
                {
                    maxPenetration = Math.Max(maxPenetration, penetration);
                }
            }
            else // GapType.Bearish
            {
                // برای گپ نزولی: محاسبه عمق نفوذ به داخل گپ
                decimal penetration = candle.High - gap.BottomPrice;
                if (penetration > 0)
                {
                    maxPenetration = Math.Max(maxPenetration, penetration);
                }
            }
        }

        // محاسبه درصد و محدود کردن آن به 0 تا 100
        decimal percentMitigation = (maxPenetration / gapSize) * 100m;
        // No lower clamp is needed because maxPenetration starts at zero and only grows.
        return Math.Min(100m, percentMitigation);
    }

    /// <summary>
    /// شناسایی گپ‌ها با محاسبه زنده درصد پر شدن
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست تاپل شامل گپ و درصد مصرف آن</returns>
    /// <remarks>
    /// این متد گپ‌ها را شناسایی کرده و برای هر گپ درصد پر شدن آن را محاسبه می‌کند
    /// درصد مصرف از 0 (مصرف نشده) تا 100 (کاملاً پر شده) محاسبه می‌شود
    /// </remarks>
    public static List<(GapDto Gap, decimal MitigationPercent)> FindFairValueGapsWithFillPercent(IEnumerable<CandleDto> candles, bool useColorCoding = true)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        // Passing the already materialized list avoids enumerating the source twice.
        var gaps = FindFairValueGaps(candleList, useColorCoding);
        var results = new List<(GapDto Gap, decimal MitigationPercent)>();

        foreach (var gap in gaps)
        {
            decimal percentMitigation = CalculateMitigationPercent(gap, candleList);
            // Full mitigation here means penetration reached the far edge, which is the same rule
            // IsGapMitigated uses.
            bool isFullyMitigated = percentMitigation >= 100m;
            var gapWithMitigationStatus = gap.WithMitigationStatus(isFullyMitigated);
            results.Add((gapWithMitigationStatus, percentMitigation));
        }

        return results;
    }

    /// <summary>
    /// شناسایی گپ‌ها با وضعیت Mitigation
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="useColorCoding">استفاده از رنگ‌بندی</param>
    /// <returns>لیست گپ‌ها با وضعیت مصرف آن‌ها</returns>
    public static List<GapDto> FindFairValueGapsWithMitigationStatus(IEnumerable<CandleDto> candles, bool useColorCoding = true)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        if (candleList.Count < 3)
        {
            return new List<GapDto>();
        }

        var results = new List<GapDto>();

        // پیمایش کندل‌ها (از دومین تا قبل از آخرین)
        for (int i = 1; i < candleList.Count - 1; i++)
        {
            var previousCandle = candleList[i - 1];
            var currentCandle = candleList[i];
            var nextCandle = candleList[i + 1];

            GapDto? gap = null;

            // بررسی گپ صعودی (Bullish FVG)
            if (nextCandle.Low > previousCandle.High)
            {
                gap = GapDto.CreateBullish(
                    startTime: currentCandle.Time,
                    bottomPrice: previousCandle.High,
                    topPrice: nextCandle.Low,
                    color: useColorCoding ? BullishGapColor : DefaultGapColor,
                    isMitigated: false);
            }
            // بررسی گپ نزولی (Bearish FVG)
            else if (nextCandle.High < previousCandle.Low)
            {
                gap = GapDto.CreateBearish(
                    startTime: currentCandle.Time,
                    topPrice: previousCandle.Low,
                    bottomPrice: nextCandle.High,
                    color: useColorCoding ? BearishGapColor : DefaultGapColor,
                    isMitigated: false);
            }

            // اگر گپ یافت شد، وضعیت مصرف را بررسی می‌کنیم
            if (gap.HasValue)
            {
                // بررسی اینکه آیا این گپ در کندل‌های بعدی پر شده است یا خیر
                bool isMitigated = CheckMitigationFromIndex(gap.Value, candleList, i + 2);

                var gapWithMitigationStatus = gap.Value.WithMitigationStatus(isMitigated);
                results.Add(gapWithMitigationStatus);
            }
        }

        return results;
    }

    /// <summary>
    /// بررسی اینکه آیا یک گپ از ایندکس مشخصی مصرف شده است یا خیر
    /// </summary>
    private static bool CheckMitigationFromIndex(GapDto gap, IList<CandleDto> candles, int startIndex)
    {
        for (int i = startIndex; i < candles.Count; i++)
        {
            var candle = candles[i];

            if (gap.Type == GapType.Bullish)
            {
                // برای گپ صعودی: آیا قیمت به پایین گپ رسیده است؟
                if (candle.Low <= gap.BottomPrice)
                {
                    return true;
                }
            }
            else // GapType.Bearish
            {
                // برای گپ نزولی: آیا قیمت به بالای گپ رسیده است؟
                if (candle.High >= gap.TopPrice)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// محاسبه آمار کلی از گپ‌های شناسایی شده
    /// </summary>
    /// <param name="gaps">لیست گپ‌ها</param>
    /// <returns>آمار گپ‌ها</returns>
    public static GapStatistics CalculateGapStatistics(IEnumerable<GapDto> gaps)
    {
        // There is no null check here, so a null input throws from ToList.
        var gapList = gaps.ToList();

        if (gapList.Count == 0)
        {
            // Returning a default object avoids Average, Max and Min throwing on an empty
            // sequence.
            return new GapStatistics();
        }

        var bullishGaps = gapList.Where(g => g.Type == GapType.Bullish).ToList();
        var bearishGaps = gapList.Where(g => g.Type == GapType.Bearish).ToList();

        return new GapStatistics
        {
            TotalCount = gapList.Count,
            BullishCount = bullishGaps.Count,
            BearishCount = bearishGaps.Count,
            AverageSize = gapList.Average(g => g.GetSize()),
            LargestGapSize = gapList.Max(g => g.GetSize()),
            SmallestGapSize = gapList.Min(g => g.GetSize())
        };
    }

    #region ساختار بازار (Market Structure) - HH/HL/LL/LH

    /// <summary>
    /// شناسایی نقاط ساختار بازار (Swing Highs/Lows) با برچسب‌های HH, HL, LL, LH
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="strength">قدرت تشخیص سقف/کف (تعداد کندل قبل و بعد برای تأیید) - پیش‌فرض: 5</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست نقاط ساختار بازار</returns>
    /// <exception cref="ArgumentNullException">در صورت null بودن ورودی</exception>
    /// <remarks>
    /// این متد سقف‌ها (Swing Highs) و کف‌های (Swing Lows) بازار را با استفاده از الگوریتم Fractal شناسایی می‌کند.
    /// همچنین برچسب‌گذاری بازار را بر اساس قاعده HH, HL, LL, LH اعمال می‌کند.
    /// خروجی مرتب بر اساس زمان (قدیم -> جدید) است.
    ///
    /// الگوریتم شناسایی:
    /// - برای شناسایی Swing High: بالاترین قیمت در پنجره strength کندل قبل و بعد
    /// - برای شناسایی Swing Low: پایین‌ترین قیمت در پنجره strength کندل قبل و بعد
    /// - برچسب‌گذاری:
    ///   - HH: High جدید > High قبلی سقف
    ///   - LH: High جدید < High قبلی سقف
    ///   - HL: Low جدید > Low قبلی کف
    ///   - LL: Low جدید < Low قبلی کف
    /// </remarks>
    public static List<MarketStructurePoint> DetectMarketStructure(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();

        // نیاز به حداقل تعداد کندل کافی برای تحلیل
        int requiredCandles = (2 * strength) + 1;
        if (candleList.Count < requiredCandles)
        {
            return new List<MarketStructurePoint>();
        }

        // مرحله 1: شناسایی نقاط سقف و کف با الگوریتم Fractal
        var swingPoints = FindSwingPoints(candleList, strength);

        // مرحله 1.5: اعمال فیلتر انحراف برای حذف نوسانات کوچک (Reversal Deviation)
        if (deviationPercent > 0m)
        {
            swingPoints = ApplyReversalDeviation(swingPoints, deviationPercent);
        }

        if (swingPoints.Count == 0)
        {
            return new List<MarketStructurePoint>();
        }

        // مرحله 2: برچسب‌گذاری بر اساس قاعده HH, HL, LL, LH
        return AssignStructureLabels(swingPoints);
    }

    /// <summary>
    /// اعمال فیلتر انحراف حرکت اصلاحی (Reversal Deviation) برای حذف نوسانات کوچک در شناسایی Swing پوینت‌ها.
    /// این تابع به روش ZigZag عمل کرده و نوسانات جزئی را با ترکیب آن‌ها با موج قبل فیلتر می‌کند.
    /// </summary>
    /// <param name="swingPoints">مجموعه اولیه نقاط Swing شناسایی شده با الگوریتم فرکتال</param>
    /// <param name="deviationPercent">حداقل درصد انحراف قیمت برای تأیید یک نقطه اصلاحی جدید (مثلاً 8 درصد)</param>
    /// <returns>مجموعه فیلتر شده و تمیزسازی شده از نقاط Swing</returns>
    internal static List<MarketStructurePoint> ApplyReversalDeviation(List<MarketStructurePoint> swingPoints, decimal deviationPercent)
    {
        var zigzagPoints = new List<MarketStructurePoint>(swingPoints.Count);

        foreach (var p in swingPoints)
        {
            if (zigzagPoints.Count == 0)
            {
                zigzagPoints.Add(p);
                continue;
            }

            var lastZigZag = zigzagPoints[zigzagPoints.Count - 1];

            // Consecutive same-type swings collapse into the more extreme one, so the output keeps
            // alternating high, low, high.
            if (p.Type == lastZigZag.Type)
            {
                // همان نوع Swing: تنها در صورتی نقطه آخر را به روز می‌کنیم که قیمت سقف/کف جدید قوی‌تر باشد
                bool isStronger = p.Type == SwingType.High ? p.Price > lastZigZag.Price : p.Price < lastZigZag.Price;
                if (isStronger)
                {
                    zigzagPoints[zigzagPoints.Count - 1] = p;
                }
            }
            else
            {
                // نوع متفاوت Swing: محاسبه درصد انحراف نسبت به نقطه آخر
                decimal devPercent = lastZigZag.Price == 0
                    ? decimal.MaxValue
                    : Math.Abs(p.Price - lastZigZag.Price) / lastZigZag.Price * 100m;

                // اگر انحراف به اندازه کافی بزرگ باشد، نقطه اصلاحی واقعی تأیید می‌شود
                if (devPercent >= deviationPercent)
                {
                    // A reversal below the threshold is dropped outright and not merged, so a
                    // later same-type point can still replace the last kept point.
                    zigzagPoints.Add(p);
                }
            }
        }

        return zigzagPoints;
    }

    /// <summary>
    /// شناسایی نقاط سقف و کف با الگوریتم Fractal
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="strength">قدرت تشخیص (تعداد کندل قبل و بعد)</param>
    /// <returns>لیست نقاط سقف و کف شناسایی شده (بدون برچسب ساختار)</returns>
    private static List<MarketStructurePoint> FindSwingPoints(IList<CandleDto> candles, int strength)
    {
        int totalCandles = candles.Count;

        // استک موقت برای نگهداری داده‌های خام سقف و کف‌ها
        var rawSwingData = new List<(int Index, decimal High, decimal Low, bool IsHigh, bool IsLow, long Time, bool IsConfirmed)>();

        // شناسایی سقف‌ها و کف‌های خام
        for (int i = strength; i < totalCandles - strength; i++)
        {
            var currentCandle = candles[i];

            bool isSwingHigh = true;
            bool isSwingLow = true;

            // بررسی کندل‌های قبلی و بعدی
            for (int j = 1; j <= strength; j++)
            {
                var previousCandle = candles[i - j];
                var nextCandle = candles[i + j];

                // Comparisons are strict, so a high equal to any neighbour disqualifies it and
                // flat tops produce no swing.
                if (currentCandle.High <= previousCandle.High ||
                    currentCandle.High <= nextCandle.High)
                {
                    isSwingHigh = false;
                }

                if (currentCandle.Low >= previousCandle.Low ||
                    currentCandle.Low >= nextCandle.Low)
                {
                    isSwingLow = false;
                }

                // Stops early once neither swing kind is possible, which saves the remaining
                // window comparisons.
                if (!isSwingHigh && !isSwingLow)
                {
                    break;
                }
            }

            // The loop bound already ensures i + strength < totalCandles, so every raw swing is
            // confirmed here; IsConfirmed filters downstream keep everything.
            bool isConfirmed = (i + strength) < totalCandles;

            if (isSwingHigh || isSwingLow)
            {
                rawSwingData.Add((i, currentCandle.High, currentCandle.Low, isSwingHigh, isSwingLow, currentCandle.Time, isConfirmed));
            }
        }

        if (rawSwingData.Count == 0)
        {
            return new List<MarketStructurePoint>();
        }

        // مرحله 1.5: فیلتر برای اطمینان از حرکت زیگزاگی (بین سقف و کف)
        var alternatingRawSwings = new List<MarketStructurePoint>();

        // مقداردهی اولیه برای منطق فیلتر
        SwingType? currentAlternatingType = null;
        int trackedHighIndex = -1;
        // Sentinels: -1 for the tracked high and MaxValue for the tracked low, so the first real
        // swing always replaces them.
        decimal trackedHighVal = -1;
        long trackedHighTime = 0;
        bool trackedHighConf = false;

        int trackedLowIndex = -1;
        decimal trackedLowVal = decimal.MaxValue;
        long trackedLowTime = 0;
        bool trackedLowConf = false;

        foreach (var s in rawSwingData)
        {
            var current = s;

            // A candle that is both a swing high and a swing low, an outside bar, is treated as
            // the opposite of the current leg so alternation continues.
            if (current.IsHigh && current.IsLow && currentAlternatingType.HasValue)
            {
                if (currentAlternatingType == SwingType.High)
                {
                    current = (current.Index, current.High, current.Low, false, true, current.Time, current.IsConfirmed);
                }
                else
                {
                    current = (current.Index, current.High, current.Low, true, false, current.Time, current.IsConfirmed);
                }
            }

            if (!currentAlternatingType.HasValue)
            {
                if (current.IsHigh && !current.IsLow)
                {
                    // پیدا شدن اولین سقف
                    trackedHighIndex = current.Index;
                    trackedHighVal = current.High;
                    trackedHighTime = current.Time;
                    trackedHighConf = current.IsConfirmed;
                    currentAlternatingType = SwingType.High;
                }
                else if (current.IsLow && !current.IsHigh)
                {
                    // پیدا شدن اولین کف
                    trackedLowIndex = current.Index;
                    trackedLowVal = current.Low;
                    trackedLowTime = current.Time;
                    trackedLowConf = current.IsConfirmed;
                    currentAlternatingType = SwingType.Low;
                }
                else if (current.IsHigh && current.IsLow)
                {
                    trackedHighIndex = current.Index;
                    trackedHighVal = current.High;
                    trackedHighTime = current.Time;
                    trackedHighConf = current.IsConfirmed;
                    currentAlternatingType = SwingType.High;
                }
            }
            else
            {
                if (currentAlternatingType == SwingType.High)
                {
                    if (current.IsHigh)
                    {
                        // While in a high leg, only a higher high replaces the tracked one; equal
                        // highs keep the earlier candle.
                        if (current.High > trackedHighVal)
                        {
                            trackedHighIndex = current.Index;
                            trackedHighVal = current.High;
                            trackedHighTime = current.Time;
                            trackedHighConf = current.IsConfirmed;
                        }
                    }

                    // A low ends the high leg: the best high of the leg is emitted, then tracking
                    // switches to the low.
                    if (current.IsLow)
                    {
                        if (trackedHighIndex != -1)
                        {
                            alternatingRawSwings.Add(new MarketStructurePoint
                            {
                                Time = trackedHighTime,
                                Price = trackedHighVal,
                                Type = SwingType.High,
                                Structure = StructureType.None,
                                CandleIndex = trackedHighIndex,
                                IsConfirmed = trackedHighConf
                            });
                        }

                        trackedLowIndex = current.Index;
                        trackedLowVal = current.Low;
                        trackedLowTime = current.Time;
                        trackedLowConf = current.IsConfirmed;

                        // The high tracker is reset so a stale value cannot leak into the next
                        // high leg.
                        trackedHighIndex = -1;
                        trackedHighVal = -1;
                        currentAlternatingType = SwingType.Low;
                    }
                }
                else // currentAlternatingType == SwingType.Low
                {
                    if (current.IsLow)
                    {
                        if (current.Low < trackedLowVal)
                        {
                            trackedLowIndex = current.Index;
                            trackedLowVal = current.Low;
                            trackedLowTime = current.Time;
                            trackedLowConf = current.IsConfirmed;
                        }
                    }

                    if (current.IsHigh)
                    {
                        if (trackedLowIndex != -1)
                        {
                            alternatingRawSwings.Add(new MarketStructurePoint
                            {
                                Time = trackedLowTime,
                                Price = trackedLowVal,
                                Type = SwingType.Low,
                                Structure = StructureType.None,
                                CandleIndex = trackedLowIndex,
                                IsConfirmed = trackedLowConf
                            });
                        }

                        trackedHighIndex = current.Index;
                        trackedHighVal = current.High;
                        trackedHighTime = current.Time;
                        trackedHighConf = current.IsConfirmed;

                        trackedLowIndex = -1;
                        trackedLowVal = decimal.MaxValue;
                        currentAlternatingType = SwingType.High;
                    }
                }
            }
        }

        // اضافه کردن آخرین نقطه استک
        if (currentAlternatingType == SwingType.High && trackedHighIndex != -1)
        {
            alternatingRawSwings.Add(new MarketStructurePoint
            {
                Time = trackedHighTime,
                Price = trackedHighVal,
                Type = SwingType.High,
                Structure = StructureType.None,
                CandleIndex = trackedHighIndex,
                IsConfirmed = trackedHighConf
            });
        }
        else if (currentAlternatingType == SwingType.Low && trackedLowIndex != -1)
        {
            alternatingRawSwings.Add(new MarketStructurePoint
            {
                Time = trackedLowTime,
                Price = trackedLowVal,
                Type = SwingType.Low,
                Structure = StructureType.None,
                CandleIndex = trackedLowIndex,
                IsConfirmed = trackedLowConf
            });
        }

        // مرتب سازی نهایی بر اساس زمان
        return alternatingRawSwings
            .OrderBy(p => p.Time)
            .ToList();
    }

    /// <summary>
    /// برچسب‌گذاری نقاط سقف و کف با ساختار بازار (HH, HL, LL, LH)
    /// </summary>
    /// <param name="swingPoints">لیست نقاط سقف و کف شناسایی شده</param>
    /// <returns>لیست نقاط با برچسب ساختار</returns>
    private static List<MarketStructurePoint> AssignStructureLabels(List<MarketStructurePoint> swingPoints)
    {
        // Each point is compared only with the last labelled swing of the same type, never with
        // the opposite type.
        var labeledPoints = new List<MarketStructurePoint>();

        MarketStructurePoint? lastSwingHigh = null;
        MarketStructurePoint? lastSwingLow = null;

        foreach (var point in swingPoints)
        {
            StructureType structure;

            if (point.Type == SwingType.High)
            {
                // تحلیل سقف‌ها
                if (lastSwingHigh == null)
                {
                    // اولین سقف
                    structure = StructureType.FH;
                }
                else if (point.Price > lastSwingHigh.Value.Price)
                {
                    // سقف بالاتر از قبلی = Higher High
                    structure = StructureType.HH;
                }
                else
                {
                    // سقف پایین‌تر از قبلی = Lower High
                    structure = StructureType.LH;
                }

                // بروزرسانی آخرین سقف
                lastSwingHigh = new MarketStructurePoint
                {
                    Time = point.Time,
                    Price = point.Price,
                    Type = point.Type,
                    Structure = structure,
                    CandleIndex = point.CandleIndex,
                    IsConfirmed = point.IsConfirmed
                };
            }
            else // SwingType.Low
            {
                // تحلیل کف‌ها
                if (lastSwingLow == null)
                {
                    // اولین کف
                    structure = StructureType.FL;
                }
                else if (point.Price > lastSwingLow.Value.Price)
                {
                    // کف بالاتر از قبلی = Higher Low
                    structure = StructureType.HL;
                }
                else
                {
                    // کف پایین‌تر از قبلی = Lower Low
                    structure = StructureType.LL;
                }

                // بروزرسانی آخرین کف
                lastSwingLow = new MarketStructurePoint
                {
                    Time = point.Time,
                    Price = point.Price,
                    Type = point.Type,
                    Structure = structure,
                    CandleIndex = point.CandleIndex,
                    IsConfirmed = point.IsConfirmed
                };
            }

            labeledPoints.Add(new MarketStructurePoint
            {
                Time = point.Time,
                Price = point.Price,
                Type = point.Type,
                Structure = structure,
                CandleIndex = point.CandleIndex,
                IsConfirmed = point.IsConfirmed
            });
        }

        return labeledPoints;
    }

    /// <summary>
    /// شناسایی نقاط ساختار بازار تأیید شده (Confirmed Only)
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="strength">قدرت آستانه</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست نقاط تأیید شده</returns>
    public static List<MarketStructurePoint> DetectConfirmedMarketStructure(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        var allPoints = DetectMarketStructure(candles, strength, deviationPercent);
        return allPoints.Where(p => p.IsConfirmed).ToList();
    }

    /// <summary>
    /// محاسبه آمار نقاط ساختار بازار
    /// </summary>
    /// <param name="structurePoints">لیست نقاط ساختار بازار</param>
    /// <returns>آمار تحلیل ساختار</returns>
    public static MarketStructureStatistics CalculateMarketStructureStatistics(IEnumerable<MarketStructurePoint> structurePoints)
    {
        var pointsList = structurePoints.ToList();

        if (pointsList.Count == 0)
        {
            // Empty input returns an undetermined trend rather than neutral, so callers can tell
            // no data from a tie.
            return new MarketStructureStatistics { TotalPoints = 0, DominantTrend = "نامشخص" };
        }

        var hhCount = pointsList.Count(p => p.Structure == StructureType.HH);
        var lhCount = pointsList.Count(p => p.Structure == StructureType.LH);
        var llCount = pointsList.Count(p => p.Structure == StructureType.LL);
        var hlCount = pointsList.Count(p => p.Structure == StructureType.HL);

        // تحلیل روند غالب
        var bullishIndicator = hhCount + hlCount; // سقف و کف بالاتر = صعودی
        var bearishIndicator = lhCount + llCount; // سقف و کف پایین‌تر = نزولی

        string dominantTrend;
        if (bullishIndicator > bearishIndicator)
        {
            dominantTrend = "صعودی";
        }
        else if (bearishIndicator > bullishIndicator)
        {
            dominantTrend = "نزولی";
        }
        else
        {
            dominantTrend = "خنثی";
        }

        return new MarketStructureStatistics
        {
            TotalPoints = pointsList.Count,
            HigherHighCount = hhCount,
            LowerHighCount = lhCount,
            LowerLowCount = llCount,
            HigherLowCount = hlCount,
            DominantTrend = dominantTrend
        };
    }

    /// <summary>
    /// تحلیل روند بازار بر اساس آخرین 4 نقطه ساختار
    /// </summary>
    /// <param name="structurePoints">لیست نقاط ساختار</param>
    /// <param name="lookbackCount">تعداد نقاط اخیر برای تحلیل (پیش‌فرض: 4)</param>
    /// <returns>روند تشخیص داده شده</returns>
    public static string GetCurrentTrend(IEnumerable<MarketStructurePoint> structurePoints, int lookbackCount = 4)
    {
        // TakeLast counts points of both types, so lookback 4 usually means about two highs and
        // two lows.
        var recentPoints = structurePoints
            .TakeLast(lookbackCount)
            .ToList();

        // Fewer than two points cannot show any relation, so the trend is reported as
        // undetermined.
        if (recentPoints.Count < 2)
        {
            return "نامشخص";
        }

        var stats = CalculateMarketStructureStatistics(recentPoints);
        return stats.DominantTrend;
    }

    #endregion ساختار بازار (Market Structure) - HH/HL/LL/LH

    #region روند حرکت (Trend Analysis) - Alignment با تایم فریم‌های اصلی

    /// <summary>
    /// تحلیل روند حرکت قیمت برای یک تایم فریم خاص
    /// تعیین جهت روند (صعودی/نزولی/خنثی) به همراه میزان اطمینان
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="interval">بازه زمانی کندل</param>
    /// <param name="strength">قدرت تشخیص ساختار بازار</param>
    /// <returns>نتیجه تحلیل روند</returns>
    public static TimeframeTrend DetectTrendFromStructure(IEnumerable<CandleDto> candles, KlineInterval interval, int strength = DefaultSwingStrength)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        // شناسایی نقاط تأیید شده ساختار
        var structurePoints = DetectConfirmedMarketStructure(candles, strength, 0m);

        // Four confirmed points are required before comparing the last two highs and the last two
        // lows.
        if (structurePoints.Count < 4)
        {
            // داده کافی برای تشخیص روند وجود ندارد
            return new TimeframeTrend
            {
                Interval = interval,
                Direction = TrendDirection.Unknown,
                Confidence = new TrendConfidence { Score = 0, ConsistentPointCount = 0, LastPointsConsistent = false },
                TotalStructurePoints = structurePoints.Count
            };
        }

        // جداسازی سقف‌ها و کف‌ها
        var highs = structurePoints.Where(p => p.Type == SwingType.High).TakeLast(2).ToList();
        var lows = structurePoints.Where(p => p.Type == SwingType.Low).TakeLast(2).ToList();

        // Alternation makes this rare after four points, but it is guarded; a missing pair scores
        // 30 while still unknown.
        if (highs.Count < 2 || lows.Count < 2)
        {
            return new TimeframeTrend
            {
                Interval = interval,
                Direction = TrendDirection.Unknown,
                Confidence = new TrendConfidence { Score = 30, ConsistentPointCount = 0, LastPointsConsistent = false },
                LastHigh = highs.Count > 0 ? highs[highs.Count - 1] : null,
                LastLow = lows.Count > 0 ? lows[lows.Count - 1] : null,
                TotalStructurePoints = structurePoints.Count
            };
        }

        // تحلیل سقف‌های اخیر (آخرین و قبل از آخر)
        var previousHigh = highs[0];
        var lastHigh = highs[1];

        // تحلیل کف‌های اخیر (آخرین و قبل از آخر)
        var previousLow = lows[0];
        var lastLow = lows[1];

        var lastHighStructure = lastHigh.Structure;
        var lastLowStructure = lastLow.Structure;

        // تعیین روند بر اساس HH/HL (صعودی) یا LH/LL (نزولی)
        bool isPriceHigherHigh = lastHigh.Price > previousHigh.Price;
        bool isPriceHigherLow = lastLow.Price > previousLow.Price;
        bool isPriceLowerHigh = lastHigh.Price < previousHigh.Price;
        bool isPriceLowerLow = lastLow.Price < previousLow.Price;

        TrendDirection direction;

        // قانون اصلی تعیین روند صعودی: سقف بالاتر و کف بالاتر (Higher High + Higher Low)
        if (isPriceHigherHigh && isPriceHigherLow)
        {
            direction = TrendDirection.Bullish;
        }
        // قانون اصلی تعیین روند نزولی: سقف پایین‌تر و کف پایین‌تر (Lower High + Lower Low)
        else if (isPriceLowerHigh && isPriceLowerLow)
        {
            direction = TrendDirection.Bearish;
        }
        else
        {
            // وضعیت‌های متناقض یا خنثی
            direction = TrendDirection.Neutral;
        }

        // محاسبه میزان اطمینان (Confidence) روند
        var confidence = CalculateTrendConfidence(structurePoints, direction);

        return new TimeframeTrend
        {
            Interval = interval,
            Direction = direction,
            Confidence = confidence,
            LastHigh = lastHigh,
            PreviousHigh = previousHigh,
            LastLow = lastLow,
            PreviousLow = previousLow,
            LastHighStructure = lastHighStructure,
            LastLowStructure = lastLowStructure,
            TotalStructurePoints = structurePoints.Count
        };
    }

    /// <summary>
    /// تحلیل روند در چند تایم فریم مختلف و بررسی Alignment (هم‌راستایی) بین آن‌ها
    /// </summary>
    /// <param name="candlesByInterval">لیست کندل‌های هر تایم فریم</param>
    /// <param name="strength">قدرت تشخیص ساختار بازار</param>
    /// <returns>نتیجه کلی تحلیل روند چند تایم فریمی</returns>
    public static MultiTimeframeTrendResult AnalyzeMultiTimeframeTrend(
        IDictionary<KlineInterval, IReadOnlyList<CandleDto>> candlesByInterval,
        int strength = DefaultSwingStrength)
    {
        ArgumentNullException.ThrowIfNull(candlesByInterval);

        if (candlesByInterval.Count == 0)
        {
            throw new ArgumentException("حداقل یک بازه زمانی باید مشخص شود.", nameof(candlesByInterval));
        }

        var trends = new List<TimeframeTrend>();

        // تحلیل روند برای هر تایم فریم
        foreach (var (interval, candles) in candlesByInterval.OrderByDescending(kv => (int)kv.Key))
        {
            var trend = DetectTrendFromStructure(candles, interval, strength);
            trends.Add(trend);
        }

        // محاسبه روند کلی و Alignment
        var (overallDirection, alignment, signalStrength) = CalculateOverallTrend(trends);

        // تولید خلاصه متنی
        string summary = GenerateTrendSummary(trends, overallDirection, alignment);

        return new MultiTimeframeTrendResult
        {
            AnalysisTimeUtc = DateTime.UtcNow,
            TimeframeTrends = trends,
            OverallDirection = overallDirection,
            Alignment = alignment,
            SignalStrength = signalStrength,
            Summary = summary
        };
    }

    /// <summary>
    /// محاسبه میزان اطمینان روند بر اساس تعداد و هماهنگی نقاط ساختار اخیر
    /// </summary>
    private static TrendConfidence CalculateTrendConfidence(List<MarketStructurePoint> structurePoints, TrendDirection direction)
    {
        if (direction == TrendDirection.Unknown || direction == TrendDirection.Neutral)
        {
            // Neutral still scores 30 to tell it apart from unknown, which scores 0.
            return new TrendConfidence { Score = direction == TrendDirection.Neutral ? 30 : 0, ConsistentPointCount = 0, LastPointsConsistent = false };
        }

        var recentPoints = structurePoints.TakeLast(6).ToList(); // بررسی 6 نقطه اخیر

        int consistentCount = 0;
        foreach (var point in recentPoints)
        {
            if (direction == TrendDirection.Bullish && (point.Structure == StructureType.HH || point.Structure == StructureType.HL))
            {
                consistentCount++;
            }
            else if (direction == TrendDirection.Bearish && (point.Structure == StructureType.LH || point.Structure == StructureType.LL))
            {
                consistentCount++;
            }
        }

        // بررسی 2 ساختار آخر
        var lastHigh = structurePoints.Where(p => p.Type == SwingType.High).LastOrDefault();
        var lastLow = structurePoints.Where(p => p.Type == SwingType.Low).LastOrDefault();

        bool lastPairsConsistent = direction switch
        {
            TrendDirection.Bullish => lastHigh.Structure == StructureType.HH && lastLow.Structure == StructureType.HL,
            TrendDirection.Bearish => lastHigh.Structure == StructureType.LH && lastLow.Structure == StructureType.LL,
            _ => false
        };

        // محاسبه امتیاز اطمینان
        int score = recentPoints.Count > 0
            ? ((int)((double)consistentCount / (double)recentPoints.Count * 70.0)) + (lastPairsConsistent ? 30 : 0)
            : 0;

        return new TrendConfidence
        {
            Score = Math.Clamp(score, 0, 100),
            ConsistentPointCount = consistentCount,
            LastPointsConsistent = lastPairsConsistent
        };
    }

    /// <summary>
    /// محاسبه روند کلی و Alignment بر اساس روند تایم فریم‌های مختلف
    /// </summary>
    private static (TrendDirection overall, TrendAlignment alignment, int signalStrength) CalculateOverallTrend(List<TimeframeTrend> trends)
    {
        if (trends.Count == 0)
        {
            return (TrendDirection.Unknown, TrendAlignment.Unknown, 0);
        }

        // محاسبه وزن‌دار روند برای تعیین روند غالب بازار
        int bullishWeight = 0;
        int bearishWeight = 0;

        foreach (var trend in trends)
        {
            // Higher timeframes count more: daily and above and 12h weigh 3, 4h and 6h weigh 2,
            // all others 1.
            var weight = GetTimeframeWeight(trend.Interval);

            switch (trend.Direction)
            {
                case TrendDirection.Bullish:
                    bullishWeight += weight;
                    break;

                case TrendDirection.Bearish:
                    bearishWeight += weight;
                    break;
            }
        }

        // تعیین جهت روند غالب
        TrendDirection overallDirection;
        // Equal nonzero weights, such as one bullish 4h against one bearish 4h, end as neutral.
        if (bullishWeight > bearishWeight && bullishWeight > 0)
        {
            overallDirection = TrendDirection.Bullish;
        }
        else if (bearishWeight > bullishWeight && bearishWeight > 0)
        {
            overallDirection = TrendDirection.Bearish;
        }
        else if (bullishWeight == 0 && bearishWeight == 0)
        {
            overallDirection = TrendDirection.Neutral;
        }
        else
        {
            overallDirection = TrendDirection.Neutral;
        }

        // بررسی هم‌راستایی (Alignment)
        var validTrends = trends.Where(t => t.Direction != TrendDirection.Unknown).ToList();
        var uniqueDirections = validTrends.Select(t => t.Direction).Distinct().ToList();

        TrendAlignment alignment;
        if (validTrends.Count == 0)
        {
            alignment = TrendAlignment.Unknown;
        }
        else if (uniqueDirections.Count == 1 && uniqueDirections[0] != TrendDirection.Neutral)
        {
            // همه تایم فریم‌ها در یک جهت هستند
            alignment = TrendAlignment.FullAlignment;
        }
        else if (uniqueDirections.Contains(TrendDirection.Bullish) && uniqueDirections.Contains(TrendDirection.Bearish))
        {
            // جهت‌های مخالف وجود دارد
            alignment = TrendAlignment.Conflicting;
        }
        else
        {
            // جزئی از تایم فریم‌ها هم‌راستا هستند
            alignment = TrendAlignment.PartialAlignment;
        }

        // محاسبه قدرت سیگنال
        var avgConfidence = trends.Average(t => t.Confidence.Score);

        int signalStrength = alignment switch
        {
            TrendAlignment.FullAlignment => 80 + ((int)(avgConfidence * 0.2)),
            TrendAlignment.PartialAlignment => 40 + ((int)(avgConfidence * 0.3)),
            TrendAlignment.Conflicting => (int)(avgConfidence * 0.2),
            _ => 0
        };

        return (overallDirection, alignment, Math.Clamp(signalStrength, 0, 100));
    }

    /// <summary>
    /// محاسبه میانگین متحرک نمایی (Exponential Moving Average) بر اساس قیمت‌های پایانی
    /// </summary>
    /// <param name="candles">کندل‌های تاریخی بازار</param>
    /// <param name="period">دوره میانگین متحرک (مثلاً 50 یا 200)</param>
    /// <returns>مقدار عددی قیمت متوسط متحرک</returns>
    public static decimal? CalculateEma(IReadOnlyList<CandleDto>? candles, int period)
    {
        // A non-positive period passes this check; zero would then divide by zero, so callers must
        // pass a positive value.
        if (candles == null || candles.Count < period)
        {
            return null;
        }

        // محاسبه میانگین ساده (SMA) برای مقدار اولیه
        decimal sum = 0m;
        for (int i = 0; i < period; i++)
        {
            sum += candles[i].Close;
        }

        // The EMA is seeded with the simple average of the first period closes, so the result
        // depends on where the series starts.
        decimal ema = sum / period;
        // Example: period 9 gives a multiplier of 2/10 = 0.2.
        decimal multiplier = 2m / (period + 1m);

        // محاسبه EMA برای بقیه داده‌ها
        for (int i = period; i < candles.Count; i++)
        {
            ema = (candles[i].Close * multiplier) + (ema * (1m - multiplier));
        }

        return ema;
    }

    /// <summary>
    /// دریافت وزن تایم فریم برای محاسبه روند کلی
    /// تایم فریم‌های بالاتر تأثیر بیشتری دارند
    /// </summary>
    private static int GetTimeframeWeight(KlineInterval interval)
    {
        return interval switch
        {
            // روزانه به بالا: وزن بالا
            KlineInterval.OneDay or KlineInterval.OneWeek or KlineInterval.OneMonth => 3,
            KlineInterval.TwelveHours => 3, // دوازده ساعته وزن بالا دارد

            // چهارساعته: وزن متوسط
            KlineInterval.FourHours or KlineInterval.SixHours => 2,

            // کمتر از چهارساعته: وزن پایین
            _ => 1
        };
    }

    /// <summary>
    /// تولید خلاصه متنی از نتیجه تحلیل روند
    /// </summary>
    private static string GenerateTrendSummary(List<TimeframeTrend> trends, TrendDirection overall, TrendAlignment alignment)
    {
        var directionTexts = new Dictionary<TrendDirection, string>
        {
            { TrendDirection.Bullish, "صعودی" },
            { TrendDirection.Bearish, "نزولی" },
            { TrendDirection.Neutral, "خنثی" },
            { TrendDirection.Unknown, "نامشخص" }
        };

        var alignmentTexts = new Dictionary<TrendAlignment, string>
        {
            { TrendAlignment.FullAlignment, "هم‌راستایی کامل" },
            { TrendAlignment.PartialAlignment, "هم‌راستایی جزئی" },
            { TrendAlignment.Conflicting, "متناقض" },
            { TrendAlignment.Unknown, "نامشخص" }
        };

        var parts = new List<string>
        {
            $"روند کلی: {directionTexts[overall]}",
            $"وضعیت هم‌راستایی: {alignmentTexts[alignment]}"
        };

        // اضافه کردن جزئیات هر تایم فریم
        foreach (var trend in trends)
        {
            parts.Add($"  - {trend.IntervalDisplayName}: {directionTexts[trend.Direction]} " +
                     $"(اطمینان: {trend.Confidence.Score}%)");
        }

        if (alignment == TrendAlignment.FullAlignment)
        {
            parts.Add("سیگنال قوی: تمام تایم‌فریم‌ها هم‌راستا هستند.");
        }
        else if (alignment == TrendAlignment.Conflicting)
        {
            parts.Add("هشدار: تناقض بین تایم‌فریم‌ها - احتیاط لازم است.");
        }

        return string.Join(Environment.NewLine, parts);
    }

    #endregion روند حرکت (Trend Analysis)

    #region میانگین حرکتی (Average True Range - ATR)

    /// <summary>
    /// محاسبه میانگین محدوده حقیقی (Average True Range - ATR) به روش کلاسیک
    /// </summary>
    /// <param name="candles">لیست کندل‌ها (مرتب شده به صورت صعودی بر اساس زمان)</param>
    /// <param name="period">دوره زمانی شاخص (پیش‌فرض: 14)</param>
    /// <returns>مقدار ATR فعلی (در صورت عدم کفایت داده، null بازگردانده می‌شود)</returns>
    public static decimal? CalculateAtr(IReadOnlyList<CandleDto>? candles, int period = 14)
    {
        // Period + 1 candles are needed because each true range uses the previous close, so index
        // 0 contributes only its close.
        if (candles == null || candles.Count < period + 1)
        {
            return null;
        }

        // محاسبه محدوده حقیقی برای اولین دوره
        decimal sumTr = 0m;
        for (int i = 1; i <= period; i++)
        {
            var tr = TrueRange(candles[i], candles[i - 1].Close);
            sumTr += tr;
        }

        // مقدار میانگین متحرک اولیه (SMA)
        decimal atr = sumTr / period;

        // محاسبه ATR برای بقیه کندل‌ها با روش هموارسازی ویلدر (Wilder's Smoothing)
        for (int i = period + 1; i < candles.Count; i++)
        {
            var tr = TrueRange(candles[i], candles[i - 1].Close);
            // This is Wilder smoothing, equivalent to an EMA with alpha 1/period. Example: period
            // 14, atr 10, tr 24 gives (130 + 24)/14 = 11.
            atr = ((atr * (period - 1)) + tr) / period;
        }

        return atr;
    }

    /// <summary>
    /// محاسبه محدوده حقیقی یک کندل (True Range - TR)
    /// </summary>
    /// <param name="candle">کندل فعلی</param>
    /// <param name="prevClose">قیمت پایانی کندل قبل</param>
    /// <returns>بزرگترین مقدار مطلق از سه شاخص تغییر حرکتی</returns>
    internal static decimal TrueRange(CandleDto candle, decimal prevClose)
    {
        var hl = candle.High - candle.Low;
        var hc = Math.Abs(candle.High - prevClose);
        var lc = Math.Abs(candle.Low - prevClose);
        // Using the previous close captures gaps between candles that High minus Low alone would
        // miss.
        return Math.Max(hl, Math.Max(hc, lc));
    }

    #endregion میانگین حرکتی (Average True Range - ATR)

    #region خطوط روند (Trendlines)

    /// <summary>
    /// شناسایی و محاسبه خطوط روند (روند افزایشی و کاهشی) از نقاط ساختاری بازار
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="strength">قدرت تشخیص ساختار بازار (پیشفرض: 5)</param>
    /// <param name="lookbackCount">تعداد نقاط ساختاری محاسبات روند (پیشفرض: 4)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست خطوط روند شناسایی شده</returns>
    public static List<TrendlineDto> DetectTrendlines(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, int lookbackCount = 4, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        if (lookbackCount < 2)
        {
            lookbackCount = 2;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var trendlinesList = new List<TrendlineDto>();

        // Two more candles than plain structure detection are required before trendlines are
        // attempted.
        int requiredCandles = (2 * strength) + 3;
        if (candleList.Count < requiredCandles)
        {
            return trendlinesList;
        }

        var structurePoints = DetectConfirmedMarketStructure(candleList, strength, deviationPercent);
        if (structurePoints.Count < 2)
        {
            return trendlinesList; // پیدا کردن خطوط روند نیاز به حداقل دو سقف یا دو کف تأیید شده دارد
        }

        // Lookback counts points of both types, so a small lookback can leave fewer than two highs
        // or lows and produce no line.
        var lastPoints = structurePoints.TakeLast(lookbackCount).ToList();

        // جداسازی سقف‌ها و کف‌های اخیر برای محاسبه روند
        var highs = lastPoints.Where(p => p.Type == SwingType.High).OrderByDescending(p => p.Time).Take(2).ToList();
        var lows = lastPoints.Where(p => p.Type == SwingType.Low).OrderByDescending(p => p.Time).Take(2).ToList();

        long maxTime = candleList[candleList.Count - 1].Time;

        // 1. محاسبه خطوط مقاومت (روند نزولی بر اساس 2 سقف اخیر)
        if (highs.Count >= 2)
        {
            var h2 = highs[1]; // قبل از آخر
            var h1 = highs[0]; // آخر

            long timeDiff = h1.Time - h2.Time;
            decimal priceDiff = h1.Price - h2.Price;
            // Slope is price per time unit. Zero or negative elapsed time gives a flat line
            // instead of dividing by zero.
            decimal slope = timeDiff > 0 ? priceDiff / timeDiff : 0m;

            long endTime = maxTime;
            // The line is projected from the latest point to the last candle's time. Example:
            // slope -0.01 over 3,600 units moves the price 36 down.
            decimal endPrice = h1.Price + (slope * (endTime - h1.Time));

            bool isBroken = CheckTrendlineBroken(candleList, h1, slope, TrendlineType.Resistance);

            trendlinesList.Add(new TrendlineDto
            {
                StartTime = h2.Time,
                StartPrice = h2.Price,
                EndTime = endTime,
                EndPrice = endPrice,
                Type = TrendlineType.Resistance,
                IsBroken = isBroken,
                Point1 = h2,
                Point2 = h1
            });
        }

        // 2. محاسبه خطوط حمایت (روند صعودی بر اساس 2 کف اخیر)
        if (lows.Count >= 2)
        {
            var l2 = lows[1]; // قبل از آخر
            var l1 = lows[0]; // آخر

            long timeDiff = l1.Time - l2.Time;
            decimal priceDiff = l1.Price - l2.Price;
            decimal slope = timeDiff > 0 ? priceDiff / timeDiff : 0m;

            long endTime = maxTime;
            decimal endPrice = l1.Price + (slope * (endTime - l1.Time));

            bool isBroken = CheckTrendlineBroken(candleList, l1, slope, TrendlineType.Support);

            trendlinesList.Add(new TrendlineDto
            {
                StartTime = l2.Time,
                StartPrice = l2.Price,
                EndTime = endTime,
                EndPrice = endPrice,
                Type = TrendlineType.Support,
                IsBroken = isBroken,
                Point1 = l2,
                Point2 = l1
            });
        }

        return trendlinesList;
    }

    /// <summary>
    /// The scan starts after the line's anchor point and uses closes only; a wick through the line
    /// does not count as a break.
    /// </summary>
    private static bool CheckTrendlineBroken(IList<CandleDto> candles, MarketStructurePoint lastPoint, decimal slope, TrendlineType type)
    {
        // بررسی اینکه آیا قیمت بعد از شکل‌گیری 2 سقف/کف آخر این خط را شکسته است یا خیر
        for (int i = lastPoint.CandleIndex + 1; i < candles.Count; i++)
        {
            var c = candles[i];
            long timeDiff = c.Time - lastPoint.Time;
            decimal linePrice = lastPoint.Price + (slope * timeDiff);

            if (type == TrendlineType.Resistance)
            {
                if (c.Close > linePrice)
                {
                    return true;
                }
            }
            else // Support
            {
                if (c.Close < linePrice)
                {
                    return true;
                }
            }
        }

        return false;
    }

    #endregion خطوط روند (Trendlines)

    #region تغییر ساختار (Break of Structure - BOS)

    /// <summary>
    /// شناسایی و محاسبه شکست ساختار (BOS) حرکت قیمت از نقاط ساختاری اخیر
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="strength">قدرت تشخیص ساختار بازار (پیشفرض: 5)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست شکست‌های ساختار شناسایی شده</returns>
    public static List<BreakOfStructureDto> DetectBreakOfStructure(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var bosEventsList = new List<BreakOfStructureDto>();

        int requiredCandles = (2 * strength) + 3;
        if (candleList.Count < requiredCandles)
        {
            return bosEventsList;
        }

        // BOS uses all structure points; the IsConfirmed checks below decide which ones arm a
        // break.
        var structurePoints = DetectMarketStructure(candleList, strength, deviationPercent);
        if (structurePoints.Count < 2)
        {
            return bosEventsList;
        }

        MarketStructurePoint? lastConfirmedHigh = null;
        MarketStructurePoint? lastConfirmedLow = null;

        bool isHighUpdatePending = false;
        bool isLowUpdatePending = false;

        // A lookup by candle index lets the single candle pass find swings in constant time.
        var swingPointsByIndex = structurePoints.ToLookup(p => p.CandleIndex);

        for (int i = 0; i < candleList.Count; i++)
        {
            if (swingPointsByIndex.Contains(i))
            {
                foreach (var sp in swingPointsByIndex[i])
                {
                    // Only HH and LL arm a break. FH, FL, LH and HL never trigger BOS, so the
                    // first swing of each side cannot be broken.
                    if (sp.Structure == StructureType.HH && sp.IsConfirmed)
                    {
                        lastConfirmedHigh = sp;
                        isHighUpdatePending = true;
                    }
                    else if (sp.Structure == StructureType.LL && sp.IsConfirmed)
                    {
                        lastConfirmedLow = sp;
                        isLowUpdatePending = true;
                    }
                }
            }

            // بررسی شکست سقف در جهت صعودی
            if (isHighUpdatePending && lastConfirmedHigh != null && i > lastConfirmedHigh.Value.CandleIndex)
            {
                var currentCandle = candleList[i];
                if (currentCandle.Close > lastConfirmedHigh.Value.Price)
                {
                    bosEventsList.Add(new BreakOfStructureDto
                    {
                        Time = currentCandle.Time,
                        Price = lastConfirmedHigh.Value.Price,
                        BreakPrice = currentCandle.Close,
                        Type = BOSType.Bullish,
                        CandleIndex = i,
                        BrokenStructure = lastConfirmedHigh.Value
                    });

                    // The pending flag is cleared after a break, so one swing yields at most one
                    // BOS until a newer HH or LL rearms it.
                    isHighUpdatePending = false;
                }
            }

            // بررسی شکست کف در جهت نزولی
            if (isLowUpdatePending && lastConfirmedLow != null && i > lastConfirmedLow.Value.CandleIndex)
            {
                var currentCandle = candleList[i];
                if (currentCandle.Close < lastConfirmedLow.Value.Price)
                {
                    bosEventsList.Add(new BreakOfStructureDto
                    {
                        Time = currentCandle.Time,
                        Price = lastConfirmedLow.Value.Price,
                        BreakPrice = currentCandle.Close,
                        Type = BOSType.Bearish,
                        CandleIndex = i,
                        BrokenStructure = lastConfirmedLow.Value
                    });

                    isLowUpdatePending = false;
                }
            }
        }

        return bosEventsList;
    }

    /// <summary>
    /// شناسایی شکست‌های ساختار تأیید شده تنها (دارای کندل تأیید کننده بعد از شکست)
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="strength">قدرت تشخیص ساختار</param>
    /// <param name="confirmationCandles">تعداد کندل مورد نیاز برای تأیید شکست ساختار (پیشفرض: 1)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست شکست‌های ساختار تأیید شده</returns>
    public static List<BreakOfStructureDto> DetectConfirmedBOS(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, int confirmationCandles = 1, decimal deviationPercent = 0m)
    {
        // There is no null check before enumeration here, so a null input throws from ToList
        // rather than ArgumentNullException.
        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var allBosEvents = DetectBreakOfStructure(candleList, strength, deviationPercent);

        // A break counts as confirmed only when at least confirmationCandles candles exist after
        // it. Example: index 98 of 100 with one confirmation passes.
        return allBosEvents.Where(bos => bos.CandleIndex + confirmationCandles < candleList.Count).ToList();
    }

    /// <summary>
    /// محاسبه آمار شکست‌های ساختار
    /// </summary>
    public static BOSStatistics CalculateBOSStatistics(IEnumerable<BreakOfStructureDto> bosEvents)
    {
        var bosList = bosEvents.ToList();
        if (bosList.Count == 0)
        {
            return new BOSStatistics { TotalCount = 0, DominantDirection = "نامشخص" };
        }

        var bullishCount = bosList.Count(b => b.Type == BOSType.Bullish);
        var bearishCount = bosList.Count(b => b.Type == BOSType.Bearish);

        string dominantDirection = bullishCount > bearishCount ? "صعودی" : (bearishCount > bullishCount ? "نزولی" : "خنثی");

        return new BOSStatistics
        {
            TotalCount = bosList.Count,
            BullishCount = bullishCount,
            BearishCount = bearishCount,
            DominantDirection = dominantDirection
        };
    }

    #endregion تغییر ساختار (Break of Structure - BOS)

    #region تغییر کاراکتر (Change of Character - CHOCH)

    /// <summary>
    /// شناسایی و محاسبه تغییر کاراکتر (CHOCH) با برگشت ساختار شکست‌های قیمت
    /// </summary>
    /// <param name="candles">لیست کندل‌ها</param>
    /// <param name="strength">قدرت تشخیص ساختار بازار (پیشفرض: 5)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست برگشت‌های ساختار شناسایی شده</returns>
    public static List<ChangeOfCharacterDto> DetectCHOCH(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var chochEventsList = new List<ChangeOfCharacterDto>();

        var bosEvents = DetectBreakOfStructure(candleList, strength, deviationPercent);
        if (bosEvents.Count < 2)
        {
            return chochEventsList; // برای شناسایی تغییر کاراکتر حداقل دو شکست ساختار لازم است
        }

        string currentTrendDirection = "خنثی";
        BOSType? lastBosType = null;
        int consecutiveSameBosCount = 0;

        foreach (var bos in bosEvents)
        {
            // The first BOS only seeds the trend, so a reversal can be recognized from the second
            // BOS onward.
            if (currentTrendDirection != "خنثی" && lastBosType.HasValue)
            {
                bool isReversal = false;
                CHOCHType reversalType = CHOCHType.BullishReversal;

                // اگر روند قبلی نزولی بوده و الان شکست صعودی دیده شده، یعنی برگشت به صعودی
                if (currentTrendDirection == "نزولی" && bos.Type == BOSType.Bullish)
                {
                    isReversal = true;
                    reversalType = CHOCHType.BullishReversal;
                }
                // اگر روند قبلی صعودی بوده و الان شکست نزولی دیده شده، یعنی برگشت به نزولی
                else if (currentTrendDirection == "صعودی" && bos.Type == BOSType.Bearish)
                {
                    isReversal = true;
                    reversalType = CHOCHType.BearishReversal;
                }

                if (isReversal && bos.Type != lastBosType)
                {
                    chochEventsList.Add(new ChangeOfCharacterDto
                    {
                        Time = bos.Time,
                        Price = bos.Price,
                        BreakPrice = bos.BreakPrice,
                        Type = reversalType,
                        CandleIndex = bos.CandleIndex,
                        BrokenStructure = bos.BrokenStructure,
                        RelatedBOS = bos,
                        PreviousTrend = currentTrendDirection
                    });

                    // A reversal resets the run to one; the trend flips only after a second
                    // same-direction BOS.
                    consecutiveSameBosCount = 1;
                }
                else
                {
                    consecutiveSameBosCount++;
                }
            }
            else
            {
                consecutiveSameBosCount = 1;
            }

            // اگر دو شکست متوالی هم جهت با هم وجود داشته باشند، روند قبلی عوض می‌شود
            if (consecutiveSameBosCount >= 2 || lastBosType == null)
            {
                currentTrendDirection = bos.Type == BOSType.Bullish ? "صعودی" : "نزولی";
            }

            lastBosType = bos.Type;
        }

        return chochEventsList;
    }

    #endregion تغییر کاراکتر (Change of Character - CHOCH)

    #region تحلیل یکپارچه ساختار بازار (Market Structure Analysis)

    /// <summary>
    /// تحلیل یکپارچه ساختار بازار شامل تمامی اجزا: نقاط ساختاری، خطوط روند، شکست ساختار و برگشت ساختار
    /// </summary>
    /// <param name="candles">لیست کندل‌های تاریخی</param>
    /// <param name="strength">قدرت شناسایی ساختار بازار</param>
    /// <param name="lookbackCount">تعداد نقاط ساختاری اخیر برای محاسبه روند</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>نتیجه تحلیل یکپارچه ساختار بازار</returns>
    public static MarketStructureAnalysisResult AnalyzeMarketStructure(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, int lookbackCount = 4, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();

        var structurePoints = DetectMarketStructure(candleList, strength, deviationPercent);
        // BOS and CHOCH are computed separately, so structure detection runs several times on the
        // same candles.
        var bosEvents = DetectBreakOfStructure(candleList, strength, deviationPercent);
        var chochEvents = DetectCHOCH(candleList, strength, deviationPercent);
        var trendlines = DetectTrendlines(candleList, strength, lookbackCount, deviationPercent);

        var invalidatedTrendlines = new List<TrendlineDto>();
        var activeTrendlines = new List<TrendlineDto>();

        // بررسی شکست خطوط روند بر اساس شکست ساختار
        foreach (var line in trendlines)
        {
            bool isInvalidated = false;
            BreakOfStructureDto? invalidatingBos = null;

            foreach (var bos in bosEvents)
            {
                // Only breaks after the line's second anchor can invalidate it.
                if (bos.Time <= line.Point2.Time)
                {
                    continue;
                }

                if (bos.Type == BOSType.Bullish && line.Type == TrendlineType.Resistance)
                {
                    // The comparison uses the line's projected end price, not its price at the BOS
                    // time.
                    if (bos.BreakPrice > line.EndPrice)
                    {
                        isInvalidated = true;
                        invalidatingBos = bos;
                        break;
                    }
                }
                else if (bos.Type == BOSType.Bearish && line.Type == TrendlineType.Support)
                {
                    if (bos.BreakPrice < line.EndPrice)
                    {
                        isInvalidated = true;
                        invalidatingBos = bos;
                        break;
                    }
                }
            }

            if (isInvalidated && invalidatingBos.HasValue)
            {
                var invalidated = line.WithInvalidation(invalidatingBos.Value);
                // Invalidated lines appear in both lists; the active list holds them in their
                // marked form.
                activeTrendlines.Add(invalidated);
                invalidatedTrendlines.Add(invalidated);
            }
            else
            {
                activeTrendlines.Add(line);
            }
        }

        // محاسبه روند جاری بازار بر اساس آخرین تغییر ساختاری
        string currentTrend = "خنثی";
        if (chochEvents.Count > 0)
        {
            // The latest CHOCH takes priority over the latest BOS in setting the current trend.
            currentTrend = chochEvents[chochEvents.Count - 1].Type == CHOCHType.BullishReversal ? "صعودی" : "نزولی";
        }
        else if (bosEvents.Count > 0)
        {
            currentTrend = bosEvents[bosEvents.Count - 1].Type == BOSType.Bullish ? "صعودی" : "نزولی";
        }

        return new MarketStructureAnalysisResult
        {
            StructurePoints = structurePoints,
            BOSEvents = bosEvents,
            CHOCHEvents = chochEvents,
            Trendlines = activeTrendlines,
            InvalidatedTrendlines = invalidatedTrendlines,
            CurrentTrend = currentTrend,
            BOSStats = CalculateBOSStatistics(bosEvents)
        };
    }

    #endregion تحلیل یکپارچه ساختار بازار (Market Structure Analysis)

    #region اردر بلاک‌های بازار (Order Blocks) - Institutional Areas

    /// <summary>
    /// شناسایی اردر بلاک‌های صعودی و نزولی بازار بر اساس گپ ارزش منصفانه (FVG).
    /// اردر بلاک آخرین کندل مخالف قبل از شروع حرکت قوی است که به FVG منجر شده است.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="strength">قدرت شناسایی ساختار قیمت برای تأیید شکست.</param>
    /// <param name="requireFreshFVG">اگر true باشد، فقط اردر بلاک‌هایی که از گپ مصرف‌نشده حاصل شده‌اند شناسایی می‌شوند.</param>
    /// <param name="requireBOS">اگر true باشد، فقط اردر بلاک‌هایی که بعد از آن‌ها شکست ساختار (BOS/MSS) در جهت حرکت رخ داده باشد شناسایی می‌شوند.</param>
    /// <param name="useColorCoding">تعیین رنگ اردر بلاک صعودی/نزولی در خاصیت Color.</param>
    /// <param name="requireColorPolarity">اگر true باشد، قطبیت رنگ کندل مخالف گپ در نظر گرفته می‌شود (گپ صعودی نیازمند کندل نزولی است).</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation).</param>
    /// <returns>لیست اردر بلاک‌های شناسایی شده.</returns>
    public static List<OrderBlockDto> DetectOrderBlocks(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, bool useColorCoding = true, bool requireColorPolarity = false, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var orderBlocks = new List<OrderBlockDto>();

        // The order block sits before the gap's middle candle, so a full four-candle pattern is
        // needed.
        if (candleList.Count < 4)
        {
            return orderBlocks;
        }

        // 1. شناسایی گپ ارزش منصفانه همراه با وضعیت مصرف (Mitigation)
        var fvgsWithMitigation = FindFairValueGapsWithMitigationStatus(candleList, useColorCoding: true);
        if (fvgsWithMitigation.Count == 0)
        {
            return orderBlocks;
        }

        // 2. شناسایی نقاط ساختار بازار سقف و کف
        var structurePoints = DetectMarketStructure(candleList, strength, deviationPercent);
        var structureHighs = structurePoints.Where(p => p.Structure == StructureType.HH || p.Structure == StructureType.FH).ToList();
        var structureLows = structurePoints.Where(p => p.Structure == StructureType.LL || p.Structure == StructureType.FL).ToList();

        // 3. شناسایی شکست‌های ساختار
        List<BreakOfStructureDto>? bosEvents = null;
        HashSet<int>? bosCandleIndices = null;
        if (requireBOS)
        {
            bosEvents = DetectBreakOfStructure(candleList, strength, deviationPercent);
            bosCandleIndices = new HashSet<int>(bosEvents.Select(b => b.CandleIndex));
        }

        // نگاشت زمان به ایندکس کندل‌ها برای دسترسی سریع
        var timeToIndexMap = new Dictionary<long, int>();
        for (int i = 0; i < candleList.Count; i++)
        {
            // If candle times repeat, the later index wins, which can shift the order block
            // position.
            timeToIndexMap[candleList[i].Time] = i;
        }

        // Middle-candle indices are collected first so a candle that forms its own gap can be
        // rejected as an order block.
        var midCandleFvgIndices = new HashSet<int>();
        foreach (var fvgWithMitigation in fvgsWithMitigation)
        {
            if (timeToIndexMap.TryGetValue(fvgWithMitigation.StartTime, out int fvgMidIdx))
            {
                midCandleFvgIndices.Add(fvgMidIdx);
            }
        }

        foreach (var gap in fvgsWithMitigation)
        {
            if (requireFreshFVG && gap.IsMitigated)
            {
                continue;
            }

            if (!timeToIndexMap.TryGetValue(gap.StartTime, out int fvgMidIdx))
            {
                continue;
            }

            // اردر بلاک کندل ماقبل کندل میانی FVG است.
            int obIdx = fvgMidIdx - 1;
            if (obIdx < 0)
            {
                continue;
            }

            // کندلی که خودش کندل میانی یک گپ است نمی‌تواند اردر بلاک باشد
            if (midCandleFvgIndices.Contains(obIdx))
            {
                continue;
            }

            var obCandle = candleList[obIdx];
            OrderBlockType? obType = null;

            // تعیین نوع اردر بلاک (صعودی/نزولی) بر اساس نوع FVG و مشخصات کندل
            if (gap.Type == GapType.Bullish)
            {
                if (requireColorPolarity)
                {
                    // در گپ صعودی، اردر بلاک باید نزولی باشد (Close < Open)
                    if (obCandle.Close < obCandle.Open)
                    {
                        obType = OrderBlockType.Bullish;
                    }
                }
                else
                {
                    obType = OrderBlockType.Bullish;
                }
            }
            else // GapType.Bearish
            {
                if (requireColorPolarity)
                {
                    // در گپ نزولی، اردر بلاک باید صعودی باشد (Close > Open)
                    if (obCandle.Close > obCandle.Open)
                    {
                        obType = OrderBlockType.Bearish;
                    }
                }
                else
                {
                    obType = OrderBlockType.Bearish;
                }
            }

            if (!obType.HasValue)
            {
                continue;
            }

            // This is the gap's third candle; the confirming structure must form strictly after
            // it.
            int fvgEndIndex = fvgMidIdx + 1;

            // ✅ تأیید ساختار بعد از FVG
            // در بازار صعودی: باید بعد از پایان گپ یک سقف ساختاری (HH/FH) شکل گرفته باشد.
            // در بازار نزولی: باید بعد از پایان گپ یک کف ساختاری (LL/FL) شکل گرفته باشد.
            int firstStructureBreakIndex = -1;
            if (obType == OrderBlockType.Bullish)
            {
                var sp = structureHighs.Where(p => p.CandleIndex > fvgEndIndex).OrderBy(p => p.CandleIndex).FirstOrDefault();
                // FirstOrDefault returns a default struct when nothing matches; Time 0 is taken as
                // not found, assuming no real candle has time 0.
                if (sp.Time > 0)
                {
                    firstStructureBreakIndex = sp.CandleIndex;
                }
            }
            else
            {
                var sp = structureLows.Where(p => p.CandleIndex > fvgEndIndex).OrderBy(p => p.CandleIndex).FirstOrDefault();
                if (sp.Time > 0)
                {
                    firstStructureBreakIndex = sp.CandleIndex;
                }
            }

            if (firstStructureBreakIndex == -1)
            {
                continue;
            }

            // ✅ شکست ساختار (BOS Filter)
            bool hasConfirmedBos = false;
            if (requireBOS && bosCandleIndices != null)
            {
                // بررسی شکست ساختار از کندل پایانی گپ به بعد به عنوان تأیید اردر بلاک
                int searchStart = fvgEndIndex;
                for (int i = searchStart; i < candleList.Count; i++)
                {
                    if (bosCandleIndices.Contains(i))
                    {
                        // Only the first BOS at an index is checked; a second BOS of the other
                        // type at the same candle is ignored.
                        var bos = bosEvents!.First(b => b.CandleIndex == i);
                        if ((obType == OrderBlockType.Bullish && bos.Type == BOSType.Bullish) ||
                            (obType == OrderBlockType.Bearish && bos.Type == BOSType.Bearish))
                        {
                            hasConfirmedBos = true;
                            break;
                        }
                    }
                }

                if (!hasConfirmedBos)
                {
                    continue; // فیلتر شده توسط شرط BOS
                }
            }

            string color = useColorCoding ? (obType == OrderBlockType.Bullish ? BullishOrderBlockColor : BearishOrderBlockColor) : DefaultGapColor;

            // رنج اردر بلاک:
            // صعودی: از High تا Close
            // نزولی: از Close تا Low
            decimal topForObject = obType == OrderBlockType.Bullish ? obCandle.High : obCandle.Close;
            decimal bottomForObject = obType == OrderBlockType.Bullish ? obCandle.Close : obCandle.Low;

            orderBlocks.Add(new OrderBlockDto(
                obCandle.Time,
                topForObject,
                bottomForObject,
                obType.Value,
                obIdx,
                color,
                false,
                0m,
                hasConfirmedBos,
                true,
                firstStructureBreakIndex,
                null));
        }

        return orderBlocks;
    }

    /// <summary>
    /// دریافت اطلاعات اشکال‌زدایی (Debug) برای بررسی مراحل شناسایی اردر بلاک یک کندل خاص از دیدگاه برنامه‌نویس.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="candleIndex">شماره کندل مورد نظر برای بررسی مراحل.</param>
    /// <param name="strength">قدرت شناسایی ساختار قیمت.</param>
    /// <param name="requireFreshFVG">وضعیت فیلتر Fresh FVG.</param>
    /// <param name="requireBOS">وضعیت فیلتر BOS.</param>
    /// <param name="requireColorPolarity">وضعیت فیلتر قطبیت رنگ کندل.</param>
    /// <param name="consumptionType">روش مصرف (Mitigation) اردر بلاک.</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation).</param>
    /// <returns>یک متن ساختاریافته و کاملاً توضیحی (به زبان فارسی) از تمام مراحل شناسایی/رد شناسایی.</returns>
    public static string GetOrderBlockDebugInfo(IEnumerable<CandleDto> candles, int candleIndex, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, bool requireColorPolarity = false, OrderBlockConsumptionType consumptionType = OrderBlockConsumptionType.ShadowTouch, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var sb = new System.Text.StringBuilder();

        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"تحلیل اردر بلاک برای کندل شماره {candleIndex}");
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine();

        if (candleIndex < 0 || candleIndex >= candleList.Count)
        {
            sb.AppendLine($"❌ خطا: شماره کندل نامعتبر است ({candleIndex}) | تعداد کل کندل‌ها: {candleList.Count}");
            return sb.ToString();
        }

        var targetCandle = candleList[candleIndex];
        bool isGreen = targetCandle.Close > targetCandle.Open;
        bool isRed = targetCandle.Close < targetCandle.Open;
        string colorDesc = isGreen ? "صعودی (سبز)" : (isRed ? "نزولی (قرمز)" : "دوجی");

        sb.AppendLine($"📊 اطلاعات کندل");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        sb.AppendLine($"   زمان: {targetCandle.Time}");
        sb.AppendLine($"   باز: {targetCandle.Open} | بالا: {targetCandle.High} | پایین: {targetCandle.Low} | بسته: {targetCandle.Close}");
        sb.AppendLine($"   نوع کندل: {colorDesc}");
        sb.AppendLine();

        // The debug report assumes the target candle is the order block, so its gap middle would
        // be the next candle.
        int expectedFvgMiddle = candleIndex + 1;

        // ─── مرحله ۱: بررسی گپ ارزش منصفانه ───
        var gaps = FindFairValueGapsWithMitigationStatus(candleList, useColorCoding: true);
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۱: شناسایی گپ ارزش منصفانه | تعداد کل: {gaps.Count}");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");

        var candleIndexByTime = new Dictionary<long, int>();
        for (int i = 0; i < candleList.Count; i++)
        {
            candleIndexByTime[candleList[i].Time] = i;
        }

        var fvgMidIndices = new HashSet<int>();
        foreach (var gap in gaps)
        {
            if (candleIndexByTime.TryGetValue(gap.StartTime, out int middleIdx)) fvgMidIndices.Add(middleIdx);
        }

        if (fvgMidIndices.Contains(candleIndex))
        {
            sb.AppendLine($"   ❌ این کندل، کندل میانی یک گپ است");
            sb.AppendLine($"   • کندل میانی FVG نمی‌تواند اردر بلاک باشد (خودش گپ را ایجاد کرده)");
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (کندل میانی گپ)");
            return sb.ToString();
        }

        GapDto? targetGap = null;
        int? fvgMiddleIndex = null;
        foreach (var gap in gaps)
        {
            if (candleIndexByTime.TryGetValue(gap.StartTime, out int middleIdx))
            {
                if (middleIdx - 1 == candleIndex)
                {
                    targetGap = gap;
                    fvgMiddleIndex = middleIdx;
                    break;
                }
            }
        }

        if (!targetGap.HasValue)
        {
            sb.AppendLine($"   ❌ گپی یافت نشد که این کندل اردر بلاک آن باشد");
            sb.AppendLine($"   • برای اینکه این کندل اردر بلاک باشد، گپ باید در شماره {expectedFvgMiddle} باشد");
            sb.AppendLine();
            var nearbyGaps = gaps.Where(g => candleIndexByTime.TryGetValue(g.StartTime, out int idx) && Math.Abs(idx - expectedFvgMiddle) <= 3).ToList();
            if (nearbyGaps.Any())
            {
                sb.AppendLine($"   گپ‌های نزدیک:");
                foreach (var g in nearbyGaps)
                {
                    if (candleIndexByTime.TryGetValue(g.StartTime, out int idx))
                    {
                        string gType = g.Type == GapType.Bullish ? "صعودی" : "نزولی";
                        sb.AppendLine($"      • گپ در شماره {idx} (اردر بلاک: {idx - 1}) | نوع: {gType}");
                    }
                }
            }
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (گپ یافت نشد)");
            return sb.ToString();
        }

        string typeStr = targetGap.Value.Type == GapType.Bullish ? "صعودی" : "نزولی";
        string mitigationStr = targetGap.Value.IsMitigated ? "مصرف‌شده" : "تازه";
        sb.AppendLine($"   ✅ گپ یافت شد");
        sb.AppendLine($"      نوع: {typeStr} | شماره میانی: {fvgMiddleIndex} | وضعیت: {mitigationStr}");
        sb.AppendLine();

        // ─── مرحله ۲: تازگی (Fresh FVG) ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine("مرحله ۲: بررسی تازگی گپ");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        if (requireFreshFVG && targetGap.Value.IsMitigated)
        {
            sb.AppendLine($"   ❌ گپ مصرف شده و تازگی الزامی است");
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (گپ مصرف‌شده)");
            return sb.ToString();
        }
        if (requireFreshFVG)
        {
            sb.AppendLine($"   ✅ گپ تازه است");
        }
        else
        {
            sb.AppendLine($"   ⏭️ بررسی تازگی غیرفعال است");
        }
        sb.AppendLine();

        // ─── مرحله ۳: قطبیت رنگ کندل ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۳: تأیید رنگ کندل (قطبیت رنگ: {(requireColorPolarity ? "الزامی" : "غیرفعال")})");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");

        OrderBlockType? obType = null;
        if (targetGap.Value.Type == GapType.Bullish)
        {
            if (requireColorPolarity)
            {
                if (isRed)
                {
                    obType = OrderBlockType.Bullish;
                    sb.AppendLine($"   ✅ گپ صعودی + کندل نزولی = اردر بلاک صعودی");
                }
                else
                {
                    sb.AppendLine($"   ❌ گپ صعودی نیاز به کندل نزولی دارد (قطبیت رنگ فعال است)");
                    sb.AppendLine($"      بسته ({targetCandle.Close}) باید کمتر از باز ({targetCandle.Open}) باشد");
                    sb.AppendLine();
                    sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (رنگ کندل اشتباه)");
                    return sb.ToString();
                }
            }
            else
            {
                obType = OrderBlockType.Bullish;
                sb.AppendLine($"   ✅ گپ صعودی → اردر بلاک صعودی (رنگ کندل: {colorDesc})");
                sb.AppendLine($"   ⏭️ قطبیت رنگ غیرفعال - رنگ کندل اهمیتی ندارد");
            }
        }
        else
        {
            if (requireColorPolarity)
            {
                if (isGreen)
                {
                    obType = OrderBlockType.Bearish;
                    sb.AppendLine($"   ✅ گپ نزولی + کندل صعودی = اردر بلاک نزولی");
                }
                else
                {
                    sb.AppendLine($"   ❌ گپ نزولی نیاز به کندل صعودی دارد (قطبیت رنگ فعال است)");
                    sb.AppendLine($"      بسته ({targetCandle.Close}) باید بیشتر از باز ({targetCandle.Open}) باشد");
                    sb.AppendLine();
                    sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (رنگ کندل اشتباه)");
                    return sb.ToString();
                }
            }
            else
            {
                obType = OrderBlockType.Bearish;
                sb.AppendLine($"   ✅ گپ نزولی → اردر بلاک نزولی (رنگ کندل: {colorDesc})");
                sb.AppendLine($"   ⏭️ قطبیت رنگ غیرفعال - رنگ کندل اهمیتی ندارد");
            }
        }
        sb.AppendLine();

        // ─── مرحله ۴: تأیید ساختار (سقف/کف پس از پایان گپ FVG) ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۴: تأیید ساختار (سقف/کف بعد از گپ)");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");

        var structurePoints = DetectMarketStructure(candleList, strength, deviationPercent);
        var structureHighs = structurePoints.Where(p => p.Structure == StructureType.HH || p.Structure == StructureType.FH).ToList();
        var structureLows = structurePoints.Where(p => p.Structure == StructureType.LL || p.Structure == StructureType.FL).ToList();

        int fvgEndIndex = fvgMiddleIndex.Value + 1;
        sb.AppendLine($"   پایان گپ: شماره {fvgEndIndex}");
        sb.AppendLine($"   ساختار باید بعد از شماره {fvgEndIndex} باشد");
        sb.AppendLine();

        bool hasConfirmedStructure = false;
        int firstStructureIndex = -1;

        if (obType == OrderBlockType.Bullish)
        {
            sb.AppendLine($"   جستجوی سقف (HH/FH) بعد از گپ...");
            var confirmedHighs = structureHighs.Where(p => p.CandleIndex > fvgEndIndex).OrderBy(p => p.CandleIndex).ToList();
            hasConfirmedStructure = confirmedHighs.Any();
            if (hasConfirmedStructure)
            {
                var first = confirmedHighs.First();
                firstStructureIndex = first.CandleIndex;
                sb.AppendLine($"   ✅ {confirmedHighs.Count} سقف بالاتر یافت شد:");
                foreach (var p in confirmedHighs.Take(3))
                {
                    sb.AppendLine($"      • شماره {p.CandleIndex} | قیمت: {p.Price}");
                }
            }
            else
            {
                sb.AppendLine($"   ❌ سقف بالاتر بعد از شماره {fvgEndIndex} یافت نشد");
                var wrongHighs = structureHighs.Where(p => p.CandleIndex >= fvgMiddleIndex.Value - 2 && p.CandleIndex <= fvgEndIndex).ToList();
                if (wrongHighs.Any())
                {
                    sb.AppendLine($"   ⚠️ سقف بالاتر قبل یا روی گپ پیدا شد (نامعتبر):");
                    foreach (var p in wrongHighs)
                    {
                        sb.AppendLine($"      • شماره {p.CandleIndex} (کمتر یا مساوی {fvgEndIndex})");
                    }
                }
            }
        }
        else
        {
            sb.AppendLine($"   جستجوی کف (LL/FL) بعد از گپ...");
            var confirmedLows = structureLows.Where(p => p.CandleIndex > fvgEndIndex).OrderBy(p => p.CandleIndex).ToList();
            hasConfirmedStructure = confirmedLows.Any();
            if (hasConfirmedStructure)
            {
                var first = confirmedLows.First();
                firstStructureIndex = first.CandleIndex;
                sb.AppendLine($"   ✅ {confirmedLows.Count} کف پایین‌تر یافت شد:");
                foreach (var p in confirmedLows.Take(3))
                {
                    sb.AppendLine($"      • شماره {p.CandleIndex} | قیمت: {p.Price}");
                }
            }
            else
            {
                sb.AppendLine($"   ❌ کف پایین‌تر بعد از شماره {fvgEndIndex} یافت نشد");
                var wrongLows = structureLows.Where(p => p.CandleIndex >= fvgMiddleIndex.Value - 2 && p.CandleIndex <= fvgEndIndex).ToList();
                if (wrongLows.Any())
                {
                    sb.AppendLine($"   ⚠️ کف پایین‌تر قبل یا روی گپ پیدا شد (نامعتبر):");
                    foreach (var p in wrongLows)
                    {
                        sb.AppendLine($"      • شماره {p.CandleIndex} (کمتر یا مساوی {fvgEndIndex})");
                    }
                }
            }
        }
        sb.AppendLine();

        if (!hasConfirmedStructure)
        {
            sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (ساختار تأیید نشد)");
            return sb.ToString();
        }

        // ─── مرحله ۵: تأیید BOS بعد از گپ FVG ───
        if (requireBOS)
        {
            sb.AppendLine($"═══════════════════════════════════════════════════════════════");
            sb.AppendLine("مرحله ۵: تأیید شکست ساختار");
            sb.AppendLine($"───────────────────────────────────────────────────────────────");
            var bosEvents = DetectBreakOfStructure(candleList, strength, deviationPercent);
            bool foundAfterGap = false;
            // Unlike DetectOrderBlocks, which starts at the third candle, this search starts at
            // the middle index + 1, also the third candle, so both agree.
            int searchStart = fvgMiddleIndex.Value + 1;
            for (int i = searchStart; i < candleList.Count; i++)
            {
                var eventsAtIndex = bosEvents.Where(b => b.CandleIndex == i);
                if (eventsAtIndex.Any())
                {
                    var bos = eventsAtIndex.First();
                    if ((obType == OrderBlockType.Bullish && bos.Type == BOSType.Bullish) ||
                        (obType == OrderBlockType.Bearish && bos.Type == BOSType.Bearish))
                    {
                        foundAfterGap = true;
                        string bosType = bos.Type == BOSType.Bullish ? "صعودی" : "نزولی";
                        sb.AppendLine($"   ✅ شکست ساختار یافت شد: شماره {i} | نوع: {bosType}");
                        break;
                    }
                }
            }
            if (!foundAfterGap)
            {
                sb.AppendLine($"   ❌ شکست ساختار مطابق بعد از گپ یافت نشد");
                sb.AppendLine();
                sb.AppendLine($"🔴 نتیجه: اردر بلاک نیست (شکست ساختار یافت نشد)");
                return sb.ToString();
            }
            sb.AppendLine();
        }

        string obTypeStr = obType == OrderBlockType.Bullish ? "صعودی" : "نزولی";
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"🟢 نتیجه: اردر بلاک {obTypeStr} تأیید شد!");
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine();

        // ─── مرحله آخر: بررسی نفوذ و تازگی قیمت بر اساس رنج اردر بلاک و حالت مصرف ───
        string consumeTypeStr = consumptionType switch
        {
            OrderBlockConsumptionType.ShadowTouch => "ورود شدو (ShadowTouch)",
            OrderBlockConsumptionType.CloseInside => "بسته شدن داخل (CloseInside)",
            OrderBlockConsumptionType.FullCandleBreak => "عبور کامل کندل (FullCandleBreak)",
            OrderBlockConsumptionType.FullShadowBreak => "عبور کامل شدو (FullShadowBreak)",
            _ => "ورود شدو (ShadowTouch)"
        };
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine("مرحله آخر: بررسی وضعیت مصرف (تازگی) اردر بلاک");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        sb.AppendLine($"   معیار مصرف: {consumeTypeStr}");

        // Consumption is checked only after the confirming structure, so the run-up that formed
        // the structure is not counted.
        int searchStartIndex = (firstStructureIndex >= 0) ? (firstStructureIndex + 1) : (fvgEndIndex + 1);
        sb.AppendLine($"   شروع بررسی از کندل: #{searchStartIndex} (بعد از تأیید ساختار در #{firstStructureIndex})");

        decimal obTop = obType == OrderBlockType.Bullish ? targetCandle.High : targetCandle.Close;
        decimal obBottom = obType == OrderBlockType.Bullish ? targetCandle.Close : targetCandle.Low;
        decimal obSize = obTop - obBottom;
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ناحیه اردر بلاک: {0:N2} - {1:N2} (سایز: {2:N2})", obBottom, obTop, obSize));
        sb.AppendLine();

        bool mitigated = false;
        decimal mitPercent = 0m;
        int mitIdx = -1;

        for (int j = searchStartIndex; j < candleList.Count; j++)
        {
            var c = candleList[j];
            bool hasCrossed = false;
            decimal pen = 0m;

            if (obType == OrderBlockType.Bullish)
            {
                switch (consumptionType)
                {
                    case OrderBlockConsumptionType.ShadowTouch:
                        if (c.Low <= obTop)
                        {
                            hasCrossed = true;
                            pen = obTop - c.Low;
                        }
                        break;

                    case OrderBlockConsumptionType.CloseInside:
                        if (c.Close >= obBottom && c.Close <= obTop)
                        {
                            hasCrossed = true;
                            pen = obTop - c.Close;
                        }
                        break;

                    case OrderBlockConsumptionType.FullCandleBreak:
                        if (c.Close < obBottom)
                        {
                            hasCrossed = true;
                            pen = obSize;
                        }
                        break;

                    case OrderBlockConsumptionType.FullShadowBreak:
                        if (c.Low < obBottom)
                        {
                            hasCrossed = true;
                            pen = obTop - c.Low;
                        }
                        break;
                }
            }
            else
            {
                switch (consumptionType)
                {
                    case OrderBlockConsumptionType.ShadowTouch:
                        if (c.High >= obBottom)
                        {
                            hasCrossed = true;
                            pen = c.High - obBottom;
                        }
                        break;

                    case OrderBlockConsumptionType.CloseInside:
                        if (c.Close >= obBottom && c.Close <= obTop)
                        {
                            hasCrossed = true;
                            pen = c.Close - obBottom;
                        }
                        break;

                    case OrderBlockConsumptionType.FullCandleBreak:
                        if (c.Close > obTop)
                        {
                            hasCrossed = true;
                            pen = obSize;
                        }
                        break;

                    case OrderBlockConsumptionType.FullShadowBreak:
                        if (c.High > obTop)
                        {
                            hasCrossed = true;
                            pen = c.High - obBottom;
                        }
                        break;
                }
            }

            if (hasCrossed)
            {
                mitigated = true;
                // A zero-size zone reports 0 percent rather than dividing by zero.
                mitPercent = obSize > 0 ? Math.Min(100m, (pen / obSize) * 100m) : 0m;
                mitIdx = j;
                break;
            }
        }

        if (mitigated)
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ❌ مصرف‌شده در کندل #{0} | درصد نفوذ: {1:N0}%", mitIdx, mitPercent));
            sb.AppendLine();
            sb.AppendLine($"═══════════════════════════════════════════════════════════════");
            sb.AppendLine($"📊 وضعیت نهایی: اردر بلاک {obTypeStr} - مصرف‌شده (رنگ: کم‌رنگ)");
            sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        }
        else
        {
            sb.AppendLine($"   ✅ تازه - هیچ کندلی از #{searchStartIndex} تا #{candleList.Count - 1} با معیار {consumeTypeStr} به ناحیه نرسیده");
            sb.AppendLine();
            sb.AppendLine($"═══════════════════════════════════════════════════════════════");
            sb.AppendLine($"📊 وضعیت نهایی: اردر بلاک {obTypeStr} - تازه (رنگ: پررنگ)");
            sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        }

        return sb.ToString();
    }

    /// <summary>
    /// شناسایی اردر بلاک‌ها با محاسبه وضعیت مصرف (Mitigation) آنها در کندل‌های آتی.
    /// برای هر اردر بلاک، وضعیت و درصد مصرف شدن محاسبه و ذخیره می‌شود.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="strength">قدرت شناسایی ساختار قیمت.</param>
    /// <param name="requireFreshFVG">وضعیت فیلتر Fresh FVG.</param>
    /// <param name="requireBOS">وضعیت فیلتر BOS.</param>
    /// <param name="useColorCoding">وضعیت رنگ‌بندی.</param>
    /// <param name="requireColorPolarity">وضعیت فیلتر قطبیت رنگ کندل.</param>
    /// <param name="consumptionType">روش مصرف (Mitigation) اردر بلاک.</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation).</param>
    /// <returns>لیست اردر بلاک‌های همراه با وضعیت مصرف شدن و مشخصات مصرف.</returns>
    public static List<OrderBlockDto> DetectOrderBlocksWithMitigationStatus(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, bool useColorCoding = true, bool requireColorPolarity = false, OrderBlockConsumptionType consumptionType = OrderBlockConsumptionType.ShadowTouch, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var orderBlocks = DetectOrderBlocks(candleList, strength, requireFreshFVG, requireBOS, useColorCoding, requireColorPolarity, deviationPercent);
        var result = new List<OrderBlockDto>();

        foreach (var ob in orderBlocks)
        {
            var (isMitigated, mitigationPercent, consumptionMode) = CheckOrderBlockConsumption(ob, candleList, consumptionType);
            result.Add(ob.WithMitigationStatus(isMitigated, mitigationPercent, consumptionMode));
        }

        return result;
    }

    /// <summary>
    /// تابع کمکی - بررسی وضعیت مصرف اردر بلاک بر اساس بازه قیمتی آن و مطابق با روش مصرف تعیین شده
    /// </summary>
    private static (bool isMitigated, decimal mitigationPercent, OrderBlockConsumptionType? consumptionMode) CheckOrderBlockConsumption(OrderBlockDto ob, IList<CandleDto> candleList, OrderBlockConsumptionType consumptionType)
    {
        bool isMitigated = false;
        decimal mitigationPercent = 0m;
        decimal maxPenetration = 0m;
        decimal obSize = ob.GetSize();
        OrderBlockConsumptionType? consumptionMode = null;

        // بررسی کندل‌های بعد از تأیید ساختار بازار
        int startIndex = (ob.StructureConfirmationIndex >= 0) ? (ob.StructureConfirmationIndex + 1) : (ob.CandleIndex + 3);
        for (int i = startIndex; i < candleList.Count; i++)
        {
            var candle = candleList[i];
            var (crossed, currentPercent, currentMaxPen) = consumptionType switch
            {
                OrderBlockConsumptionType.ShadowTouch => CheckShadowTouch(ob, candle, obSize),
                OrderBlockConsumptionType.CloseInside => CheckCloseInside(ob, candle, obSize),
                OrderBlockConsumptionType.FullCandleBreak => CheckFullCandleBreak(ob, candle, obSize),
                OrderBlockConsumptionType.FullShadowBreak => CheckFullShadowBreak(ob, candle, obSize),
                _ => CheckShadowTouch(ob, candle, obSize) // همیشه ورود شدو به عنوان پیش‌فرض
            };

            // Partial penetration is tracked even on candles that do not consume the zone, so the
            // percent can still be reported when unmitigated.
            if (currentMaxPen > maxPenetration)
            {
                maxPenetration = currentMaxPen;
            }

            if (crossed)
            {
                isMitigated = true;
                mitigationPercent = currentPercent;
                consumptionMode = consumptionType;
                break;
            }
        }

        // در صورت عدم مصرف، درصد نفوذ بر اساس بیشترین نفوذ (حداکثر 100 درصد) محاسبه می‌شود
        if (!isMitigated && maxPenetration > 0 && obSize > 0)
        {
            mitigationPercent = Math.Min(100m, (maxPenetration / obSize) * 100m);
        }

        return (isMitigated, mitigationPercent, consumptionMode);
    }

    /// <summary>بررسی مصرف اردر بلاک در حالت ورود شدو</summary>
    private static (bool isMitigated, decimal mitigationPercent, decimal penetration) CheckShadowTouch(OrderBlockDto ob, CandleDto candle, decimal obSize)
    {
        if (ob.Type == OrderBlockType.Bullish)
        {
            if (candle.Low <= ob.TopPrice)
            {
                decimal currentPenetration = ob.TopPrice - candle.Low;
                decimal currentPercent = obSize > 0 ? Math.Min(100m, (currentPenetration / obSize) * 100m) : 0m;
                return (true, currentPercent, currentPenetration);
            }
        }
        else // Bearish
        {
            if (candle.High >= ob.BottomPrice)
            {
                decimal currentPenetration = candle.High - ob.BottomPrice;
                decimal currentPercent = obSize > 0 ? Math.Min(100m, (currentPenetration / obSize) * 100m) : 0m;
                return (true, currentPercent, currentPenetration);
            }
        }
        return (false, 0m, 0m);
    }

    /// <summary>بررسی مصرف اردر بلاک در حالت بسته شدن داخل</summary>
    private static (bool isMitigated, decimal mitigationPercent, decimal penetration) CheckCloseInside(OrderBlockDto ob, CandleDto candle, decimal obSize)
    {
        decimal currentPenetration = 0m;

        if (ob.Type == OrderBlockType.Bullish)
        {
            // In close-inside mode, penetration depends on the wick, but consumption needs the
            // close inside the zone.
            if (candle.Low <= ob.TopPrice)
            {
                currentPenetration = ob.TopPrice - candle.Low;
            }

            if (candle.Close >= ob.BottomPrice && candle.Close <= ob.TopPrice)
            {
                decimal currentPercent = obSize > 0 ? Math.Min(100m, (currentPenetration / obSize) * 100m) : 0m;
                return (true, currentPercent, currentPenetration);
            }
        }
        else // Bearish
        {
            if (candle.High >= ob.BottomPrice)
            {
                currentPenetration = candle.High - ob.BottomPrice;
            }

            if (candle.Close >= ob.BottomPrice && candle.Close <= ob.TopPrice)
            {
                decimal currentPercent = obSize > 0 ? Math.Min(100m, (currentPenetration / obSize) * 100m) : 0m;
                return (true, currentPercent, currentPenetration);
            }
        }

        return (false, 0m, currentPenetration);
    }

    /// <summary>بررسی مصرف اردر بلاک در حالت عبور کامل کندل</summary>
    private static (bool isMitigated, decimal mitigationPercent, decimal penetration) CheckFullCandleBreak(OrderBlockDto ob, CandleDto candle, decimal obSize)
    {
        if (ob.Type == OrderBlockType.Bullish)
        {
            // Full candle break here uses <= the far edge; the debug report uses strict <, so they
            // differ on an exact touch.
            if (candle.Close <= ob.BottomPrice)
            {
                return (true, 100m, obSize);
            }
            
            if (candle.Low <= ob.TopPrice)
            {
                decimal current = ob.TopPrice - candle.Low;
                return (false, 0m, current);
            }
        }
        else // Bearish
        {
            if (candle.Close >= ob.TopPrice)
            {
                return (true, 100m, obSize);
            }
            
            if (candle.High >= ob.BottomPrice)
            {
                decimal current = candle.High - ob.BottomPrice;
                return (false, 0m, current);
            }
        }
        return (false, 0m, 0m);
    }

    /// <summary>بررسی مصرف اردر بلاک در حالت عبور کامل شدو</summary>
    private static (bool isMitigated, decimal mitigationPercent, decimal penetration) CheckFullShadowBreak(OrderBlockDto ob, CandleDto candle, decimal obSize)
    {
        if (ob.Type == OrderBlockType.Bullish)
        {
            if (candle.Low <= ob.BottomPrice)
            {
                return (true, 100m, obSize);
            }
            
            if (candle.Low <= ob.TopPrice)
            {
                decimal current = ob.TopPrice - candle.Low;
                return (false, 0m, current);
            }
        }
        else // Bearish
        {
            if (candle.High >= ob.TopPrice)
            {
                return (true, 100m, obSize);
            }
            
            if (candle.High >= ob.BottomPrice)
            {
                decimal current = candle.High - ob.BottomPrice;
                return (false, 0m, current);
            }
        }
        return (false, 0m, 0m);
    }

    /// <summary>
    /// دریافت لیست اردر بلاک‌های صعودی در بازار.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="strength">قدرت شناسایی سقف و کف.</param>
    /// <param name="requireFreshFVG">آیا بودن اردر بلاک تازه (مصرف‌نشده) اجباری است؟</param>
    /// <param name="requireBOS">آیا شکست ساختار (BOS) اجباری است؟</param>
    /// <param name="consumptionType">معیار بررسی مصرف.</param>
    /// <returns>لیست اردر بلاک‌های صعودی در بازار.</returns>
    public static List<OrderBlockDto> DetectBullishOrderBlocks(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, OrderBlockConsumptionType consumptionType = OrderBlockConsumptionType.ShadowTouch)
    {
        // Color polarity and deviation are fixed to off and zero in these shortcuts.
        return DetectOrderBlocksWithMitigationStatus(candles, strength, requireFreshFVG, requireBOS, true, false, consumptionType)
            .Where(ob => ob.Type == OrderBlockType.Bullish).ToList();
    }

    /// <summary>
    /// دریافت لیست اردر بلاک‌های نزولی در بازار.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="strength">قدرت شناسایی سقف و کف.</param>
    /// <param name="requireFreshFVG">آیا بودن اردر بلاک تازه (مصرف‌نشده) اجباری است؟</param>
    /// <param name="requireBOS">آیا شکست ساختار (BOS) اجباری است؟</param>
    /// <param name="consumptionType">معیار بررسی مصرف.</param>
    /// <returns>لیست اردر بلاک‌های نزولی در بازار.</returns>
    public static List<OrderBlockDto> DetectBearishOrderBlocks(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, OrderBlockConsumptionType consumptionType = OrderBlockConsumptionType.ShadowTouch)
    {
        return DetectOrderBlocksWithMitigationStatus(candles, strength, requireFreshFVG, requireBOS, true, false, consumptionType)
            .Where(ob => ob.Type == OrderBlockType.Bearish).ToList();
    }

    /// <summary>
    /// دریافت لیست اردر بلاک‌های مصرف‌نشده در بازار.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار.</param>
    /// <param name="strength">قدرت شناسایی سقف و کف.</param>
    /// <param name="requireFreshFVG">آیا بودن اردر بلاک تازه (مصرف‌نشده) اجباری است؟</param>
    /// <param name="requireBOS">آیا شکست ساختار (BOS) اجباری است؟</param>
    /// <param name="consumptionType">معیار بررسی مصرف.</param>
    /// <returns>لیست اردر بلاک‌های مصرف‌نشده در بازار.</returns>
    public static List<OrderBlockDto> DetectUnmitigatedOrderBlocks(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, bool requireFreshFVG = false, bool requireBOS = false, OrderBlockConsumptionType consumptionType = OrderBlockConsumptionType.ShadowTouch)
    {
        return DetectOrderBlocksWithMitigationStatus(candles, strength, requireFreshFVG, requireBOS, true, false, consumptionType)
            .Where(ob => !ob.IsMitigated).ToList();
    }

    /// <summary>
    /// محاسبه آمار عددی مربوط به لیست اردر بلاک‌های شناسایی شده.
    /// </summary>
    /// <param name="orderBlocks">لیست اردر بلاک‌های مورد بررسی.</param>
    /// <returns>آمار و گزارش عددی از لیست اردر بلاک‌های شناسایی شده.</returns>
    public static OrderBlockStatistics CalculateOrderBlockStatistics(IEnumerable<OrderBlockDto> orderBlocks)
    {
        var obList = orderBlocks.ToList();
        if (obList.Count == 0) return new OrderBlockStatistics();

        return new OrderBlockStatistics
        {
            TotalCount = obList.Count,
            BullishCount = obList.Count(ob => ob.Type == OrderBlockType.Bullish),
            BearishCount = obList.Count(ob => ob.Type == OrderBlockType.Bearish),
            UnmitigatedCount = obList.Count(ob => !ob.IsMitigated),
            MitigatedCount = obList.Count(ob => ob.IsMitigated),
            ValidatedCount = obList.Count(ob => ob.HasBOS && ob.HasFVG)
        };
    }

    #endregion اردر بلاک‌های بازار (Order Blocks) - Institutional Areas

    #region الگوریتم زیگزاگ (ZigZag)

    /// <summary>
    /// ایجاد الگوریتم زیگزاگ (ZigZag) بر اساس نقاط سقف و کف شناسایی شده در بازار
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="strength">قدرت شناسایی سقف و کف (پیش‌فرض: 5)</param>
    /// <param name="color">رنگ خطوط زیگزاگ (پیش‌فرض: #2196F3)</param>
    /// <param name="lineWidth">ضخامت خطوط زیگزاگ (پیش‌فرض: 1.5)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>نتیجه تحلیل زیگزاگ</returns>
    public static ZigZagResult CreateZigZag(IEnumerable<CandleDto> candles, int strength = DefaultSwingStrength, string color = "#2196F3", double lineWidth = 1.5, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        if (strength < 1)
        {
            strength = DefaultSwingStrength;
        }

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var requiredCandles = (2 * strength) + 1;

        if (candleList.Count < requiredCandles)
        {
            return new ZigZagResult
            {
                Points = new List<ZigZagPoint>(),
                Lines = new List<ZigZagLine>(),
                Color = color,
                LineWidth = lineWidth
            };
        }

        // شناسایی نقاط سقف و کف
        var swingPoints = DetectMarketStructure(candleList, strength, deviationPercent);

        // A single point cannot form a line, so only points are returned.
        if (swingPoints.Count < 2)
        {
            return new ZigZagResult
            {
                Points = swingPoints.Select(p => new ZigZagPoint
                {
                    Time = p.Time,
                    Price = p.Price,
                    Type = p.Type,
                    CandleIndex = p.CandleIndex
                }).ToList(),
                Lines = new List<ZigZagLine>(),
                Color = color,
                LineWidth = lineWidth
            };
        }

        // تبدیل نقاط سقف و کف به نقاط زیگزاگ
        var zigzagPoints = swingPoints.Select(p => new ZigZagPoint
        {
            Time = p.Time,
            Price = p.Price,
            Type = p.Type,
            CandleIndex = p.CandleIndex
        }).ToList();

        // ایجاد خطوط زیگزاگ بین نقاط متوالی
        var zigzagLines = new List<ZigZagLine>();

        for (int i = 1; i < zigzagPoints.Count; i++)
        {
            var prevPoint = zigzagPoints[i - 1];
            var currentPoint = zigzagPoints[i];

            var zigzagLine = new ZigZagLine
            {
                StartTime = prevPoint.Time,
                StartPrice = prevPoint.Price,
                EndTime = currentPoint.Time,
                EndPrice = currentPoint.Price,
                Color = color,
                LineWidth = lineWidth
            };

            zigzagLines.Add(zigzagLine);
        }

        return new ZigZagResult
        {
            Points = zigzagPoints,
            Lines = zigzagLines,
            Color = color,
            LineWidth = lineWidth
        };
    }

    /// <summary>
    /// محاسبه آمار زیگزاگ
    /// </summary>
    /// <param name="zigZagResult">نتیجه تحلیل زیگزاگ</param>
    /// <returns>آمار زیگزاگ</returns>
    public static ZigZagStatistics CalculateZigZagStatistics(ZigZagResult zigZagResult)
    {
        if (zigZagResult.Lines.Count == 0)
        {
            return new ZigZagStatistics
            {
                TotalWaves = 0,
                AverageWaveSize = 0m,
                LargestWave = 0m,
                SmallestWave = 0m,
                UpWaves = 0,
                DownWaves = 0
            };
        }

        var waveSizes = zigZagResult.Lines
            .Select(l => Math.Abs(l.EndPrice - l.StartPrice))
            .ToList();

        var upWaves = zigZagResult.Lines.Count(l => l.EndPrice > l.StartPrice);
        // Flat waves count as neither up nor down, so UpWaves plus DownWaves can be less than
        // TotalWaves.
        var downWaves = zigZagResult.Lines.Count(l => l.EndPrice < l.StartPrice);

        return new ZigZagStatistics
        {
            TotalWaves = zigZagResult.Lines.Count,
            AverageWaveSize = waveSizes.Average(),
            LargestWave = waveSizes.Max(),
            SmallestWave = waveSizes.Min(),
            UpWaves = upWaves,
            DownWaves = downWaves
        };
    }

    #endregion الگوریتم زیگزاگ (ZigZag)

    #region شیفت ساختار بازار (Market Structure Shift - MSS)

    /// <summary>
    /// شناسایی شیفت‌های ساختار بازار بر اساس قاعده ابطال سطح ساختاری (Structure Invalidation).
    /// ابتدا نقاط سقف و کف ساختاری (Swing Points) زیگزاگی شناسایی می‌شوند.
    /// سپس اگر قیمت بسته‌شدن یک کندل، سطح ساختاری را بشکند، یک شیفت ساختار بازار ثبت می‌شود.
    /// </summary>
    /// <param name="candles">لیست کندل‌های بازار</param>
    /// <param name="intervalSeconds">طول بازه کندل به ثانیه (مثلاً 60 برای یک دقیقه، 900 برای پانزده دقیقه)</param>
    /// <param name="strength">قدرت شناسایی سقف و کف ساختاری (پیش‌فرض: 5)</param>
    /// <param name="deviationPercent">درصد انحراف حرکت اصلاحی برای تأیید تغییر حرکت (Reversal Deviation)</param>
    /// <returns>لیست شیفت‌های ساختار بازار (MSS)</returns>
    public static List<MssDto> DetectStructureBreakShifts(IEnumerable<CandleDto> candles, long intervalSeconds, int strength = DefaultSwingStrength, decimal deviationPercent = 0m)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var mssEvents = new List<MssDto>();

        // A non-positive interval would give an MSS zone that ends before it starts, so the input
        // is rejected.
        if (candleList.Count < 3 || intervalSeconds <= 0)
        {
            return mssEvents;
        }

        // مرحله 1: شناسایی نقاط سقف و کف ساختاری زیگزاگی
        var structurePoints = DetectMarketStructure(candleList, strength, deviationPercent);

        if (structurePoints.Count == 0)
        {
            return mssEvents;
        }

        // مرحله 2: شناسایی شیفت ساختار بر اساس ابطال سطح ساختاری (Structure Invalidation)
        foreach (var point in structurePoints)
        {
            if (!point.IsConfirmed)
            {
                continue; // سطوح تأیید نشده نمی‌توانند باعث ابطال ساختار شوند
            }

            bool isHigh = point.Type == SwingType.High;

            // جستجوی نخستین کندلی که بسته‌شدن آن سطح ساختاری را می‌شکند
            for (int k = point.CandleIndex + 1; k < candleList.Count; k++)
            {
                var current = candleList[k];

                bool isBreakout = isHigh ? (current.Close > point.Price) : (current.Close < point.Price);

                if (isBreakout)
                {
                    // مرحله 3: محاسبه بالاترین و پایین‌ترین قیمت بین نقطه ساختاری و کندل ابطال
                    decimal highestPoint = current.High;
                    decimal lowestPoint = current.Low;
                    // The zone spans from the swing candle to the breaking candle, including both.
                    for (int l = point.CandleIndex; l <= k; l++)
                    {
                        if (candleList[l].High > highestPoint) highestPoint = candleList[l].High;
                        if (candleList[l].Low < lowestPoint) lowestPoint = candleList[l].Low;
                    }

                    long mssTime = candleList[k].Time;
                    // The end time assumes Time is in seconds, matching the debug report's
                    // FromUnixTimeSeconds.
                    long mssEndTime = mssTime + intervalSeconds;

                    mssEvents.Add(isHigh
                        ? MssDto.CreateBullish(mssTime, mssEndTime, highestPoint, lowestPoint, current.Open, current.Close, BullishMssColor)
                        : MssDto.CreateBearish(mssTime, mssEndTime, highestPoint, lowestPoint, current.Open, current.Close, BearishMssColor));

                    break;
                }
            }
        }

        // Events come out grouped by swing rather than by time, so they are sorted by start time.
        mssEvents.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));

        return mssEvents;
    }

    /// <summary>
    /// شناسایی شیفت‌های ساختار بازار (MSS) بر اساس الگوی جایگزینی محدوده‌ای کندل‌ها
    /// </summary>
    public static List<MssDto> DetectMarketStructureShifts(IEnumerable<CandleDto> candles, long intervalSeconds, string bullishColor = BullishMssColor, string bearishColor = BearishMssColor)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var mssEvents = new List<MssDto>();

        if (candleList.Count < 2)
        {
            return mssEvents;
        }

        for (int i = 1; i < candleList.Count; i++)
        {
            var currentCandle = candleList[i];
            var previousCandle = candleList[i - 1];

            // This is an outside bar: a strictly higher high and a strictly lower low. Doji
            // outside bars are skipped because they have no direction.
            if (currentCandle.High > previousCandle.High &&
                currentCandle.Low < previousCandle.Low &&
                currentCandle.Close != currentCandle.Open)
            {
                long startTime = currentCandle.Time;
                long endTime = startTime + intervalSeconds;

                var mss = currentCandle.Close > currentCandle.Open
                    ? MssDto.CreateBullish(startTime, endTime, currentCandle.High, currentCandle.Low, currentCandle.Open, currentCandle.Close, bullishColor)
                    : MssDto.CreateBearish(startTime, endTime, currentCandle.High, currentCandle.Low, currentCandle.Open, currentCandle.Close, bearishColor);

                mssEvents.Add(mss);
            }
        }

        return mssEvents;
    }

    /// <summary>
    /// دریافت اطلاعات اشکال‌زدایی (Debug) برای بررسی جزئی مراحل شناسایی شیفت ساختار بازار (MSS)
    /// در یک کندل خاص براساس شرایط جاری بازار.
    /// </summary>
    /// <param name="candles">مجموعه کندل‌ها</param>
    /// <param name="candleIndex">شماره کندل مورد نظر</param>
    /// <returns>یک متن ساختاریافته و کاملاً توضیحی (به زبان فارسی) از تمام مراحل بررسی شرایط شیفت ساختار بازار</returns>
    public static string GetMssDebugInfo(IEnumerable<CandleDto> candles, int candleIndex)
    {
        ArgumentNullException.ThrowIfNull(candles);

        var candleList = candles as IList<CandleDto> ?? candles.ToList();
        var sb = new System.Text.StringBuilder();

        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"تحلیل شیفت ساختار بازار (MSS) برای کندل شماره {candleIndex}");
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine();

        if (candleIndex < 0 || candleIndex >= candleList.Count)
        {
            sb.AppendLine($"❌ خطا: شماره کندل نامعتبر است ({candleIndex}) | تعداد کل کندل‌ها: {candleList.Count}");
            return sb.ToString();
        }

        var targetCandle = candleList[candleIndex];
        bool isGreen = targetCandle.Close > targetCandle.Open;
        bool isRed = targetCandle.Close < targetCandle.Open;
        bool isDoji = targetCandle.Close == targetCandle.Open;
        string colorDesc = isGreen ? "صعودی (سبز)" : (isRed ? "نزولی (قرمز)" : "دوجی");
        decimal bodySize = Math.Abs(targetCandle.Close - targetCandle.Open);
        decimal rangeSize = targetCandle.High - targetCandle.Low;

        sb.AppendLine($"📊 اطلاعات کندل فعلی");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        sb.AppendLine($"   زمان: {DateTimeOffset.FromUnixTimeSeconds(targetCandle.Time).UtcDateTime:yyyy-MM-dd HH:mm}");
        sb.AppendLine($"   باز: {targetCandle.Open} | بالا: {targetCandle.High} | پایین: {targetCandle.Low} | بسته: {targetCandle.Close}");
        sb.AppendLine($"   نوع کندل: {colorDesc}");
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   اندازه بدنه: {0:N2} | محدوده کل: {1:N2}", bodySize, rangeSize));
        sb.AppendLine();

        // ─── مرحله ۱: بررسی کندل قبلی ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۱: بررسی وجود کندل قبلی");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");

        if (candleIndex == 0)
        {
            sb.AppendLine($"   ❌ این اولین کندل است - کندل قبلی برای مقایسه وجود ندارد");
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: MSS نیست (کندل قبلی وجود ندارد)");
            return sb.ToString();
        }

        var previousCandle = candleList[candleIndex - 1];
        string prevColorDesc = previousCandle.Close > previousCandle.Open ? "صعودی (سبز)" : (previousCandle.Close < previousCandle.Open ? "نزولی (قرمز)" : "دوجی");
        decimal prevBodySize = Math.Abs(previousCandle.Close - previousCandle.Open);
        decimal prevRangeSize = previousCandle.High - previousCandle.Low;

        sb.AppendLine($"   ✅ کندل قبلی موجود است");
        sb.AppendLine();
        sb.AppendLine($"📊 اطلاعات کندل قبلی (شماره {candleIndex - 1})");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        sb.AppendLine($"   زمان: {DateTimeOffset.FromUnixTimeSeconds(previousCandle.Time).UtcDateTime:yyyy-MM-dd HH:mm}");
        sb.AppendLine($"   باز: {previousCandle.Open} | بالا: {previousCandle.High} | پایین: {previousCandle.Low} | بسته: {previousCandle.Close}");
        sb.AppendLine($"   نوع کندل: {prevColorDesc}");
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   اندازه بدنه: {0:N2} | محدوده کل: {1:N2}", prevBodySize, prevRangeSize));
        sb.AppendLine();

        // ─── مرحله ۲: بررسی شکست حداکثر قیمت کندل قبلی ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۲: بررسی شکست سقف کندل قبلی (High > Previous High)");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        if (targetCandle.High > previousCandle.High)
        {
            decimal diff = targetCandle.High - previousCandle.High;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ✅ سقف شکسته شد: {0} > {1} (تفاوت: +{2:N2})", targetCandle.High, previousCandle.High, diff));
        }
        else
        {
            decimal diff = previousCandle.High - targetCandle.High;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ❌ سقف شکسته نشد: {0} <= {1} (کمبود: {2:N2})", targetCandle.High, previousCandle.High, diff));
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: MSS نیست (سقف کندل قبلی شکسته نشد)");
            return sb.ToString();
        }
        sb.AppendLine();

        // ─── مرحله ۳: بررسی شکست حداقل قیمت کندل قبلی ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۳: بررسی شکست کف کندل قبلی (Low < Previous Low)");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        if (targetCandle.Low < previousCandle.Low)
        {
            decimal diff = previousCandle.Low - targetCandle.Low;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ✅ کف شکسته شد: {0} < {1} (تفاوت: -{2:N2})", targetCandle.Low, previousCandle.Low, diff));
        }
        else
        {
            decimal diff = targetCandle.Low - previousCandle.Low;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ❌ کف شکسته نشد: {0} >= {1} (کمبود: {2:N2})", targetCandle.Low, previousCandle.Low, diff));
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: MSS نیست (کف کندل قبلی شکسته نشد)");
            return sb.ToString();
        }
        sb.AppendLine();

        // ─── مرحله ۴: بررسی دوجی بودن کندل فعلی ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۴: بررسی نوع کندل (فیلتر دوجی)");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        if (isDoji)
        {
            sb.AppendLine($"   ❌ کندل دوجی است (Close == Open == {targetCandle.Close}) - جهت مشخص نیست");
            sb.AppendLine();
            sb.AppendLine($"🔴 نتیجه: MSS نیست (کندل دوجی نادیده گرفته می‌شود)");
            return sb.ToString();
        }
        else
        {
            sb.AppendLine($"   ✅ کندل دوجی نیست - نوع: {colorDesc}");
        }
        sb.AppendLine();

        // ─── مرحله ۵: تعیین جهت روند MSS ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۵: تعیین جهت شیفت ساختار");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        string direction = isGreen ? "صعودی" : "نزولی";
        if (isGreen)
        {
            sb.AppendLine($"   ✅ کندل صعودی (Close {targetCandle.Close} > Open {targetCandle.Open})");
            sb.AppendLine($"   → جهت MSS: صعودی (Bullish)");
        }
        else
        {
            sb.AppendLine($"   ✅ کندل نزولی (Close {targetCandle.Close} < Open {targetCandle.Open})");
            sb.AppendLine($"   → جهت MSS: نزولی (Bearish)");
        }
        sb.AppendLine();

        // ─── مرحله ۶: مشخصات ناحیه MSS ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"مرحله ۶: مشخصات ناحیه MSS");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   ناحیه: {0:N2} - {1:N2}", targetCandle.Low, targetCandle.High));
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   اندازه ناحیه: {0:N2}", rangeSize));
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   اندازه بدنه: {0:N2}", bodySize));
        if (rangeSize > 0)
        {
            decimal bodyRatio = (bodySize / rangeSize) * 100m;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "   نسبت بدنه به محدوده: {0:N1}%", bodyRatio));
        }
        decimal totalBreak = (targetCandle.High - previousCandle.High) + (previousCandle.Low - targetCandle.Low);
        sb.AppendLine($"   میزان فراتر رفتن از کندل قبلی:");
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "      بالا: +{0:N2}", targetCandle.High - previousCandle.High));
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "      پایین: -{0:N2}", previousCandle.Low - targetCandle.Low));
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "      مجموع: {0:N2}", totalBreak));
        sb.AppendLine();

        // ─── اطلاعات اضافه: سایر MSS های مجاور ───
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"اطلاعات تکمیلی: MSS های مجاور");
        sb.AppendLine($"───────────────────────────────────────────────────────────────");

        int checkRange = 3;
        // Neighbour checks start at index 1 because each candle needs a previous one.
        int startIdx = Math.Max(1, candleIndex - checkRange);
        int endIdx = Math.Min(candleList.Count - 1, candleIndex + checkRange);
        int nearbyMssCount = 0;
        for (int i = startIdx; i <= endIdx; i++)
        {
            if (i == candleIndex) continue;
            var curr = candleList[i];
            var prev = candleList[i - 1];
            if (curr.High > prev.High && curr.Low < prev.Low && curr.Close != curr.Open)
            {
                string dir = curr.Close > curr.Open ? "صعودی" : "نزولی";
                string pos = i < candleIndex ? "قبل" : "بعد";
                sb.AppendLine($"   • MSS {dir} در شماره {i} ({pos})");
                nearbyMssCount++;
            }
        }
        if (nearbyMssCount == 0)
        {
            sb.AppendLine($"   هیچ MSS مجاوری یافت نشد");
        }
        sb.AppendLine();

        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine($"🟢 نتیجه: شیفت ساختار بازار {direction} تأیید شد!");
        sb.AppendLine($"═══════════════════════════════════════════════════════════════");
        sb.AppendLine();
        sb.AppendLine($"خلاصه شرایط:");
        sb.AppendLine($"   ✅ سقف کندل قبلی شکسته شد ({targetCandle.High} > {previousCandle.High})");
        sb.AppendLine($"   ✅ کف کندل قبلی شکسته شد ({targetCandle.Low} < {previousCandle.Low})");
        sb.AppendLine($"   ✅ کندل دوجی نیست ({colorDesc})");
        sb.AppendLine($"   ✅ جهت MSS: {direction}");

        return sb.ToString();
    }

    #endregion شیفت ساختار بازار (Market Structure Shift - MSS)
}
