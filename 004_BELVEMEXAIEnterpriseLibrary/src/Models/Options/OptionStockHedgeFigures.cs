/*
 * Computes profit, loss and break-even figures for three stock-plus-option hedges. Money totals
 * are multiplied by the share count, while break-even stays a per-share price.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public sealed record OptionStockHedgeFigures(
    decimal? MaxProfit,
    decimal MaxLoss,
    decimal BreakEven);

public static class OptionStockHedgeMath
{
    /// <summary>
    /// Example: with stock 100, strike 110, call 5 and 100 shares, the result is max profit 1500,
    /// max loss 9500 and break-even 95.
    /// </summary>
    public static OptionStockHedgeFigures CoveredCall(
        decimal stock,
        decimal strike,
        decimal call,
        decimal shares) =>
        new(
            (strike - stock + call) * shares,
            (stock - call) * shares,
            stock - call);

    /// <summary>
    /// MaxProfit is left null. MaxLoss is floored at zero, so a put strike above the stock plus put
    /// cost yields zero rather than a negative loss.
    /// </summary>
    public static OptionStockHedgeFigures MarriedPut(
        decimal stock,
        decimal strike,
        decimal put,
        decimal shares) =>
        new(
            null,
            Math.Max(0, (stock + put - strike) * shares),
            stock + put);

    public static OptionStockHedgeFigures Collar(
        decimal stock,
        decimal putStrike,
        decimal put,
        decimal callStrike,
        decimal call,
        decimal shares)
    {
        // Example: with stock 100, put 3 and call 2, net is 101, which is the break-even.
        var net = stock + put - call;
        return new(
            (callStrike - net) * shares,
            Math.Max(0, (net - putStrike) * shares),
            net);
    }
}
