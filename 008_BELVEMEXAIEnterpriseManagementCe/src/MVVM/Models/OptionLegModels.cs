using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Lets a leg be dragged to a new strike on the chain.
/// </summary>
public interface IOptionStrikeDragTarget
{
    bool CanDragLeg(int legIndex);

    /// <summary>
    /// Returns the strike the leg ended on, or null when it did not move.
    /// </summary>
    decimal? MoveLeg(int legIndex, decimal targetPrice);
}

/// <summary>
/// The action a click on a chain cell asks for.
/// </summary>
public enum OptionChainIntent
{
    None,
    CallSelect,
    CallSell,
    CallBuy,
    PutSelect,
    PutSell,
    PutBuy,
    StrikeSelect,
    // The chain desk's column names: figure cells select, a bid cell sells into the bid, an ask cell buys the ask.
    CallFigure = CallSelect,
    CallBid = CallSell,
    CallAsk = CallBuy,
    PutFigure = PutSelect,
    PutBid = PutSell,
    PutAsk = PutBuy,
}

/// <summary>
/// The direction of the last price change.
/// </summary>
public enum OptionPriceTick
{
    Flat,

    Up,

    Down,
}

public enum OptionCurveStyle
{
    Solid,
    Dashed,
    Dotted,
}
