namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum OptionPnlUnit
{
    Usd,
    PercentOfCost,
    /// <summary>
    /// Multiplier-adjusted gain or loss relative to the complex's immediate exit value
    /// (<see cref="OptionStrategyRecosting.ExitValueUsd"/>) — neither unit's natural
    /// premium denominator is meaningful for Iran options (premiums are IRR, see
    /// <see cref="OptionLegQuote.PremiumUnit"/>).
    /// </summary>
    ContractValue,

    /// <summary>
    /// Multi-leg risk basis: a defined-risk complex uses its finite <c>MaxLossUsd</c> residual risk; an
    /// infinite-risk naked short uses Reg-Q 12% notional plus today's tradable premium-to-strike spread
    /// (<c>naked_short_formula_v1</c>, mathematical deviation v1.1); other modes use their cached reserve.
    /// </summary>
    PercentOfMaxRisk
}
