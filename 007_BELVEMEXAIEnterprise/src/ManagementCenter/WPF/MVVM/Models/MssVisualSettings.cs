using System;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Settings for MSS (Market Structure Shift) OB visualization.
/// Separate settings from standard OB visualization with independent styling.
/// </summary>
public class MssVisualSettings : ViewModelBase
{
    /// <summary>
    /// Field initializers hold the same defaults that ResetToDefaults writes back, so a new
    /// instance and a reset one match; change both together.
    /// </summary>
    private bool _isEnabled;
    private BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval _mssTimeFrame = BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.FifteenMinutes;
    private string _bullishColor = "#00C851";
    private string _bearishColor = "#FF3547";
    private double _boxOpacity = 0.15;
    private double _borderOpacity = 0.75;
    private double _borderThickness = 1.5;
    private OrderBlockBorderStyle _borderStyle = OrderBlockBorderStyle.Dashed;
    private bool _showArrows = true;
    private bool _showLabels = true;
    private OrderBlockRenderOrder _renderOrder = OrderBlockRenderOrder.Background;

    /// <summary>
    /// Whether MSS OB visualization is enabled
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// Time frame for MSS detection (M15, M5, M1)
    /// </summary>
    public BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval MssTimeFrame
    {
        get => _mssTimeFrame;
        set => SetProperty(ref _mssTimeFrame, value);
    }

    /// <summary>
    /// Bullish MSS OB color (hex format)
    /// </summary>
    public string BullishColor
    {
        get => _bullishColor;
        // A null colour falls back to the bullish default instead of being stored, so the getter
        // never returns null.
        set => SetProperty(ref _bullishColor, value ?? "#00C851");
    }

    /// <summary>
    /// Bearish MSS OB color (hex format)
    /// </summary>
    public string BearishColor
    {
        get => _bearishColor;
        set => SetProperty(ref _bearishColor, value ?? "#FF3547");
    }

    /// <summary>
    /// Box opacity (0.0 - 1.0)
    /// </summary>
    public double BoxOpacity
    {
        get => _boxOpacity;
        // Out-of-range input is clamped rather than rejected, e.g. 1.4 is stored as 1.0 and -0.2
        // as 0.0.
        set => SetProperty(ref _boxOpacity, Math.Clamp(value, 0.0, 1.0));
    }

    /// <summary>
    /// Border opacity (0.0 - 1.0)
    /// </summary>
    public double BorderOpacity
    {
        get => _borderOpacity;
        set => SetProperty(ref _borderOpacity, Math.Clamp(value, 0.0, 1.0));
    }

    /// <summary>
    /// Border thickness in pixels
    /// </summary>
    public double BorderThickness
    {
        get => _borderThickness;
        // Thickness is kept between 0.5 and 5.0 pixels; 0.2 becomes 0.5 and 8 becomes 5.0.
        set => SetProperty(ref _borderThickness, Math.Clamp(value, 0.5, 5.0));
    }

    /// <summary>
    /// Border line style
    /// </summary>
    public OrderBlockBorderStyle BorderStyle
    {
        get => _borderStyle;
        set => SetProperty(ref _borderStyle, value);
    }

    /// <summary>
    /// Whether to show arrows
    /// </summary>
    public bool ShowArrows
    {
        get => _showArrows;
        set => SetProperty(ref _showArrows, value);
    }

    /// <summary>
    /// Whether to show labels
    /// </summary>
    public bool ShowLabels
    {
        get => _showLabels;
        set => SetProperty(ref _showLabels, value);
    }

    /// <summary>
    /// Render order of MSS OB (Background/Foreground/Both)
    /// </summary>
    public OrderBlockRenderOrder RenderOrder
    {
        get => _renderOrder;
        set => SetProperty(ref _renderOrder, value);
    }

    /// <summary>
    /// Reset to default visual settings
    /// </summary>
    public void ResetToDefaults()
    {
        // Each assignment goes through its setter, so only properties whose value actually changes
        // raise a notification.
        IsEnabled = false;
        MssTimeFrame = BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.FifteenMinutes;
        BullishColor = "#00C851";
        BearishColor = "#FF3547";
        BoxOpacity = 0.15;
        BorderOpacity = 0.75;
        BorderThickness = 1.5;
        BorderStyle = OrderBlockBorderStyle.Dashed;
        ShowArrows = true;
        ShowLabels = true;
        RenderOrder = OrderBlockRenderOrder.Background;
    }

    /// <summary>
    /// Create a copy of current settings
    /// </summary>
    public MssVisualSettings Clone()
    {
        // Copies go through the setters, which clamp again; values are already in range, so the
        // copy matches the source.
        return new MssVisualSettings
        {
            IsEnabled = IsEnabled,
            MssTimeFrame = MssTimeFrame,
            BullishColor = BullishColor,
            BearishColor = BearishColor,
            BoxOpacity = BoxOpacity,
            BorderOpacity = BorderOpacity,
            BorderThickness = BorderThickness,
            BorderStyle = BorderStyle,
            ShowArrows = ShowArrows,
            ShowLabels = ShowLabels,
            RenderOrder = RenderOrder
        };
    }
}
