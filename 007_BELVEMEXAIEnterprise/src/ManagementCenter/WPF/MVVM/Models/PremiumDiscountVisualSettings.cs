using System;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Settings for Premium/Discount Zone visualization
/// </summary>
public class PremiumDiscountVisualSettings : ViewModelBase
{
    /// <summary>
    /// Field initializers are the defaults that ResetToDefaults writes back; change both together.
    /// </summary>
    private bool _isEnabled;
    private bool _followChartTimeFrame = true;
    private BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval _timeFrame = BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.FifteenMinutes;
    private string _premiumColor = "#ef5350";
    private string _discountColor = "#26a69a";
    private double _zoneOpacity = 0.3;
    private string _equilibriumColor = "#FFFFFF";
    private double _equilibriumOpacity = 0.7;
    private double _equilibriumThickness = 1.5;
    private bool _showLabels = true;

    /// <summary>
    /// Whether Premium/Discount visualization is enabled
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// Follow chart time frame (uses chart's selected interval instead of fixed interval)
    /// </summary>
    public bool FollowChartTimeFrame
    {
        get => _followChartTimeFrame;
        set => SetProperty(ref _followChartTimeFrame, value);
    }

    /// <summary>
    /// Time frame for detection (used when FollowChartTimeFrame is false) - M1, M5, M15, M30, H1, H4
    /// </summary>
    public BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval TimeFrame
    {
        // Stored and notified even while FollowChartTimeFrame is true, so a chosen fixed interval
        // is kept for when following is turned off.
        get => _timeFrame;
        set => SetProperty(ref _timeFrame, value);
    }

    /// <summary>
    /// Premium zone color (hex format)
    /// </summary>
    public string PremiumColor
    {
        get => _premiumColor;
        // A null colour falls back to the premium default instead of being stored.
        set => SetProperty(ref _premiumColor, value ?? "#ef5350");
    }

    /// <summary>
    /// Discount zone color (hex format)
    /// </summary>
    public string DiscountColor
    {
        get => _discountColor;
        set => SetProperty(ref _discountColor, value ?? "#26a69a");
    }

    /// <summary>
    /// Zone background opacity (0.0 - 1.0)
    /// </summary>
    public double ZoneOpacity
    {
        get => _zoneOpacity;
        // Zone opacity is clamped to 0.0 to 1.0, e.g. 1.5 is stored as 1.0.
        set => SetProperty(ref _zoneOpacity, Math.Clamp(value, 0.0, 1.0));
    }

    /// <summary>
    /// Equilibrium line color (hex format)
    /// </summary>
    public string EquilibriumColor
    {
        get => _equilibriumColor;
        set => SetProperty(ref _equilibriumColor, value ?? "#FFFFFF");
    }

    /// <summary>
    /// Equilibrium line opacity (0.0 - 1.0)
    /// </summary>
    public double EquilibriumOpacity
    {
        get => _equilibriumOpacity;
        // The equilibrium line opacity is clamped to 0.0 to 1.0.
        set => SetProperty(ref _equilibriumOpacity, Math.Clamp(value, 0.0, 1.0));
    }

    /// <summary>
    /// Equilibrium line thickness
    /// </summary>
    public double EquilibriumThickness
    {
        get => _equilibriumThickness;
        // Thickness is held in 0.5 to 5.0; 0.1 is stored as 0.5.
        set => SetProperty(ref _equilibriumThickness, Math.Clamp(value, 0.5, 5.0));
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
        // Each setter raises a notification only for properties whose value actually changes.
        IsEnabled = false;
        FollowChartTimeFrame = true;
        TimeFrame = BELVEMEX.AI.Enterprise.Library.Enums.KlineInterval.FifteenMinutes;
        PremiumColor = "#ef5350";
        DiscountColor = "#26a69a";
        ZoneOpacity = 0.3;
        EquilibriumColor = "#FFFFFF";
        EquilibriumOpacity = 0.7;
        EquilibriumThickness = 1.5;
        ShowLabels = true;
    }

    /// <summary>
    /// Create a copy of current settings
    /// </summary>
    public PremiumDiscountVisualSettings Clone()
    {
        // Copies go through the setters, which clamp and replace nulls again; stored values are
        // already valid, so the copy matches.
        return new PremiumDiscountVisualSettings
        {
            IsEnabled = IsEnabled,
            FollowChartTimeFrame = FollowChartTimeFrame,
            TimeFrame = TimeFrame,
            PremiumColor = PremiumColor,
            DiscountColor = DiscountColor,
            ZoneOpacity = ZoneOpacity,
            EquilibriumColor = EquilibriumColor,
            EquilibriumOpacity = EquilibriumOpacity,
            EquilibriumThickness = EquilibriumThickness,
            ShowLabels = ShowLabels
        };
    }
}
