namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Progress report for backtest execution — reports current phase and step completion.
/// </summary>
public sealed class BacktestProgress
{
    /// <summary>Current execution phase name (e.g., "Phase 1 — Data fetching", "Phase 2 — Step-by-step simulation").</summary>
    public string CurrentPhase { get; init; } = string.Empty;
    
    /// <summary>Steps completed in current phase.</summary>
    public int CurrentStep { get; init; }
    
    /// <summary>Total steps in current phase (for percentage calculation).</summary>
    public int TotalSteps { get; init; }
    
    /// <summary>Cumulative signal count found so far (executed + rejected).</summary>
    public int SignalsFound { get; init; }
    
    /// <summary>Cumulative number of trades executed and completed.</summary>
    public int TradesCompleted { get; init; }
    
    /// <summary>Calculated percentage (0-100).</summary>
    public double ProgressPercent => TotalSteps <= 0 
        ? 0.0 
        : ((double)CurrentStep / TotalSteps) * 100.0;
}
