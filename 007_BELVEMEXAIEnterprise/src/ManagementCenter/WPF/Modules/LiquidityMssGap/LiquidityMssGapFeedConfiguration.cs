/*
 * Describes which market feed is meant and how long a timeframe lasts. An immutable record names
 * one feed by exchange, market type, symbol and generation; product and environment are optional
 * and default to empty strings. A static helper turns a timeframe code into a TimeSpan.
 */
using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

internal sealed record LiquidityMssGapFeedContext
{
    public LiquidityMssGapFeedContext(
        string Exchange,
        string MarketType,
        string Symbol,
        long Generation,
        string Product = "",
        string Environment = "")
    {
        this.Exchange = Exchange;
        this.MarketType = MarketType;
        this.Symbol = Symbol;
        this.Generation = Generation;
        this.Product = Product;
        this.Environment = Environment;
    }

    public string Exchange { get; init; }

    public string MarketType { get; init; }

    public string Symbol { get; init; }

    public long Generation { get; init; }

    public string Product { get; init; }

    public string Environment { get; init; }

    /// <summary>
    /// The out parameters come in the same order as the constructor's, so positional patterns and
    /// tuple assignment get the six values in that order.
    /// </summary>
    public void Deconstruct(
        out string Exchange,
        out string MarketType,
        out string Symbol,
        out long Generation,
        out string Product,
        out string Environment)
    {
        Exchange = this.Exchange;
        MarketType = this.MarketType;
        Symbol = this.Symbol;
        Generation = this.Generation;
        Product = this.Product;
        Environment = this.Environment;
    }
}

internal static class LiquidityMssGapFeedTimeframes
{
    /// <summary>
    /// Only these four exact, case-sensitive codes work. For example, "4H" gives 4 hours and "1W"
    /// gives 7 days, while "4h" or null throws ArgumentOutOfRangeException, which includes the
    /// rejected value.
    /// </summary>
    internal static TimeSpan Duration(string timeframe) => timeframe switch
    {
        "1H" => TimeSpan.FromHours(1),
        "4H" => TimeSpan.FromHours(4),
        "1D" => TimeSpan.FromDays(1),
        "1W" => TimeSpan.FromDays(7),
        _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
    };
}
