namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// DTO برای نقطه تغییر خصوصیات (ChoCh)
/// ChoCh زمانی اتفاق می‌افتد که شکست‌های BOS در جهت مخالف رخ می‌دهند
/// نشان‌دهنده تغییر احتمالی روند از صعودی به نزولی یا بالعکس
/// </summary>
public readonly struct ChangeOfCharacterDto
{
    /// <summary>
    /// زمان نقطه
    /// </summary>
    public long Time { get; init; }

    /// <summary>
    /// قیمت نقطه
    /// </summary>
    public decimal Price { get; init; }

    /// <summary>
    /// قیمت آخرین ساختار شکسته شده (برای ردیابی تغییرات)
    /// </summary>
    public decimal BreakPrice { get; init; }

    /// <summary>
    /// نوع ChoCh
    /// </summary>
    public CHOCHType Type { get; init; }

    /// <summary>
    /// اندیکس شمع
    /// </summary>
    public int CandleIndex { get; init; }

    /// <summary>
    /// ساختاری که شکسته شده
    /// </summary>
    public MarketStructurePoint BrokenStructure { get; init; }

    /// <summary>
    /// BOS مرتبط با این ChoCh
    /// </summary>
    public BreakOfStructureDto RelatedBOS { get; init; }

    /// <summary>
    /// روند قبلی قبل از این تغییر
    /// </summary>
    public string PreviousTrend { get; init; }

    /// <summary>
    /// دریافت رنگ برای نمایش
    /// </summary>
    public string GetColor() => Type switch
    {
        CHOCHType.BullishReversal => "#00bcd4", // Cyan - تغییر به صعودی
        CHOCHType.BearishReversal => "#ff9800", // Orange - تغییر به نزولی
        _ => "#9e9e9e" // Gray
    };

    /// <summary>
    /// PreviousTrend is printed as stored and is not checked against Type. A default instance has a
    /// null PreviousTrend and shows an empty origin.
    /// </summary>
    public override string ToString()
    {
        var typeText = Type == CHOCHType.BullishReversal ? "صعودی" : "نزولی";
        // This repeats the typeText condition inline, so non-BullishReversal values read as a move
        // to bearish.
        return $"[CHOCH {typeText}] @ {Price:N2} (از {PreviousTrend} به {(Type == CHOCHType.BullishReversal ? "صعودی" : "نزولی")})";
    }
}
