namespace BELVEMEX.AI.Lens.Analysis;

/// <summary>
/// The market facts that sizing LMG levels depends on: the instrument's market type and its price tick.
/// </summary>
internal sealed record LmgMarket(string MarketType, decimal TickSize);
