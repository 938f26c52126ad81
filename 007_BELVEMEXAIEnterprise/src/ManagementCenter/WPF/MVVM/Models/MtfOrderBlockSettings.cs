using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Multi-Timeframe (MTF) Order Block visualization settings.
/// Controls MTF OB display from multiple higher timeframes.
/// </summary>
public class MtfOrderBlockSettings : ViewModelBase
{
    private bool _isEnabled;
    private bool _showTimeFrameLabels = true;
    /// <summary>
    /// Field initializers are the defaults that ResetToDefaults restores; keep the two in step.
    /// </summary>
    private bool _showOnlyUnmitigated = true;  // PERFORMANCE: Show only unmitigated OBs by default
    private ObservableCollection<MtfTimeFrameConfig> _timeFrameConfigs = new();

    public MtfOrderBlockSettings()
    {
        // The constructor fills the list directly into the field, so no change notification fires
        // before anyone can be listening.
        InitializeDefaultTimeFrames();
    }

    /// <summary>
    /// Replaces the whole collection with a new instance and raises no notification itself; a
    /// caller that already exposes the list must announce TimeFrameConfigs afterwards.
    /// </summary>
    private void InitializeDefaultTimeFrames()
    {
        // Initialize with default time frames (all disabled by default for performance)
        _timeFrameConfigs = new ObservableCollection<MtfTimeFrameConfig>
        {
            new(KlineInterval.FiveMinutes, "5m", "#9C27B0", isEnabled: false, opacity: 0.35, borderStyle: OrderBlockBorderStyle.Dotted, borderThickness: 1.0, cornerRadius: 8),
            new(KlineInterval.FifteenMinutes, "15m", "#2196F3", isEnabled: false, opacity: 0.4, borderStyle: OrderBlockBorderStyle.Dotted, borderThickness: 1.0, cornerRadius: 6),
            new(KlineInterval.ThirtyMinutes, "30m", "#00BCD4", isEnabled: false, opacity: 0.45, borderStyle: OrderBlockBorderStyle.Dashed, borderThickness: 1.5, cornerRadius: 5),
            new(KlineInterval.OneHour, "1H", "#4CAF50", isEnabled: false, opacity: 0.5, borderStyle: OrderBlockBorderStyle.Dashed, borderThickness: 1.5, cornerRadius: 4),
            new(KlineInterval.TwoHours, "2H", "#8BC34A", isEnabled: false, opacity: 0.45, borderStyle: OrderBlockBorderStyle.Dashed, borderThickness: 2.0, cornerRadius: 4),
            new(KlineInterval.FourHours, "4H", "#FF9800", isEnabled: false, opacity: 0.4, borderStyle: OrderBlockBorderStyle.Solid, borderThickness: 2.0, cornerRadius: 3),
            new(KlineInterval.SixHours, "6H", "#FF5722", isEnabled: false, opacity: 0.35, borderStyle: OrderBlockBorderStyle.Solid, borderThickness: 2.5, cornerRadius: 3),
            new(KlineInterval.TwelveHours, "12H", "#E91E63", isEnabled: false, opacity: 0.3, borderStyle: OrderBlockBorderStyle.Solid, borderThickness: 3.0, cornerRadius: 2),
            new(KlineInterval.OneDay, "1D", "#F44336", isEnabled: false, opacity: 0.25, borderStyle: OrderBlockBorderStyle.Solid, borderThickness: 3.0, cornerRadius: 2),
            new(KlineInterval.OneWeek, "1W", "#9C27B0", isEnabled: false, opacity: 0.2, borderStyle: OrderBlockBorderStyle.Solid, borderThickness: 4.0, cornerRadius: 1)
        };
    }

    /// <summary>
    /// Whether MTF OB visualization is enabled
    /// </summary>
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// Show time frame labels on MTF OBs
    /// </summary>
    public bool ShowTimeFrameLabels
    {
        get => _showTimeFrameLabels;
        set => SetProperty(ref _showTimeFrameLabels, value);
    }

    /// <summary>
    /// Show only unmitigated MTF OBs (PERFORMANCE optimization)
    /// </summary>
    public bool ShowOnlyUnmitigated
    {
        get => _showOnlyUnmitigated;
        set => SetProperty(ref _showOnlyUnmitigated, value);
    }

    /// <summary>
    /// Collection of configurations for each time frame
    /// </summary>
    public ObservableCollection<MtfTimeFrameConfig> TimeFrameConfigs
    {
        get => _timeFrameConfigs;
        set => SetProperty(ref _timeFrameConfigs, value);
    }

    /// <summary>
    /// Get enabled time frame configurations
    /// </summary>
    public IEnumerable<MtfTimeFrameConfig> GetEnabledTimeFrames()
    {
        // Lazily evaluated: the filter runs when enumerated, so it reflects IsEnabled at that
        // moment, not at the call.
        return _timeFrameConfigs.Where(tf => tf.IsEnabled);
    }

    /// <summary>
    /// Get count of enabled time frames
    /// </summary>
    public int EnabledTimeFrameCount => _timeFrameConfigs.Count(tf => tf.IsEnabled);

    /// <summary>
    /// Enable/disable a specific time frame
    /// </summary>
    public void SetTimeFrameEnabled(KlineInterval interval, bool enabled)
    {
        // Only the first entry with this interval is changed; an interval not in the list is
        // ignored silently.
        var config = _timeFrameConfigs.FirstOrDefault(tf => tf.Interval == interval);
        if (config != null)
        {
            config.IsEnabled = enabled;
        }
    }

    /// <summary>
    /// Reset to default settings
    /// </summary>
    public void ResetToDefaults()
    {
        IsEnabled = false;
        ShowTimeFrameLabels = true;
        ShowOnlyUnmitigated = true;
        // Swaps in a fresh collection, so handlers attached to the old collection or its items
        // stop receiving changes.
        InitializeDefaultTimeFrames();
        // Needed because InitializeDefaultTimeFrames writes the field directly and bypasses
        // SetProperty.
        OnPropertyChanged(nameof(TimeFrameConfigs));
    }

    /// <summary>
    /// Disable all time frames
    /// </summary>
    public void DisableAllTimeFrames()
    {
        // Changes items in place without replacing the collection, so only the per-item IsEnabled
        // notifications fire.
        foreach (var config in _timeFrameConfigs)
        {
            config.IsEnabled = false;
        }
    }
}
