using System.Collections.ObjectModel;
using System.ComponentModel;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.OptionPayoff;

/// <summary>The favourite underlyings: star the selected one, pick one to load its chain; kept in the desk settings.</summary>
internal sealed class OptionFavoritesViewModel : ViewModelBase
{
    private readonly OptionChainViewModel _chain;
    private readonly DeskSettings _settings;

    public OptionFavoritesViewModel(OptionChainViewModel chain, DeskSettings settings)
    {
        _chain = chain;
        _settings = settings;
        Items = new ObservableCollection<string>(settings.Favorites);
        ToggleCommand = new RelayCommand(_ => Toggle(_chain.SelectedUnderlying));
        SelectCommand = new RelayCommand(p => { if (p is string name && name.Length > 0) _chain.SelectedUnderlying = name; });
        chain.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(OptionChainViewModel.SelectedUnderlying)) OnPropertyChanged(nameof(IsFavorite));
        };
    }

    public ObservableCollection<string> Items { get; }
    public RelayCommand ToggleCommand { get; }
    public RelayCommand SelectCommand { get; }

    /// <summary>Whether the selected underlying is starred.</summary>
    public bool IsFavorite => Items.Contains(_chain.SelectedUnderlying);

    /// <summary>Stars an unstarred underlying and unstars a starred one; blank names are ignored.</summary>
    public void Toggle(string? underlying)
    {
        if (string.IsNullOrWhiteSpace(underlying)) return;
        if (!Items.Remove(underlying)) Items.Add(underlying);
        _settings.SetFavorites(Items.ToList());
        OnPropertyChanged(nameof(IsFavorite));
    }
}
