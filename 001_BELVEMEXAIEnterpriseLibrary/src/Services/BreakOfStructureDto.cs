namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// DTO برای رویداد شکست ساختار (BOS)
/// </summary>
public readonly struct BreakOfStructureDto
{
    /// <summary>
    /// زمان رویداد
    /// </summary>
    public long Time { get; init; }

    /// <summary>
    /// قیمت نقطه
    /// </summary>
    public decimal Price { get; init; }

    /// <summary>
    /// قیمت شکست
    /// </summary>
    public decimal BreakPrice { get; init; }

    /// <summary>
    /// نوع BOS
    /// </summary>
    public BOSType Type { get; init; }

    /// <summary>
    /// اندیکس شمع
    /// </summary>
    public int CandleIndex { get; init; }

    /// <summary>
    /// ساختاری که شکسته شده
    /// </summary>
    public MarketStructurePoint BrokenStructure { get; init; }

    /// <summary>
    /// دریافت رنگ برای نمایش
    /// </summary>
    public string GetColor() => Type switch
    {
        BOSType.Bullish => "#26a69a", // Green
        BOSType.Bearish => "#ef5350", // Red
        _ => "#9e9e9e" // Gray
    };

    /// <summary>
    /// Any type other than Bullish prints as bearish, even though GetColor gives gray to unknown
    /// values.
    /// </summary>
    public override string ToString()
    {
        var typeText = Type == BOSType.Bullish ? "صعودی" : "نزولی";
        // Price is the broken level and BreakPrice is the price that broke it. Both are rounded to
        // two decimals in this text.
        return $"[BOS {typeText}] @ {Price:N2} (شکست به {BreakPrice:N2})";
    }
}

/// <summary>
/// آمار تفصیلی BOS
/// </summary>
public readonly struct BOSStatistics
{
    /// <summary>
    /// تعداد کل BOS ها
    /// </summary>
    public int TotalCount { get; init; }

    /// <summary>
    /// تعداد BOS های صعودی
    /// </summary>
    public int BullishCount { get; init; }

    /// <summary>
    /// تعداد BOS های نزولی
    /// </summary>
    public int BearishCount { get; init; }

    /// <summary>
    /// جهت غالب
    /// </summary>
    public string DominantDirection { get; init; }

    /// <summary>
    /// DominantDirection is a free-form string and may be null on a default instance. Interpolation
    /// prints null as empty text.
    /// </summary>
    public override string ToString()
    {
        return $"Total: {TotalCount} | Bullish: {BullishCount}, Bearish: {BearishCount} | Direction: {DominantDirection}";
    }
}
