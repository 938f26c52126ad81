namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Aggregate results of a run. Win-rate, profit-factor and Sharpe exclude expired trades, which
/// have no observed outcome.
/// </summary>
public sealed class BacktestStatistics
{
    public int TotalTrades { get; init; }

    public int WinCount { get; init; }

    public int LossCount { get; init; }

    public int BreakEvenCount { get; init; }

    /// <summary>
    /// Trades that neither hit TP, SL, nor BE — they were still open when the data window ended.
    /// Excluded from win-rate, profit-factor, and Sharpe denominators (no observed outcome to score).
    /// </summary>
    public int ExpiredCount { get; init; }

    /// <summary>
    /// The shown code does not fix whether this is a fraction or a percentage; check the producer
    /// before comparing.
    /// </summary>
    public decimal WinRate { get; init; }

    public decimal ProfitFactor { get; init; }

    /// <summary>
    /// MaxDrawdownPercent and MaxDrawdownAbsolute describe the same drawdown in percent and in
    /// account currency.
    /// </summary>
    public decimal MaxDrawdownPercent { get; init; }

    public decimal MaxDrawdownAbsolute { get; init; }

    public decimal SharpeRatio { get; init; }

    public decimal AverageRiskReward { get; init; }

    public decimal AverageWinPnl { get; init; }

    public decimal AverageLossPnl { get; init; }

    public int MaxConsecutiveWins { get; init; }

    public int MaxConsecutiveLosses { get; init; }

    public decimal TotalNetPnl { get; init; }

    public decimal TotalGrossPnl { get; init; }

    public decimal TotalTradeCost { get; init; }

    public decimal TotalSlippageCost { get; init; }

    public decimal TotalFundingCost { get; init; }

    public decimal AverageMae { get; init; }

    public decimal AverageMfe { get; init; }

    /// <summary>
    /// Keys are only the setup types that traded; look-ups for other types need TryGetValue.
    /// </summary>
    public Dictionary<TradingSetupType, int> TradesBySetup { get; init; } = new();

    public Dictionary<TradingSetupType, decimal> WinRateBySetup { get; init; } = new();
}
