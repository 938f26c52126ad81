namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Immutable contract selection used by chart builders.
/// </summary>
public sealed record OptionChartLeg(int Index, decimal Strike, bool IsCall, bool IsBuy, string Name = null);
