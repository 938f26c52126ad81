using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>What confirming the leg editor hands back: either removal or the finished leg.</summary>
/// <param name="Remove">True when the operator chose to remove the leg.</param>
/// <param name="Leg">The finished leg, or <see langword="null"/> when removed.</param>
public sealed record OptionLegEditorResult(bool Remove, OptionWorkspaceLeg? Leg);
