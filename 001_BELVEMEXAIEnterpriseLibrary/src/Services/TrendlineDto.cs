namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// DTO برای خط روند
/// </summary>
public readonly struct TrendlineDto
{
    /// <summary>
    /// زمان شروع
    /// </summary>
    public long StartTime { get; init; }

    /// <summary>
    /// قیمت شروع
    /// </summary>
    public decimal StartPrice { get; init; }

    /// <summary>
    /// زمان پایان
    /// </summary>
    public long EndTime { get; init; }

    /// <summary>
    /// قیمت پایان
    /// </summary>
    public decimal EndPrice { get; init; }

    /// <summary>
    /// نوع خط روند
    /// </summary>
    public TrendlineType Type { get; init; }

    /// <summary>
    /// آیا خط شکسته شده است؟
    /// </summary>
    public bool IsBroken { get; init; }

    /// <summary>
    /// آیا خط توسط BOS نامعتبر شده است؟
    /// </summary>
    public bool InvalidatedByBOS { get; init; }

    /// <summary>
    /// BOS که باعث نامعتبر شدن خط شده است
    /// </summary>
    public BreakOfStructureDto? InvalidatingBOS { get; init; }

    /// <summary>
    /// اطلاعات سطح اول که خط به آن متصل است
    /// </summary>
    public MarketStructurePoint Point1 { get; init; }

    /// <summary>
    /// اطلاعات سطح دوم که خط به آن متصل است
    /// </summary>
    public MarketStructurePoint Point2 { get; init; }

    /// <summary>
    /// دریافت رنگ برای نمایش
    /// </summary>
    public string GetColor() => Type switch
    {
        TrendlineType.Support => "#26a69a", // Green
        TrendlineType.Resistance => "#ef5350", // Red
        _ => "#9e9e9e" // Gray
    };

    /// <summary>
    /// Any type other than Support is labelled as resistance here, while GetColor sends unknown
    /// types to gray. The text and the colour can therefore disagree for a third enum value.
    /// </summary>
    public override string ToString()
    {
        var typeText = Type == TrendlineType.Support ? "حمایت" : "مقاومت";
        // InvalidatedByBOS is checked before IsBroken, so a line that is both invalidated and
        // broken shows only the BOS status.
        var statusText = InvalidatedByBOS ? " (نامعتبر توسط BOS)" : IsBroken ? " (شکسته)" : "";
        return $"[{typeText}] از {StartPrice:N2} تا {EndPrice:N2}{statusText}";
    }

    /// <summary>
    /// ایجاد نسخه نامعتبر شده توسط BOS
    /// </summary>
    public TrendlineDto WithInvalidation(BreakOfStructureDto bos)
    {
        // The struct is readonly, so invalidation makes a full copy rather than a mutation. Every
        // property must be listed here, and a new property left out of this list silently resets
        // to its default in the copy.
        return new TrendlineDto
        {
            StartTime = StartTime,
            StartPrice = StartPrice,
            EndTime = EndTime,
            EndPrice = EndPrice,
            Type = Type,
            IsBroken = IsBroken,
            InvalidatedByBOS = true,
            InvalidatingBOS = bos,
            Point1 = Point1,
            Point2 = Point2
        };
    }
}
