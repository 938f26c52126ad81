using System;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Configuration for a single time frame in MTF Order Block visualization
/// </summary>
public class MtfTimeFrameConfig : ViewModelBase
{
    private BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval _interval;
    private string _displayName;
    private string _color;
    private bool _isEnabled;
    private double _opacity;
    private OrderBlockBorderStyle _borderStyle;
    private double _borderThickness;
    private int _cornerRadius;

    /// <summary>
    /// Constructor arguments are stored directly without the clamping or null fallback the setters
    /// apply, so out-of-range opacity, thickness or radius and a null colour are kept as given.
    /// </summary>
    public MtfTimeFrameConfig(
        BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval interval,
        string displayName,
        string color,
        bool isEnabled = false,
        double opacity = 0.4,
        OrderBlockBorderStyle borderStyle = OrderBlockBorderStyle.Dashed,
        double borderThickness = 1.5,
        int cornerRadius = 4)
    {
        _interval = interval;
        _displayName = displayName;
        _color = color;
        _isEnabled = isEnabled;
        _opacity = opacity;
        _borderStyle = borderStyle;
        _borderThickness = borderThickness;
        _cornerRadius = cornerRadius;
    }

    /// <summary>
    /// Time frame interval (5m, 15m, 30m, 1h, 2h, 4h, 1d, 1w, etc.)
    /// </summary>
    public BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval Interval
    {
        get => _interval;
        set => SetProperty(ref _interval, value);
    }

    /// <summary>
    /// Display name for UI (e.g., "5m", "15m", "1H", "4H")
    /// </summary>
    public string DisplayName
    {
        get => _displayName;
        set => SetProperty(ref _displayName, value);
    }

    /// <summary>
    /// Hex color string (e.g., "#9C27B0", "#2196F3")
    /// </summary>
    public string Color
    {
        get => _color;
        // A null colour is replaced by a grey fallback instead of being stored.
        set => SetProperty(ref _color, value ?? "#808080");
    }

    /// <summary>
    /// Whether this time frame is enabled for visualization
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// Background opacity (0.0 = transparent, 1.0 = opaque)
    /// </summary>
    public double Opacity
    {
        get => _opacity;
        // Opacity is held in 0.0 to 1.0; 1.3 is stored as 1.0.
        set => SetProperty(ref _opacity, Math.Clamp(value, 0.0, 1.0));
    }

    /// <summary>
    /// Border line style (Solid, Dashed, Dotted)
    /// </summary>
    public OrderBlockBorderStyle BorderStyle
    {
        get => _borderStyle;
        set => SetProperty(ref _borderStyle, value);
    }

    /// <summary>
    /// Border thickness in pixels
    /// </summary>
    public double BorderThickness
    {
        get => _borderThickness;
        // Thickness is held in 0.5 to 5.0 pixels.
        set => SetProperty(ref _borderThickness, Math.Clamp(value, 0.5, 5.0));
    }

    /// <summary>
    /// Corner radius in pixels for rounded corners
    /// </summary>
    public int CornerRadius
    {
        get => _cornerRadius;
        // Radius is held in 0 to 20 pixels; 25 is stored as 20 and -3 as 0.
        set => SetProperty(ref _cornerRadius, Math.Clamp(value, 0, 20));
    }

    /// <summary>
    /// Create a deep copy of this configuration
    /// </summary>
    public MtfTimeFrameConfig Clone()
    {
        // Passing values through the constructor skips the setters, so the copy keeps every value
        // exactly, including any not clamped.
        return new MtfTimeFrameConfig(
            Interval,
            DisplayName,
            Color,
            IsEnabled,
            Opacity,
            BorderStyle,
            BorderThickness,
            CornerRadius);
    }

    public override string ToString()
    {
        // The display name serves as the text when the item is shown without a template; a null
        // name yields null.
        return DisplayName;
    }
}
