using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.Library.Services.Options;

/// <summary>One held leg of an option structure, for a closing OCO.
/// Carries both the exchange symbol and the display label of the source
/// <see cref="OptionStructureLeg"/>: the close succeeds or fails as a unit,
/// so the two cannot drift apart the way a bare symbol array would allow.</summary>
public sealed record OptionStructureCloseLeg(
    string Symbol,
    OrderSide HeldSide,
    decimal Size,
    string Label,
    decimal Strike = 0, DateOnly Expiry = default, bool IsCall = true, string Underlying = "")
{
    /// <summary>Closing side, opposite of the held side.</summary>
    public OrderSide ClosingSide => HeldSide == OrderSide.Buy ? OrderSide.Sell : OrderSide.Buy;

    /// <summary>
    /// Maps this leg onto the order that closes it: side is flipped to the closing side, premium is
    /// left at zero, and a leg built without Strike, Expiry, IsCall or Underlying gets zero,
    /// default date, Call and empty string.
    /// </summary>
    public OptionStrategyLeg AsStrategyLeg() => new()
    {
        Symbol = Symbol,
        Side = ClosingSide,
        Type = IsCall ? OptionType.Call : OptionType.Put,
        Strike = Strike,
        Expiry = Expiry,
        Quantity = Size,
        Premium = 0,
        Underlying = Underlying
    };
}
