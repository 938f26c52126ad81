using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.OptionPayoff;

/// <summary>An in-grid leg edit: the editor's result, or the hint that refused it; default is no change.</summary>
internal readonly record struct LegEditOutcome(OptionLegEditorResult? Result, string? Hint);
