/*
 * Provides the small bindable items an option-scan screen lists: strategy-family toggles,
 * target-mode choices, range-view choices, sort choices and rejection tallies. The three toggle
 * classes each keep a private selection flag, set through SetProperty from ViewModelBase, while
 * their names and hints are fixed once built. Family toggles take their text from the wrapped
 * strategy definition. Rejection rows turn a reason and a count into one display line.
 */
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public sealed class OptionScanFamilyToggle : ViewModelBase
{
    private bool _isSelected;

    public OptionScanFamilyToggle(
        OptionStrategyDefinition definition,
        bool isSelected)
    {
        Definition = definition;
        _isSelected = isSelected;
    }

    public OptionStrategyDefinition Definition { get; }

    /// <summary>
    /// Name and Hint read Definition on each access rather than storing copies.
    /// </summary>
    public string Name => Definition.PersianName;

    public string Hint => Definition.Structure;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}

public sealed record OptionScanSortOption(
    OptionScanSort Sort,
    string Label);

public sealed class OptionScanTargetOption : ViewModelBase
{
    private bool _isSelected;

    public OptionScanTargetOption(
        OptionScanTargetMode mode,
        string name,
        string hint)
    {
        Mode = mode;
        Name = name;
        Hint = hint;
    }

    public OptionScanTargetMode Mode { get; }
    public string Name { get; }
    public string Hint { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}

public sealed class OptionScanRangeViewOption : ViewModelBase
{
    private bool _isSelected;

    public OptionScanRangeViewOption(
        OptionRangeView view,
        string hint)
    {
        View = view;
        // The display name comes from OptionScanRange.ViewLabel, so callers pass only the hint.
        Name = OptionScanRange.ViewLabel(view);
        Hint = hint;
        // Only the default view (StayInside) starts selected, so a freshly built list has exactly
        // one checked option; the other views begin cleared.
        _isSelected = view == OptionRangeView.StayInside;
    }

    public OptionRangeView View { get; }
    public string Name { get; }
    public string Hint { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}

public sealed record OptionScanRejectionRow(
    string Reason,
    int Count)
{
    /// <summary>
    /// N0 with the invariant culture adds comma grouping and no decimals whatever the UI culture,
    /// e.g. Count 12345 shows as "12,345" after the reason.
    /// </summary>
    public string Text =>
        $"{Reason}: {Count.ToString("N0", CultureInfo.InvariantCulture)}";
}
