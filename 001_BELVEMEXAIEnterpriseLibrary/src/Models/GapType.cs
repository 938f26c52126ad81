/*
 * Two-valued direction of a price gap, bullish or bearish.
 */
namespace BELVEMEX.AI.Enterprise.Library;

public enum GapType { Bullish, Bearish }
