using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Indicators;

/// <summary>
/// نتیجهٔ اجرای یک بلاک شاخص
/// </summary>
public class IndicatorResult
{
    /// <summary>
    /// آیا شاخص تشخیص داده شده؟
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// داده‌های خام شاخص
    /// </summary>
    public Dictionary<string, object> Fields { get; init; } = [];

    /// <summary>
    /// توصیف متنی نتیجه (مثال: "BOS صعودی در قیمت 2120")
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// سطوح قیمتی تولیدشده توسط شاخص
    /// </summary>
    public Dictionary<string, decimal> PriceLevels { get; init; } = [];
}

/// <summary>
/// یک واحد قابل استفاده‌مجدد برای شناسایی الگوهای SMC.
///
/// هر بلاک شاخص یک الگوی منفرد را تشخیص می‌دهد (مثال: BOS، CHOCH، OrderBlock).
/// استراتژی‌های معاملاتی این بلاک‌ها را برای ساخت یک ستاپ کامل‌تر ترکیب می‌کنند.
/// </summary>
public interface IIndicatorBlock
{
    /// <summary>
    /// نام منحصر به فرد شاخص (مثال: "BOS", "OrderBlock", "FVG")
    /// </summary>
    string Key { get; }

    /// <summary>
    /// نمایش فارسی/انگلیسی (مثال: "Break of Structure")
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// دسته‌بندی (مثال: "Structure", "Zone", "Volatility", "Momentum")
    /// </summary>
    string Category { get; }

    /// <summary>
    /// ارزیابی این شاخص روی یک مجموعه کندل
    /// </summary>
    IndicatorResult Evaluate(IReadOnlyList<CandleDto> candles, Dictionary<string, object>? parameters = null);
}
