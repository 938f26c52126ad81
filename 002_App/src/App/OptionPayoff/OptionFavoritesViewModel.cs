using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.OptionPayoff;

/// <summary>The desk's favourite underlyings; nothing in this repository reads or shows them beyond its construction.</summary>
internal sealed class OptionFavoritesViewModel : ViewModelBase
{
    public OptionFavoritesViewModel(OptionChainViewModel chain, DeskSettings settings)
    {
    }
}
