/*
 * Holds one backtest run's output: parameters, summary statistics, trades, equity curve and phase
 * records, plus run counts and timing.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models;

public sealed class BacktestResult
{
    /// <summary>
    /// Object-valued properties start as new empty instances, so they are non-null unless set
    /// otherwise.
    /// </summary>
    public BacktestParameters Parameters { get; init; } = new();

    public BacktestStatistics Statistics { get; init; } = new();

    public List<BacktestTrade> Trades { get; init; } = new();

    public List<EquityPoint> EquityCurve { get; init; } = new();

    public List<IctPhaseEvaluationRecord> PhaseEvaluations { get; init; } = new();

    public int TotalCandlesProcessed { get; init; }

    public int TotalSignalsDetected { get; init; }

    public string ExecutionTimeframe { get; init; }

    public TimeSpan ExecutionDuration { get; init; }

    public DateTime ExecutedAtUtc { get; init; }
}
