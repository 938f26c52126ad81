/*
 * Freshness labels for market data: live, stale, or market closed.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public enum TsetmcFreshnessState
{
    Live,
    Stale,
    MarketClosed
}
