namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Which Iran option-margin row a strategy graduates to. Ordered from naked short writing to the
/// defined-risk structures.
/// </summary>
public enum TsetmcMarginRule
{
    /// <summary>
    /// Naked short option writing — the most expensive standing-margin exposure there is. Covers
    /// short calls (<c>ShortCall</c>), short puts (<c>ShortPut</c>,
    /// <c>CashSecuredPut</c>), and the short-gamma combo structures (<c>ShortStrangle</c>,
    /// <c>ShortGuts</c>). <c>ShortStraddle</c> is the lone short-gamma structure that does NOT
    /// land here — see <see cref="TsetmcMarginCalculator.Classify"/>'s <c>ShortStraddle</c> arm.
    /// </summary>
    Naked,

    /// <summary>Covered call (short call against long cash) — graduates to the cheaper <see cref="DebitSpread"/> rate.</summary>
    CoveredCall,

    /// <summary>Any debit vertical / gift spread — reduced fee, no standing payment.</summary>
    DebitSpread,

    /// <summary>Credit vertical — still reduced vs naked, but optioned like a short position.</summary>
    CreditSpread,

    /// <summary>Long call/put butterflies — treated as a trader spread, not an unhedged short.</summary>
    LongButterfly,

    /// <summary>Short butterflies, iron condors/butterflies — the defined-risk wing family fee rule.</summary>
    ShortButterfly,

    /// <summary>Long straddle/strangle, and the ladder family. No Iran-specific fee rule is
    /// documented for this family yet, so <see cref="TsetmcMarginCalculator"/> falls back to the
    /// naked-short rates as a deliberate safe over-estimate rather than guessing at a cheaper,
    /// unverified figure.</summary>
    StraddleStrangle
}
