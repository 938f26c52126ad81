/*
 * Classifies an order book as two-sided, one-sided, empty or crossed.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public enum TsetmcBookState
{
    TwoSided,
    BidOnly,
    AskOnly,
    Empty,
    Crossed
}
