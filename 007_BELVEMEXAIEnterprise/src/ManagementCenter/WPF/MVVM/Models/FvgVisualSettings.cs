/*
 * Holds bindable display options for FVG boxes and lines: render order, box and line opacity,
 * bullish and bearish colours, line thickness and style, and whether projections show. Opacities
 * are clamped to 0–1 and thickness to 1–3 on every set, while null colours revert to the built-in
 * green and red. Clone copies all eight values into a new instance through the same setters.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

public class FvgVisualSettings : ViewModelBase
{
    private FvgRenderOrder _renderOrder = FvgRenderOrder.Foreground;
    private double _boxOpacity = 0.55;
    private double _lineOpacity = 0.85;
    private string _bullishColor = "#00C851";
    private string _bearishColor = "#FF3547";
    private double _lineThickness = 2.0;
    private FvgLineStyle _lineStyle = FvgLineStyle.Solid;
    private bool _showProjections;

    public FvgRenderOrder RenderOrder
    {
        get => _renderOrder;
        set => SetProperty(ref _renderOrder, value);
    }
    public double BoxOpacity
    {
        get => _boxOpacity;
        set => SetProperty(ref _boxOpacity, Math.Clamp(value, 0, 1));
    }
    public double LineOpacity
    {
        get => _lineOpacity;
        set => SetProperty(ref _lineOpacity, Math.Clamp(value, 0, 1));
    }
    public string BullishColor
    {
        get => _bullishColor;
        // Only null is replaced with the default; any other string is stored as given.
        set => SetProperty(ref _bullishColor, value ?? "#00C851");
    }
    public string BearishColor
    {
        get => _bearishColor;
        set => SetProperty(ref _bearishColor, value ?? "#FF3547");
    }
    public double LineThickness
    {
        get => _lineThickness;
        // A thickness of 0.5 is stored as 1, and 4.0 as 3.
        set => SetProperty(ref _lineThickness, Math.Clamp(value, 1, 3));
    }
    public FvgLineStyle LineStyle
    {
        get => _lineStyle;
        set => SetProperty(ref _lineStyle, value);
    }
    public bool ShowProjections
    {
        get => _showProjections;
        set => SetProperty(ref _showProjections, value);
    }

    /// <summary>
    /// Assigns through the public setters, so each changed value raises its own notification.
    /// </summary>
    public void ResetToDefaults()
    {
        RenderOrder = FvgRenderOrder.Foreground;
        BoxOpacity = 0.55;
        LineOpacity = 0.85;
        BullishColor = "#00C851";
        BearishColor = "#FF3547";
        LineThickness = 2;
        LineStyle = FvgLineStyle.Solid;
        ShowProjections = false;
    }

    public FvgVisualSettings Clone() => new()
    {
        RenderOrder = RenderOrder,
        BoxOpacity = BoxOpacity,
        LineOpacity = LineOpacity,
        BullishColor = BullishColor,
        BearishColor = BearishColor,
        LineThickness = LineThickness,
        LineStyle = LineStyle,
        ShowProjections = ShowProjections
    };
}
