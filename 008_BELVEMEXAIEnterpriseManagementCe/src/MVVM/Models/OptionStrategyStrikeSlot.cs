/*
 * Holds the strike choice for one strategy leg. Setting Selected calls the owner's parameterless
 * callback, and Value returns the chosen strike, or 0 when nothing is selected.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>یک پای استراتژی و انتخاب قیمت از زنجیرهٔ واقعی همان سررسید.</summary>
public sealed class OptionStrategyStrikeSlot : ViewModelBase
{
 private OptionStrikeChoice? _selected;

 public OptionStrategyStrikeSlot(int index, string label, Action onChanged)
 { Index = index; Label = label; OnChanged = onChanged; }

 public int Index { get; }
 public string Label { get; }
 private Action OnChanged { get; }
 public ObservableCollection<OptionStrikeChoice> Choices { get; } = [];
 public OptionStrikeChoice? Selected
 {
     get => _selected;
     set { if (SetProperty(ref _selected, value)) OnChanged(); }
 }

 public decimal Value => _selected?.Strike ?? 0m;

 /// <summary>
 /// Picks the choice with the smallest absolute distance to strike. With choices 100, 110 and 120
 /// and a strike of 106, it picks 110 (distance 4 against 6). On a tie the earlier choice wins
 /// because OrderBy is stable. An empty list leaves the selection unchanged.
 /// </summary>
 public void SelectNearest(decimal strike)
 {
     if (Choices.Count == 0) return;
     OptionStrikeChoice selected = Choices.OrderBy(c => Math.Abs(c.Strike - strike)).First();
     if (!ReferenceEquals(selected, _selected)) Selected = selected;
 }
}
