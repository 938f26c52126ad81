/*
 * One equity-curve sample: equity and drawdown percent at a Unix time, with a trade index.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models;

public sealed class EquityPoint
{
    public long TimeUnix { get; init; }

    public decimal Equity { get; init; }

    public decimal DrawdownPercent { get; init; }

    public int TradeIndex { get; init; }
}
