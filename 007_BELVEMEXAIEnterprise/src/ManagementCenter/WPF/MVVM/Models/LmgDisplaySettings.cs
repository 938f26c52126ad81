using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// تنظیمات نمایش LMG پایدار ویژه همین پروفایل انالیز: کدام تایم‌فریم‌های مبدا نمایش داده شوند،
/// خطوط/برچسب نمایش یابند یا نه.
/// </summary>
public sealed class LmgDisplaySettings
{
    private const string FileName = "lmg-display-settings.json";

    /// <summary>
    /// Properties with no initializer default to false, and ZigZagStrength to 2, when their key is
    /// absent from the file.
    /// </summary>
    [JsonPropertyName("showLines")]
    public bool ShowLines { get; set; } = true;
    [JsonPropertyName("showLabels")]
    public bool ShowLabels { get; set; } = true;
    [JsonPropertyName("show1H")]
    public bool Show1H { get; set; } = true;
    [JsonPropertyName("show4H")]
    public bool Show4H { get; set; } = true;
    [JsonPropertyName("show1D")]
    public bool Show1D { get; set; } = true;
    [JsonPropertyName("show1W")]
    public bool Show1W { get; set; } = true;
    /// <summary>جزئیات تکنیکی قاب: OB مبدا و ZigZag خودی. پیش‌فرض false: چارت پیش‌فرض ساده می‌ماند.</summary>
    [JsonPropertyName("showOriginBoxes")]
    public bool ShowOriginBoxes { get; set; }
    [JsonPropertyName("showTooltip")]
    public bool ShowTooltip { get; set; }
    /// <summary>حالت سریع MMS.</summary>
    [JsonPropertyName("instantMode")]
    public bool InstantMode { get; set; }
    /// <summary>واقعه mitigated/collected نمایش داده شود یا فقط فعال/پیشنهادی.</summary>
    [JsonPropertyName("showMitigated")]
    public bool ShowMitigated { get; set; }
    /// <summary>ZigZag خودی وقتی منبع PCAP/TradingView باشد. پیش‌فرض خاموش.</summary>
    [JsonPropertyName("showOwnZigZag")]
    public bool ShowOwnZigZag { get; set; }
    /// <summary>قدرت زیگزاگ تشخیص MSS، پیش‌فرض 2.</summary>
    [JsonPropertyName("zigZagStrength")]
    public int ZigZagStrength { get; set; } = 2;

    public static string FilePath => AnalysisSettingsFolder.PathOf(FileName);
    public static Task<bool> SaveAsync(LmgDisplaySettings settings) => SettingsFile.WriteAsync(FilePath, settings);
    public static LmgDisplaySettings Load()
    {
        // Any read or parse failure gives all the defaults, so a corrupt file loses every toggle
        // together.
        try { return SettingsFile.Read<LmgDisplaySettings>(FilePath) ?? new LmgDisplaySettings(); }
        catch { return new LmgDisplaySettings(); }
    }
}
