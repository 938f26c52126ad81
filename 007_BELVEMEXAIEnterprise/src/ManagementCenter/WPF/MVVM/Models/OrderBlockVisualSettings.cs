using System;
using BELVEMEX.AI.Enterprise.Library.Services;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Settings for Order Block visualization (Colors, Opacity, Border, Rendering).
/// Timeframe and Filter Engine settings are in CandlestickChartController.
/// </summary>
public class OrderBlockVisualSettings : ViewModelBase
{
    /// <summary>
    /// Field initializers and ResetToDefaults must agree; unset fields take the enum's zero member
    /// and 0.0, which the reset writes explicitly as Wick, Background, Solid and 0 box opacity.
    /// </summary>
    private bool _showOrderBlocks = true;
    private bool _showOnlyUnmitigated;
    private bool _requireFreshFVG;
    private bool _requireBOS;
    private bool _requireColorPolarity;
    private OrderBlockConsumptionType _consumptionType;
    private OrderBlockRenderOrder _renderOrder;
    private string _bullishColor = "#00C851";
    private string _bearishColor = "#FF3547";
    /// <summary>
    /// Box opacity defaults to 0, so only the borders are visible until the user raises it.
    /// </summary>
    private double _boxOpacity;
    private double _borderOpacity = 0.75;
    private double _borderThickness = 1.0;
    private OrderBlockBorderStyle _borderStyle;
    private bool _showMidLevel = true;
    private double _midLevelOpacity = 0.5;
    private bool _showLabels = true;

    /// <summary>
    /// Whether to show Order Blocks
    /// </summary>
    public bool ShowOrderBlocks
    {
        get => _showOrderBlocks;
        set => SetProperty(ref _showOrderBlocks, value);
    }

    /// <summary>
    /// Whether to show only unmitigated Order Blocks
    /// </summary>
    public bool ShowOnlyUnmitigated
    {
        get => _showOnlyUnmitigated;
        set => SetProperty(ref _showOnlyUnmitigated, value);
    }

    /// <summary>
    /// Require Fresh FVG for Bear OB (Price must break FVG first)
    /// </summary>
    public bool RequireFreshFVG
    {
        get => _requireFreshFVG;
        set => SetProperty(ref _requireFreshFVG, value);
    }

    /// <summary>
    /// Attach only with BOS (Order Block must be accompanied by Break of Structure)
    /// </summary>
    public bool RequireBOS
    {
        get => _requireBOS;
        set => SetProperty(ref _requireBOS, value);
    }

    /// <summary>
    /// Require Color Polarity for Engulfing (FVG candle color requirement)
    /// </summary>
    public bool RequireColorPolarity
    {
        get => _requireColorPolarity;
        set => SetProperty(ref _requireColorPolarity, value);
    }

    /// <summary>
    /// OB Consumption Type (Wick/Close)
    /// </summary>
    public OrderBlockConsumptionType ConsumptionType
    {
        get => _consumptionType;
        set => SetProperty(ref _consumptionType, value);
    }

    /// <summary>
    /// OB Render Order (Background = behind candles, Foreground = on top of candles)
    /// </summary>
    public OrderBlockRenderOrder RenderOrder
    {
        get => _renderOrder;
        set => SetProperty(ref _renderOrder, value);
    }

    /// <summary>
    /// Bullish OB color (hex format)
    /// </summary>
    public string BullishColor
    {
        get => _bullishColor;
        // A null colour falls back to the bullish default instead of being stored.
        set => SetProperty(ref _bullishColor, value ?? "#00C851");
    }

    /// <summary>
    /// Bearish OB color (hex format)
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
        // Values outside 0.0 to 1.0 are clamped, e.g. -0.5 is stored as 0.0.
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
    /// Border thickness (1.0 - 5.0)
    /// </summary>
    public double BorderThickness
    {
        get => _borderThickness;
        // The lower limit here is 1.0, not the 0.5 used by the other settings types; 0.7 is stored
        // as 1.0.
        set => SetProperty(ref _borderThickness, Math.Clamp(value, 1.0, 5.0));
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
    /// Whether to show Mid-Level (mid centerline)
    /// </summary>
    public bool ShowMidLevel
    {
        get => _showMidLevel;
        set => SetProperty(ref _showMidLevel, value);
    }

    /// <summary>
    /// Mid-Level opacity (0.0 - 1.0)
    /// </summary>
    public double MidLevelOpacity
    {
        get => _midLevelOpacity;
        // The mid-level opacity is clamped to 0.0 to 1.0 the same way as the box and border.
        set => SetProperty(ref _midLevelOpacity, Math.Clamp(value, 0.0, 1.0));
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
    /// Reset to default visual settings
    /// </summary>
    public void ResetToDefaults()
    {
        // Each setter raises a notification only when the value actually changes.
        ShowOrderBlocks = true;
        ShowOnlyUnmitigated = false;
        RequireFreshFVG = false;
        RequireBOS = false;
        RequireColorPolarity = false;
        ConsumptionType = OrderBlockConsumptionType.ShadowTouch;
        RenderOrder = OrderBlockRenderOrder.Background;
        BullishColor = "#00C851";
        BearishColor = "#FF3547";
        BoxOpacity = 0;
        BorderOpacity = 0.75;
        BorderThickness = 1.0;
        BorderStyle = OrderBlockBorderStyle.Solid;
        ShowMidLevel = true;
        MidLevelOpacity = 0.5;
        ShowLabels = true;
    }

    /// <summary>
    /// Create a copy of current settings
    /// </summary>
    public OrderBlockVisualSettings Clone()
    {
        // Copies go through the setters, which clamp again; stored values are already in range, so
        // nothing shifts.
        return new OrderBlockVisualSettings
        {
            ShowOrderBlocks = ShowOrderBlocks,
            ShowOnlyUnmitigated = ShowOnlyUnmitigated,
            RequireFreshFVG = RequireFreshFVG,
            RequireBOS = RequireBOS,
            RequireColorPolarity = RequireColorPolarity,
            ConsumptionType = ConsumptionType,
            RenderOrder = RenderOrder,
            BullishColor = BullishColor,
            BearishColor = BearishColor,
            BoxOpacity = BoxOpacity,
            BorderOpacity = BorderOpacity,
            BorderThickness = BorderThickness,
            BorderStyle = BorderStyle,
            ShowMidLevel = ShowMidLevel,
            MidLevelOpacity = MidLevelOpacity,
            ShowLabels = ShowLabels
        };
    }
}
