/*
 * Holds the chart logo's visibility, corner, size, opacity and margins as a bindable settings
 * object that is saved as JSON in the analysis settings folder. Setters clamp every numeric value,
 * so both UI edits and deserialized values land in range. The four Is* booleans mirror Position
 * for radio-button style binding, and Position's setter raises change notifications for them. Load
 * returns defaults when reading yields null or throws.
 */
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

public sealed class ChartLogoSettings : ViewModelBase
{
    private const string FileName = "chart-logo-settings.json";
    private bool _isVisible = true;
    private ChartLogoPosition _position = ChartLogoPosition.TopRight;
    private int _size = 150;
    private double _opacity = 0.5;
    private int _marginX = 75;
    private int _marginY = 10;

    [JsonPropertyName("isVisible")]
    public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
    [JsonPropertyName("position")]
    public ChartLogoPosition Position
    {
        get => _position;
        set
        {
            // Skips the four derived notifications when the position did not actually change.
            if (!SetProperty(ref _position, value)) return;
            OnPropertyChanged(nameof(IsTopRight)); OnPropertyChanged(nameof(IsTopLeft));
            OnPropertyChanged(nameof(IsBottomRight)); OnPropertyChanged(nameof(IsBottomLeft));
        }
    }
    /// <summary>
    /// Assigning false does nothing; assigning true moves Position, whose setter then notifies all
    /// four flags.
    /// </summary>
    [JsonIgnore] public bool IsTopRight { get => Position == ChartLogoPosition.TopRight; set { if (value) Position = ChartLogoPosition.TopRight; } }
    [JsonIgnore] public bool IsTopLeft { get => Position == ChartLogoPosition.TopLeft; set { if (value) Position = ChartLogoPosition.TopLeft; } }
    [JsonIgnore] public bool IsBottomRight { get => Position == ChartLogoPosition.BottomRight; set { if (value) Position = ChartLogoPosition.BottomRight; } }
    [JsonIgnore] public bool IsBottomLeft { get => Position == ChartLogoPosition.BottomLeft; set { if (value) Position = ChartLogoPosition.BottomLeft; } }
    [JsonPropertyName("size")]
    public int Size { get => _size; set => SetProperty(ref _size, Math.Clamp(value, 40, 400)); }
    [JsonPropertyName("opacity")]
    public double Opacity { get => _opacity; set => SetProperty(ref _opacity, Math.Clamp(value, 0.05, 1d)); }
    [JsonPropertyName("marginX")]
    public int MarginX { get => _marginX; set => SetProperty(ref _marginX, Math.Clamp(value, 0, 400)); }
    [JsonPropertyName("marginY")]
    public int MarginY { get => _marginY; set => SetProperty(ref _marginY, Math.Clamp(value, 0, 400)); }

    public void ResetToDefaults()
    {
        IsVisible = true;
        Position = ChartLogoPosition.TopRight;
        Size = 150;
        Opacity = 0.5;
        MarginX = 75;
        MarginY = 10;
    }

    public void CopyFrom(ChartLogoSettings other)
    {
        ArgumentNullException.ThrowIfNull(other);
        IsVisible = other.IsVisible;
        Position = other.Position;
        Size = other.Size;
        Opacity = other.Opacity;
        MarginX = other.MarginX;
        MarginY = other.MarginY;
    }

    /// <summary>
    /// Maps Position to a camelCase key. Any value outside the three named cases, including
    /// TopRight itself, yields "topRight".
    /// </summary>
    public string PositionKey => Position switch
    {
        ChartLogoPosition.TopLeft => "topLeft",
        ChartLogoPosition.BottomRight => "bottomRight",
        ChartLogoPosition.BottomLeft => "bottomLeft",
        _ => "topRight",
    };
    public static string FilePath => AnalysisSettingsFolder.PathOf(FileName);
    public static Task<bool> SaveAsync(ChartLogoSettings settings) => SettingsFile.WriteAsync(FilePath, settings);
    public static ChartLogoSettings Load()
    {
        // Any exception during reading is swallowed and handled like a null result.
        try { return SettingsFile.Read<ChartLogoSettings>(FilePath) ?? new ChartLogoSettings(); }
        catch { return new ChartLogoSettings(); }
    }
}
