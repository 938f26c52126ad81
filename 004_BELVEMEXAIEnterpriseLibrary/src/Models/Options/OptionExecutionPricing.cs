namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// How much of each leg's bid/ask spread the trader pays at recosting. Chosen per consult
/// run (radar and scanner alike — the trader's actual decision), independent of the
/// in-app order fill policy
/// (<c>IssuanceFillPolicy</c>, which serves unattended cohort orders that can afford to
/// wait out a bad fill rather than give up the entire issuance).
/// </summary>
public enum OptionExecutionPricing
{
    /// <summary>
    /// Natural orders: buy legs pay the ask, sell legs receive the bid. Underlying
    /// position-cost arithmetic has always sided this way; a complex's entry can therefore
    /// cost more than the sum of each contract's mark even with no front open.
    /// </summary>
    Crossable,

    /// <summary>Bid+ask midpoint per leg. Reduces entry slippage, but longer vertical-fill time-to-fill.</summary>
    Mid,

    /// <summary>Last-mark/index fallback (<c>OptionLegQuote(QuoteMark:…)</c>'s mark). No params
    /// fabricated anywhere to take this path at pricing time; returns non-viable (never
    /// substituted) when the chain has no usable mark for that leg either — matching
    /// the earlier scanner's <c>MarkPrice</c> hard-requirement behaviour.</summary>
    Mark
}
