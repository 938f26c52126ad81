using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using System.Text.Json;

namespace BELVEMEX.AI.Lens.Analysis;

/** @brief حالت تحلیل که بین جلسات در یک فایل JSON نگه داشته می‌شود. */
internal sealed class AnalysisState
{
    public const string FileName = "analysis.json";
    /// <summary>
    /// The same options are used for reading and writing so saved files round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    public int SwingStrength { get; set; } = SwingStrengthService.FirstRunDefault;
    public int RecentTrendLookbackCount { get; set; } = LensAnalysisViewModel.DefaultLookback;
    public bool ShowGaps { get; set; }
    public bool HideMitigatedGaps { get; set; }
    public bool ShowMarketStructure { get; set; }
    public bool ShowTrendlines { get; set; }
    /// <summary>ترسیم BoS/ChoCh در چارت و گزارش تحلیل.</summary>
    public bool ShowBOS { get; set; }
    public bool ShowOrderBlocks { get; set; }
    /// <summary>انحراف ZigZag به درصد.</summary>
    public decimal ZigZagDeviationPercent { get; set; }
    /// <summary>تنظیمات ظاهری بخش‌های نمایشی.</summary>
    public FvgVisualSettings Fvg { get; set; } = new();
    public TrendlineVisualSettings Trendlines { get; set; } = new();
    public OrderBlockVisualSettings OrderBlocks { get; set; } = new();
    public MtfOrderBlockSettings MultiTimeframe { get; set; } = new();
    public MssVisualSettings Mss { get; set; } = new();
    public PremiumDiscountVisualSettings PremiumDiscount { get; set; } = new();
    public SessionVisualSettings Sessions { get; set; } = new();

    /// <returns>حالت ذخیره‌شده یا پیش‌فرض، پس از نرمال‌سازی مقادیر.</returns>
    public static AnalysisState Read(string path)
    {
        AnalysisState? state = null;
        try
        {
            if (File.Exists(path))
                state = JsonSerializer.Deserialize<AnalysisState>(File.ReadAllText(path), Options);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or NotSupportedException or ArgumentException)
        {
            // فایل تنظیمات خراب یا قفل است؛ با پیش‌فرض ادامه می‌دهیم.
            state = null;
        }
        // Every path, including a missing or corrupt file, goes through normalization, so callers
        // always get clamped values and non-null settings objects.
        return (state ?? new AnalysisState()).Normalized();
    }

    /// <summary>حالت را در فایل می‌نویسد؛ خواندن بعدی همین را می‌بیند.</summary>
    public void Save(string path)
    {
        try
        {
            // Creating the directory first lets the first save succeed on a fresh install.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(this, Options));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // نوشتن روی دیسک شکست خورد؛ نادیده گرفته می‌شود.
        }
    }

    private AnalysisState Normalized()
    {
        SwingStrength = SwingStrengthService.Clamp(SwingStrength);
        ZigZagDeviationPercent = SwingStrengthService.ClampDeviation(ZigZagDeviationPercent);
        // A lookback of 0 becomes 2 and 50 becomes 20.
        RecentTrendLookbackCount = Math.Clamp(RecentTrendLookbackCount, LensAnalysisViewModel.MinLookback, LensAnalysisViewModel.MaxLookback);
        // A file containing "Fvg": null deserializes to null, overriding the initializer; these
        // restore defaults.
        Fvg ??= new FvgVisualSettings();
        Trendlines ??= new TrendlineVisualSettings();
        OrderBlocks ??= new OrderBlockVisualSettings();
        MultiTimeframe ??= new MtfOrderBlockSettings();
        Mss ??= new MssVisualSettings();
        PremiumDiscount ??= new PremiumDiscountVisualSettings();
        Sessions ??= new SessionVisualSettings();
        // The config list itself may be null in the file, so it is restored before the merge below
        // reads it.
        MultiTimeframe.TimeFrameConfigs ??= new();
        // فایل قدیمی بازهٔ تازه را ندارد؛ سطر استاندارد به انتها می‌رود (ترتیب و روشن بودن کاربر دست نخورده).
        foreach (MtfTimeFrameConfig standard in new MtfOrderBlockSettings().TimeFrameConfigs.Where(
                     standard => MultiTimeframe.TimeFrameConfigs.All(saved => saved.Interval != standard.Interval)))
            MultiTimeframe.TimeFrameConfigs.Add(standard);
        return this;
    }
}
