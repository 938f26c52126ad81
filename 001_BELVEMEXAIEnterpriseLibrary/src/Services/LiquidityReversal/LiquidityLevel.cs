/*
 * Describes a price level or zone; Bottom and Top order Price and the optional ZoneTop, and both
 * equal Price when ZoneTop is absent.
 */
namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;
public sealed record LiquidityLevel(
        LiquidityLevelKind Kind,
        decimal Price,
        decimal? ZoneTop,
        string Label,
        string Timeframe) {
    public decimal Bottom => ZoneTop is { } top ? Math.Min(Price, top) : Price;
    public decimal Top => ZoneTop is { } bottom ? Math.Max(Price, bottom) : Price;
}
