using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// درجه اطمینان یک روند شناسایی شده
/// </summary>
public readonly struct TrendConfidence
{
    /// <summary>
    /// امتیاز اطمینان (0 تا 100)
    /// </summary>
    public int Score { get; init; }

    /// <summary>
    /// تعداد نقاط ساختاری که روند را تایید می‌کنند
    /// </summary>
    public int ConsistentPointCount { get; init; }

    /// <summary>
    /// آیا آخرین نقاط ساختاری هم‌جهت هستند؟
    /// </summary>
    public bool LastPointsConsistent { get; init; }

    /// <summary>
    /// سطح اطمینان به صورت متنی
    /// </summary>
    public string Level => Score switch
    {
        >= 70 => "بالا",
        >= 40 => "متوسط",
        _ => "پایین"
    };

    /// <summary>
    /// Score is not clamped, so a value outside 0 to 100 prints as is and still maps to a level.
    /// For example, 70 or more is high, 40 to 69 is medium, and anything lower, including
    /// negatives, is low.
    /// </summary>
    public override string ToString() => $"اطمینان: {Score}% ({Level}) | نقاط هم‌جهت: {ConsistentPointCount}";
}

/// <summary>
/// تحلیل روند در یک تایم‌فریم مشخص
/// </summary>
public readonly struct TimeframeTrend
{
    /// <summary>
    /// تایم‌فریم
    /// </summary>
    public KlineInterval Interval { get; init; }

    /// <summary>
    /// جهت روند
    /// </summary>
    public TrendDirection Direction { get; init; }

    /// <summary>
    /// درجه اطمینان روند
    /// </summary>
    public TrendConfidence Confidence { get; init; }

    /// <summary>
    /// آخرین نقطه سقف ساختاری
    /// </summary>
    public MarketStructurePoint? LastHigh { get; init; }

    /// <summary>
    /// سقف قبلی
    /// </summary>
    public MarketStructurePoint? PreviousHigh { get; init; }

    /// <summary>
    /// آخرین نقطه کف ساختاری
    /// </summary>
    public MarketStructurePoint? LastLow { get; init; }

    /// <summary>
    /// کف قبلی
    /// </summary>
    public MarketStructurePoint? PreviousLow { get; init; }

    /// <summary>
    /// نوع ساختار آخرین سقف (HH/LH/H)
    /// </summary>
    public StructureType LastHighStructure { get; init; }

    /// <summary>
    /// نوع ساختار آخرین کف (HL/LL/L)
    /// </summary>
    public StructureType LastLowStructure { get; init; }

    /// <summary>
    /// تعداد کل نقاط ساختاری تحلیل شده
    /// </summary>
    public int TotalStructurePoints { get; init; }

    /// <summary>
    /// نام نمایشی تایم‌فریم به فارسی
    /// </summary>
    public string IntervalDisplayName => Interval switch
    {
        KlineInterval.OneHour => "۱ ساعته",
        KlineInterval.TwoHours => "۲ ساعته",
        KlineInterval.FourHours => "۴ ساعته",
        KlineInterval.SixHours => "۶ ساعته",
        KlineInterval.TwelveHours => "۱۲ ساعته",
        KlineInterval.OneDay => "روزانه",
        KlineInterval.OneWeek => "هفتگی",
        KlineInterval.OneMonth => "ماهانه",
        _ => Interval.ToString()
    };

    /// <summary>
    /// Intervals not in the display map fall back to the enum name, so new timeframes show
    /// untranslated rather than failing.
    /// </summary>
    public override string ToString()
    {
        // The final arm covers enum values outside Bullish, Bearish and Neutral, including
        // undefined integer casts.
        var directionText = Direction switch
        {
            TrendDirection.Bullish => "صعودی",
            TrendDirection.Bearish => "نزولی",
            TrendDirection.Neutral => "خنثی",
            _ => "نامشخص"
        };

        // The structure types print as their enum names, and Confidence adds its own ToString
        // text.
        return $"[{IntervalDisplayName}] روند: {directionText} | سقف: {LastHighStructure} | کف: {LastLowStructure} | {Confidence}";
    }
}

/// <summary>
/// جمع‌بندی روند کلی از تحلیل چند تایم‌فریمی
/// </summary>
public class MultiTimeframeTrendResult
{
    /// <summary>
    /// نماد مورد تحلیل
    /// </summary>
    public string Symbol { get; init; } = string.Empty;

    /// <summary>
    /// زمان تحلیل
    /// </summary>
    public DateTime AnalysisTimeUtc { get; init; }

    /// <summary>
    /// روند هر تایم‌فریم به صورت جداگانه
    /// </summary>
    public List<TimeframeTrend> TimeframeTrends { get; init; } = [];

    /// <summary>
    /// جهت کلی روند (اکثریت تایم‌فریم‌ها)
    /// </summary>
    public TrendDirection OverallDirection { get; init; }

    /// <summary>
    /// میزان هم‌راستایی تایم‌فریم‌ها
    /// </summary>
    public TrendAlignment Alignment { get; init; }

    /// <summary>
    /// امتیاز قدرت سیگنال کلی (0 تا 100)
    /// مجموع وزن‌دار اطمینان روند تمام تایم‌فریم‌ها
    /// </summary>
    public int SignalStrength { get; init; }

    /// <summary>
    /// خلاصه متنی تحلیل کلی
    /// </summary>
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Alignment prints as its enum name. SignalStrength is printed as stored and is not clamped to
    /// the 0 to 100 range here.
    /// </summary>
    public override string ToString()
    {
        // This mapping is duplicated from TimeframeTrend.ToString, so changes to the labels must
        // be made in both places.
        var directionText = OverallDirection switch
        {
            TrendDirection.Bullish => "صعودی",
            TrendDirection.Bearish => "نزولی",
            TrendDirection.Neutral => "خنثی",
            _ => "نامشخص"
        };

        return $"روند کلی: {directionText} | هم‌راستایی: {Alignment} | قدرت سیگنال: {SignalStrength}%";
    }
}
