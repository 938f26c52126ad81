/*
 * Selects which market segment a marketwatch fetch covers: all, Bourse or FaraBourse.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public enum MarketWatchScope
{
    All,
    Bourse,
    FaraBourse
}
