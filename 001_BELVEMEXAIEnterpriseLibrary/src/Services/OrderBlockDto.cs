namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// DTO برای Order Block بدون وابستگی به Kline
/// Order Block یک الگوی قیمتی است که نواحی کلیدی حمایت و مقاومت را نشان می‌دهد
/// </summary>
public readonly struct OrderBlockDto
{
    /// <summary>
    /// The optional parameters come after the required ones, so callers must keep this order when
    /// passing arguments by position. ConsumptionType is last and defaults to null.
    /// </summary>
    public OrderBlockDto(long startTime, decimal topPrice, decimal bottomPrice, OrderBlockType type, int candleIndex, string? color = null, bool isMitigated = false
        , decimal mitigationPercent = 0, bool hasBOS = false, bool hasFVG = false, int structureConfirmationIndex = -1, OrderBlockConsumptionType? consumptionType =null)
    {
        // The constructor does not check that topPrice is at least bottomPrice. ContainsPrice
        // assumes this, but GetSize uses an absolute value and does not.
        StartTime = startTime;
        TopPrice = topPrice;
        BottomPrice = bottomPrice;
        Type = type;
        CandleIndex = candleIndex;
        // Color falls back to gray when null is passed. GetColor ignores this field and picks a
        // colour by Type.
        Color = color ?? "#808080";
        IsMitigated = isMitigated;
        MitigationPercent = mitigationPercent;
        HasBOS = hasBOS;
        HasFVG = hasFVG;
        // A value of -1 means there is no structure confirmation, and it is the default when the
        // argument is omitted.
        StructureConfirmationIndex = structureConfirmationIndex;
        ConsumptionType = consumptionType;
    }

    /// <summary>
    /// The bullish and bearish factories always pass zero mitigation and no confirmation index, so
    /// both stay at their defaults (0 and -1).
    /// </summary>
    public static OrderBlockDto CreateBullish(long startTime, decimal high, decimal low, int candleIndex, string? color = null, bool isMitigated = false, bool hasBOS = false, bool hasFVG = false)
    {
        // The arguments high and low map to TopPrice and BottomPrice in that order.
        return new OrderBlockDto(startTime, high, low, OrderBlockType.Bullish, candleIndex, color, isMitigated, 0, hasBOS, hasFVG);
    }

    public static OrderBlockDto CreateBearish(long startTime, decimal high, decimal low, int candleIndex, string? color = null, bool isMitigated = false, bool hasBOS = false, bool hasFVG = false)
    {
        // This matches CreateBullish except for the type, and the same high/low order applies.
        return new OrderBlockDto(startTime, high, low, OrderBlockType.Bearish, candleIndex, color, isMitigated, 0, hasBOS, hasFVG);
    }

    /// <summary>
    /// زمان یونیکس شمع سفارش‌دهنده
    /// </summary>
    public long StartTime { get; init; }
    /// <summary>
    /// قیمت نقطه
    /// </summary>
    public decimal TopPrice { get; init; }

    /// <summary>
    /// قیمت نقطه
    /// </summary>
    public decimal BottomPrice { get; init; }

    /// <summary>
    /// نوع Order Block
    /// </summary>
    public OrderBlockType Type { get; init; }

    /// <summary>
    /// رنگ برای نمایش
    /// </summary>
    public string Color { get; init; }

    /// <summary>
    /// اندیکس شمع سفارش‌دهنده
    /// </summary>
    public int CandleIndex { get; init; }

    /// <summary>
    /// آیا Order Block ملموس شده (mitigated) است؟
    /// </summary>
    public bool IsMitigated { get; init; }

    /// <summary>
    /// درصد ملموس شدن
    /// </summary>
    public decimal MitigationPercent { get; init; }
    /// <summary>
    /// نوع مصرف Order Block (FullConsumption یا PartialConsumption)
    /// </summary>
    public OrderBlockConsumptionType? ConsumptionType { get; init; }

    /// <summary>
    /// آیا الگوی BOS در تایید Order Block معتبر است؟
    /// </summary>
    public bool HasBOS { get; init; }

    /// <summary>
    /// آیا الگوی FVG در تایید Order Block معتبر است؟
    /// </summary>
    public bool HasFVG { get; init; }

    /// <summary>
    /// اندیکس شمع تایید ساختار (BOS/FVG) - برای ردیابی زمان تایید
    /// -1 = بدون تایید
    /// </summary>
    public int StructureConfirmationIndex { get; init; }

    /// <summary>
    /// تبدیل زمان Unix به DateTime UTC
    /// </summary>
    public DateTime ToUtcDateTime() => DateTimeOffset.FromUnixTimeSeconds(StartTime).UtcDateTime;

    /// <summary>
    /// ایجاد نسخه ملموس شده
    /// </summary>
    public OrderBlockDto WithMitigationStatus(bool isMitigated, decimal mitigationPercent = 0, OrderBlockConsumptionType? consumptionType = null)
    {
        // This keeps the position, type, colour, BOS/FVG flags and confirmation index. Mitigation
        // fields are replaced, and if consumptionType is not passed it becomes null even when the
        // previous value was set.
        return new OrderBlockDto(StartTime, TopPrice, BottomPrice, Type, CandleIndex, Color, isMitigated, mitigationPercent,HasBOS,HasFVG,StructureConfirmationIndex, consumptionType);
    }


    /// <summary>
    /// محاسبه اندازه Order Block
    /// </summary>
    public decimal GetSize() => Math.Abs(TopPrice - BottomPrice);

    /// <summary>
    /// محاسبه نقطه میانی
    /// </summary>
    public decimal GetMidLevel() => (TopPrice + BottomPrice) / 2.0m;

    /// <summary>
    /// بررسی آیا قیمت در محدوده Order Block است
    /// </summary>
    public bool ContainsPrice(decimal price) => price >= BottomPrice && price <= TopPrice;

    /// <summary>
    /// دریافت رنگ بر اساس نوع
    /// </summary>
    public string GetColor() => Type switch
    {
        OrderBlockType.Bullish => "#00C851", // سبز روشن
        OrderBlockType.Bearish => "#FF3547", // قرمز
        _ => "#808080"
    };

    /// <summary>
    /// ToUtcDateTime treats StartTime as seconds. A timestamp in milliseconds would be out of range
    /// for FromUnixTimeSeconds and throw.
    /// </summary>
    public override string ToString()
    {
        var typeText = Type == OrderBlockType.Bullish ? "صعودی" : "نزولی";
        // The percentage is shown with no decimals only when the block is mitigated, for example
        // 62.5 prints as 63%. Fresh blocks hide MitigationPercent.
        var mitigationText = IsMitigated ? $"مصرف‌شده ({MitigationPercent:F0}%)" : "تازه";
        var structText = $"BOS:{(HasBOS ? "✓" : "✗")} FVG:{(HasFVG ? "✓" : "✗")}";
        // The bottom price is printed before the top, and Size is the absolute difference, so a
        // block from 100 to 104 shows 100.00 - 104.00 (Size: 4.00).
        return $"[OB {typeText}] {ToUtcDateTime():yyyy-MM-dd HH:mm} | {BottomPrice:F2} - {TopPrice:F2} (Size: {GetSize():F2}) [{mitigationText}] {structText}";
    }
}

