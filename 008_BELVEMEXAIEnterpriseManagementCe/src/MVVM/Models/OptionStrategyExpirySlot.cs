/*
 * Holds the expiry choice for one strategy leg. Choices lists the selectable expiry chips and
 * Selected holds the chosen one. Value exposes the chosen chip's date, or null when nothing is
 * chosen.
 */
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using System;
using System.Collections.ObjectModel;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>سررسید مستقل هر پای استراتژی (TastyLive/tastytrade-style multi-expiry).</summary>
public sealed class OptionStrategyExpirySlot : ViewModelBase
{
 private OptionExpiryChip? _selected;

 public OptionStrategyExpirySlot(int index, string label, Action<OptionStrategyExpirySlot> onChanged)
 { Index = index; Label = label; OnChanged = onChanged; }

 public int Index { get; }
 public string Label { get; }
 private Action<OptionStrategyExpirySlot> OnChanged { get; }
 public ObservableCollection<OptionExpiryChip> Choices { get; } = [];
 public OptionExpiryChip? Selected
 {
     get => _selected;
     // The owner's callback runs only when SetProperty returns true, and it receives this slot so
     // the owner can tell which leg changed.
     set { if (SetProperty(ref _selected, value)) OnChanged(this); }
 }

 public DateOnly? Value => _selected?.Date;
}
