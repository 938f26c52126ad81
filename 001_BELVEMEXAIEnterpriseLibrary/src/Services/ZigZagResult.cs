namespace BELVEMEX.AI.Enterprise.Library.Services;

/// <summary>
/// نتیجه محاسبه ZigZag شامل نقاط و خطوط
/// </summary>
public class ZigZagResult
{
    /// <summary>
    /// نقاط نوسان شناسایی شده
    /// </summary>
    public List<ZigZagPoint> Points { get; init; } = [];

    /// <summary>
    /// خطوط اتصال نقاط نوسان
    /// </summary>
    public List<ZigZagLine> Lines { get; init; } = [];

    /// <summary>
    /// رنگ پیش‌فرض خطوط
    /// </summary>
    public string Color { get; init; } = "#2196F3";

    /// <summary>
    /// ضخامت پیش‌فرض خطوط
    /// </summary>
    public double LineWidth { get; init; } = 1.5;
}

/// <summary>
/// نقطه نوسان (Swing Point) در ZigZag
/// </summary>
public readonly struct ZigZagPoint
{
    /// <summary>
    /// زمان رخداد (Unix timestamp به ثانیه)
    /// </summary>
    public long Time { get; init; }

    /// <summary>
    /// قیمت نقطه (High برای سقف، Low برای کف)
    /// </summary>
    public decimal Price { get; init; }

    /// <summary>
    /// نوع نقطه: Swing High یا Swing Low
    /// </summary>
    public SwingType Type { get; init; }

    /// <summary>
    /// اندیس شمع در دنباله داده‌ها
    /// </summary>
    public int CandleIndex { get; init; }

    /// <summary>
    /// Any type other than High is labelled as a low.
    /// </summary>
    public override string ToString()
    {
        var typeText = Type == SwingType.High ? "سقف" : "کف";
        return $"[{typeText}] @ {Price:N2}";
    }
}

/// <summary>
/// خط اتصال دو نقطه نوسان در ZigZag
/// </summary>
public readonly struct ZigZagLine
{
    /// <summary>
    /// زمان شروع خط
    /// </summary>
    public long StartTime { get; init; }

    /// <summary>
    /// قیمت شروع خط
    /// </summary>
    public decimal StartPrice { get; init; }

    /// <summary>
    /// زمان پایان خط
    /// </summary>
    public long EndTime { get; init; }

    /// <summary>
    /// قیمت پایان خط
    /// </summary>
    public decimal EndPrice { get; init; }

    /// <summary>
    /// رنگ خط
    /// </summary>
    public string Color { get; init; }

    /// <summary>
    /// ضخامت خط
    /// </summary>
    public double LineWidth { get; init; }

    /// <summary>
    /// محاسبه اندازه موج (طول خط)
    /// </summary>
    public decimal GetWaveSize() => Math.Abs(EndPrice - StartPrice);

    /// <summary>
    /// بررسی آیا موج صعودی است
    /// </summary>
    public bool IsUpWave => EndPrice > StartPrice;

    /// <summary>
    /// A flat wave with EndPrice equal to StartPrice is reported as bearish, because IsUpWave
    /// requires a strict increase.
    /// </summary>
    public override string ToString()
    {
        var trend = IsUpWave ? "صعودی" : "نزولی";
        // The change is an absolute value, so a wave from 105 to 100 prints a change of 5.00 and
        // the direction comes only from the label.
        return $"[{trend}] از {StartPrice:N2} به {EndPrice:N2} (تغییر: {GetWaveSize():N2})";
    }
}

/// <summary>
/// آمار و محاسبات مربوط به تغییر ZigZag
/// </summary>
public readonly struct ZigZagStatistics
{
    /// <summary>
    /// تعداد موج‌های شناسایی شده
    /// </summary>
    public int TotalWaves { get; init; }

    /// <summary>
    /// میانگین اندازه موج‌ها
    /// </summary>
    public decimal AverageWaveSize { get; init; }

    /// <summary>
    /// بزرگ‌ترین موج شناسایی شده
    /// </summary>
    public decimal LargestWave { get; init; }

    /// <summary>
    /// کوچک‌ترین موج شناسایی شده
    /// </summary>
    public decimal SmallestWave { get; init; }

    /// <summary>
    /// تعداد موج‌های صعودی
    /// </summary>
    public int UpWaves { get; init; }

    /// <summary>
    /// تعداد موج‌های نزولی
    /// </summary>
    public int DownWaves { get; init; }

    /// <summary>
    /// آمار روند: تعداد موج‌های صعودی
    /// </summary>
    public int UptrendWaves => UpWaves;

    /// <summary>
    /// آمار روند: تعداد موج‌های نزولی
    /// </summary>
    public int DowntrendWaves => DownWaves;

    /// <summary>
    /// میانگین طول موج (معادل میانگین اندازه موج)
    /// </summary>
    public decimal AverageWaveLength => AverageWaveSize;

    /// <summary>
    /// UptrendWaves, DowntrendWaves and AverageWaveLength are aliases of these fields. Only the
    /// base values are printed here, and F2 rounds the average.
    /// </summary>
    public override string ToString()
    {
        return $"موج‌ها: {TotalWaves} (صعودی: {UpWaves}, نزولی: {DownWaves}) | میانگین: {AverageWaveSize:F2}";
    }
}
