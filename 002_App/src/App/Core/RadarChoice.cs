using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;

namespace App.Core;

/// <summary>
/// One answer card of the radar wizard: its value, texts and badge. Choosing it marks it and
/// hands it to the wizard, which unmarks the other cards of the same step.
/// </summary>
internal sealed class RadarChoice<T> : ViewModelBase
{
    private bool _isSelected;

    public RadarChoice(T value, string title, string description, Action<RadarChoice<T>> select, string badge, IconTone tone)
    {
        Value = value;
        Title = title;
        Description = description;
        Badge = badge;
        SelectCommand = new RelayCommand(_ => { IsSelected = true; select(this); });
    }

    public T Value { get; }
    public string Title { get; }
    public string Description { get; }
    public string Badge { get; }
    public RelayCommand SelectCommand { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
