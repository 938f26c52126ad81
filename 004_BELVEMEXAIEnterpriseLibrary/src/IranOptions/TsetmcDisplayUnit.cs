using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Restates TSETMC's contracts in a display currency.
///
/// TsetmcDtoMapper writes all prices in rials. A request to convert is therefore a
/// display-unit decision, not a market-data decision.
/// </summary>
public static class TsetmcDisplayUnit
{
    /// <summary>
    /// Dividing rial prices by this factor, a factor of 0.1, restates them in tomans: a strike of
    /// 50,000 rials becomes 5,000.
    /// </summary>
    public const decimal RialsPerToman = 10m;

    /// <summary>
    /// Re-render a contract symbol after its strike has been restated in another unit.
    /// A symbol that is not a TSETMC option symbol is returned unchanged.
    /// </summary>
    public static string RescaleSymbol(string symbol, decimal factor)
    {
        // A factor of exactly one returns the same string without parsing it.
        if (factor == 1m) return symbol;
        // A symbol that does not parse passes through untouched, so contracts from other venues
        // are left as they are.
        if (!TsetmcOptionSymbol.TryParse(symbol, out var parsed) || parsed is null) return symbol;
        return TsetmcOptionSymbol.Compose(parsed.UnderlyingInsCode, parsed.Expiry, parsed.Strike * factor, parsed.IsCall);
    }

    /// <summary>
    /// Only price-scaled fields are multiplied; sizes and quantities stay in contracts. A factor of
    /// one returns the original list.
    /// </summary>
    public static IReadOnlyList<OptionInstrumentDto> Rescale(
        IReadOnlyList<OptionInstrumentDto> contracts,
        decimal factor) =>
        factor == 1m ? contracts : contracts
            .Select(c => TsetmcOptionSymbol.TryParse(c.Symbol, out _)
                ? new OptionInstrumentDto
                {
                    Symbol = RescaleSymbol(c.Symbol, factor),
                    OptionsType = c.OptionsType,
                    BaseCoin = c.BaseCoin,
                    SettleCoin = c.SettleCoin,
                    Status = c.Status,
                    DeliveryTimeUtc = c.DeliveryTimeUtc,
                    TickSize = c.TickSize * factor,
                    QtyStep = c.QtyStep,
                    MinOrderQty = c.MinOrderQty,
                    MaxOrderQty = c.MaxOrderQty,
                    DeliveryFeeRate = c.DeliveryFeeRate,
                    ContractSize = c.ContractSize,
                    DisplayName = c.DisplayName,
                }
                : c)
            .ToList();

    /// <summary>
    /// Prices, vega and theta are multiplied by the factor; gamma is per price unit squared over
    /// price, so it is divided. A zero factor leaves gamma alone instead of dividing by zero.
    /// </summary>
    public static IReadOnlyList<OptionTickerDto> Rescale(
        IReadOnlyList<OptionTickerDto> tickers,
        decimal factor) =>
        factor == 1m ? tickers : tickers
            .Select(t => TsetmcOptionSymbol.TryParse(t.Symbol, out _)
                ? t with
                {
                    Symbol = RescaleSymbol(t.Symbol, factor),
                    MarkPrice = t.MarkPrice * factor,
                    IndexPrice = t.IndexPrice * factor,
                    UnderlyingPrice = t.UnderlyingPrice * factor,
                    Bid1Price = t.Bid1Price * factor,
                    Ask1Price = t.Ask1Price * factor,
                    Vega = t.Vega * factor,
                    Theta = t.Theta * factor,
                    Gamma = factor == 0m ? t.Gamma : t.Gamma / factor,
                }
                : t)
            .ToList();
}
