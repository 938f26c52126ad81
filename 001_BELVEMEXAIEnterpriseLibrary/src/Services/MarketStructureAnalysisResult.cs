namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// نتیجه کامل تحلیل ساختار برای یک نماد و تایم‌فریم خاص
/// ActiveTrendlines برای دریافت خطوط تایید شده توسط BOS و InvalidatedTrendlines برای موارد رد شده
/// </summary>
public class MarketStructureAnalysisResult
{
    /// <summary>
    /// خطوط روند معتبر (فقط خطوط تایید شده توسط BOS)
    /// استفاده از property ActiveTrendlines برای دسترسی راحت
    /// </summary>
    public List<TrendlineDto> Trendlines { get; init; } = [];

    /// <summary>
    /// خطوط روند نامعتبر (رد شده توسط BOS)
    /// </summary>
    public List<TrendlineDto> InvalidatedTrendlines { get; init; } = [];
    /// <summary>
    /// تمام نقاط ساختار شناسایی شده (Swing هایی که توسط BOS تایید شده‌اند)
    /// </summary>
    public List<MarketStructurePoint> StructurePoints { get; init; } = [];

    /// <summary>
    /// رویدادهای شکست ساختار (BOS)
    /// </summary>
    public List<BreakOfStructureDto> BOSEvents { get; init; } = [];

    /// <summary>
    /// رویدادهای تغییر خصوصیات ساختار (ChoCh)
    /// </summary>
    public List<ChangeOfCharacterDto> CHOCHEvents { get; init; } = [];

    /// <summary>
    /// روند جاری
    /// </summary>
    public string CurrentTrend { get; init; } = "خنثی";

    /// <summary>
    /// آمار BOS
    /// </summary>
    public BOSStatistics BOSStats { get; init; }

    /// <summary>
    /// لیست خطوط روند فعال (معتبر توسط BOS)
    /// این property از Trendlines استفاده می‌کند و مقدار را محاسبه می‌کند
    /// </summary>
    public List<TrendlineDto> ActiveTrendlines => 
        Trendlines.Where(t => !t.InvalidatedByBOS).ToList();
}
