using System.Windows;
using System.Windows.Controls;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Controls;

/// <summary>Slot of the desk header that holds its action buttons; HidesExpiries follows the header.</summary>
public sealed class HeaderActionsHost : ContentControl
{
    public static readonly DependencyProperty HidesExpiriesProperty =
        DependencyProperty.Register(nameof(HidesExpiries), typeof(bool), typeof(HeaderActionsHost));

    public bool HidesExpiries { get => (bool)GetValue(HidesExpiriesProperty); set => SetValue(HidesExpiriesProperty, value); }
}
