namespace BELVEMEX.AI.Enterprise.Database.Models;

/// <summary>
/// Represents a version of a trading setup with complete rule definitions
/// </summary>
public class TradingSetupVersion
{
    /// <summary>
    /// The IsActive flag here is separate from TradingSetup.IsActive. A setup can be active while
    /// its versions are not, and the other way round.
    /// </summary>
    public int Id { get; set; }
    
    /// <summary>
    /// Foreign key to parent trading setup
    /// </summary>
    public int SetupId { get; set; }
    
    /// <summary>
    /// Version number (1, 2, 3, ...)
    /// </summary>
    public int VersionNumber { get; set; }
    
    /// <summary>
    /// JSON definition of entry rules
    /// Format: { "conditions": [ { "indicator": "RSI", "operator": "<", "value": 30 }, ... ] }
    /// </summary>
    public string EntryRulesJson { get; set; } = "{}";
    
    /// <summary>
    /// JSON definition of exit rules
    /// Format: { "stopLoss": { "type": "Percent", "value": 2.0 }, "takeProfit": { "type": "RRR", "value": 3.0 } }
    /// </summary>
    public string ExitRulesJson { get; set; } = "{}";
    
    /// <summary>
    /// JSON definition of risk management
    /// Format: { "maxDailyLoss": 500, "maxBalancePerTrade": 5.0, "maxConcurrentTrades": 3, "maxTradeSeconds": 1800 }
    /// </summary>
    public string RiskManagementJson { get; set; } = "{}";
    
    /// <summary>
    /// JSON additional parameters for strategy customization
    /// </summary>
    public string ParametersJson { get; set; } = "{}";
    
    /// <summary>
    /// Whether this version is active for trading
    /// </summary>
    public bool IsActive { get; set; } = true;
    
    /// <summary>
    /// Change log for this version
    /// </summary>
    public string ChangeLog { get; set; } = string.Empty;
    
    /// <summary>
    /// Backtest results JSON (performed after creation)
    /// </summary>
    public string? BacktestResultsJson { get; set; }
    
    /// <summary>
    /// No default is set. It must be assigned when the version is created.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
    
    // Navigation properties
    public TradingSetup Setup { get; set; } = default!;
}
