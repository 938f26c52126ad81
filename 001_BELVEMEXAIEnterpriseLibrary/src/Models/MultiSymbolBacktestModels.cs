namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Configuration for a single symbol in a multi-symbol backtest.
/// Encapsulates symbol name and per-symbol capital allocation.
/// </summary>
public sealed class SymbolBacktestConfig
{
    /// <summary>
    /// Trading symbol (e.g., "BTCUSDT", "ETHUSDT", "SOLUSDT").
    /// </summary>
    public string Symbol { get; set; } = "BTCUSDT";

    /// <summary>
    /// Initial capital allocated to this symbol for the backtest.
    /// Default: $1,000.00
    /// </summary>
    public decimal InitialCapital { get; set; } = 1000m;

    /// <summary>
    /// Maximum risk per trade as percentage of current capital.
    /// Default: 3.0
    /// </summary>
    public decimal MaxRiskPerTradePercent { get; set; } = 3.0m;

    /// <summary>
    /// Whether this symbol is enabled in the multi-symbol backtest.
    /// Allows selective backtesting of subsets without removing from config.
    /// Default: true (all configured symbols are enabled by default)
    /// </summary>
    public bool IsEnabled { get; set; } = true;
}

/// <summary>
/// Result container for a complete multi-symbol backtest execution.
/// Aggregates per-symbol results with combined portfolio metrics.
/// </summary>
public sealed class MultiSymbolBacktestResult
{
    /// <summary>
    /// Per-symbol breakdown of backtest results.
    /// Each tuple contains the symbol name and its individual BacktestResult.
    /// </summary>
    public required IReadOnlyList<(string Symbol, BacktestResult Result)> SymbolResults { get; init; }

    /// <summary>
    /// Aggregated portfolio statistics combining all symbols.
    /// </summary>
    public required BacktestStatistics CombinedStatistics { get; init; }

    /// <summary>
    /// All trades across all symbols.
    /// </summary>
    public required IReadOnlyList<BacktestTrade> AllTrades { get; init; }
}

/// <summary>
/// Per-symbol performance row for comparative analysis ranking.
/// Enables side-by-side comparison of trading effectiveness across symbols.
/// </summary>
public sealed class SymbolPerformanceRow
{
    /// <summary>Trading symbol (e.g., "BTCUSDT").</summary>
    public string Symbol { get; init; } = string.Empty;
    
    /// <summary>
    /// Ranking position within multi-symbol result.
    /// </summary>
    public string Rank { get; init; } = string.Empty;
    
    /// <summary>Initial allocated capital for this symbol.</summary>
    public decimal InitialCapital { get; init; }
    
    /// <summary>Ending equity after all backtest trades completed.</summary>
    public decimal FinalEquity { get; init; }
    
    /// <summary>Net profit/loss in absolute terms during the backtest.</summary>
    public decimal NetPnl { get; init; }
    
    /// <summary>Net P&amp;L as percentage of initial capital.</summary>
    public decimal NetPnlPercent { get; init; }
    
    /// <summary>Percentage of profitable trades.</summary>
    public decimal WinRate { get; init; }
    
    /// <summary>Gross profit relative to gross loss.</summary>
    public decimal ProfitFactor { get; init; }
    
    /// <summary>Risk-adjusted return metric.</summary>
    public decimal SharpeRatio { get; init; }
    
    /// <summary>Largest peak-to-trough decline in account equity, as percentage.</summary>
    public decimal MaxDrawdownPercent { get; init; }
    
    /// <summary>Total number of trades executed during the backtest period.</summary>
    public int TotalTrades { get; init; }
}