/// <summary>
/// آمار تفصیلی Order Blocks
/// </summary>
public readonly struct OrderBlockStatistics
{
    /// <summary>
    /// تعداد کل Order Blocks
    /// </summary>
    public int TotalCount { get; init; }

    /// <summary>
    /// تعداد Order Blocks صعودی
    /// </summary>
    public int BullishCount { get; init; }

    /// <summary>
    /// تعداد Order Blocks نزولی
    /// </summary>
    public int BearishCount { get; init; }

    /// <summary>
    /// تعداد Order Blocks ملموس نشده
    /// </summary>
    public int UnmitigatedCount { get; init; }

    /// <summary>
    /// تعداد Order Blocks ملموس شده
    /// </summary>
    public int MitigatedCount { get; init; }

    /// <summary>
    /// تعداد Order Blocks تایید شده با BOS یا FVG
    /// </summary>
    public int ValidatedCount { get; init; }

    /// <summary>
    /// These counts are stored, not derived, so Total need not equal Bullish plus Bearish, or Fresh
    /// plus Mitigated.
    /// </summary>
    public override string ToString()
    {
        return $"Total: {TotalCount} (Bullish: {BullishCount}, Bearish: {BearishCount}) | " +
               $"Fresh: {UnmitigatedCount}, Mitigated: {MitigatedCount} | Validated: {ValidatedCount}";
    }
}
