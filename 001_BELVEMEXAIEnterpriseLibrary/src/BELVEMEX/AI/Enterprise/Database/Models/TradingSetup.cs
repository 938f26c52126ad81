namespace BELVEMEX.AI.Enterprise.Database.Models;

/// <summary>
/// Represents a trading setup/pattern definition with versioning support
/// </summary>
public class TradingSetup
{
    /// <summary>
    /// A setup owns many versions. ActiveVersionId picks which version is current.
    /// </summary>
    public int Id { get; set; }
    
    /// <summary>
    /// Unique name for the setup (e.g., "Breakout H4")
    /// </summary>
    public string Name { get; set; } = default!;
    
    /// <summary>
    /// Setup description
    /// </summary>
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Category (e.g., "Trend", "Breakout", "Reversal")
    /// </summary>
    public string Category { get; set; } = "Trend";
    
    /// <summary>
    /// Author identifier (e.g., username or "system")
    /// </summary>
    public string Author { get; set; } = "System";
    
    /// <summary>
    /// Whether the setup is active for live trading (separate from version active status)
    /// </summary>
    public bool IsActive { get; set; } = true;
    
    /// <summary>
    /// Whether this is a built-in setup (cannot be deleted)
    /// </summary>
    public bool IsBuiltIn { get; set; } = false;
    
    /// <summary>
    /// JSON array of tags for filtering (e.g., ["trend", "high_volume"])
    /// </summary>
    public string TagsJson { get; set; } = "[]";
    
    /// <summary>
    /// JSON object describing which symbols this setup applies to.
    /// Value: "*" means all symbols; JSON array means specific set.
    /// </summary>
    public string AllowedSymbolsJson { get; set; } = "\"*\"";
    
    /// <summary>
    /// JSON object describing which timeframes this setup applies to.
    /// Value: "*" means all; "[\"M1\", \"M5\"]" means specific set.
    /// </summary>
    public string AllowedTimeframesJson { get; set; } = "\"*\"";
    
    /// <summary>
    /// Current active version ID
    /// </summary>
    public int? ActiveVersionId { get; set; }
    
    /// <summary>
    /// No default is set. Unless the caller assigns it, it stays DateTime.MinValue.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; }
    
    public DateTime UpdatedAtUtc { get; set; }
    
    // Navigation properties
    public ICollection<TradingSetupVersion> Versions { get; set; } = new List<TradingSetupVersion>();
    /// <summary>
    /// This is null when ActiveVersionId is null.
    /// </summary>
    public TradingSetupVersion? ActiveVersion { get; set; }
}
