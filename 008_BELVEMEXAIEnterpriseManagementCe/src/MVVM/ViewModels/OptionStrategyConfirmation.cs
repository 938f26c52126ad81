namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>
/// The desk's pre-flight read of a strategy order, handed to the confirmation
/// dialog as pre-formatted text: the dialog is pure view and is meant to stay
/// that way. Net cost/credit is signed from the account's side — positive is a
/// debit paid out (lifting a short call spread), negative a credit received —
/// so the same dialog serves bull and bear structures unchanged.
/// </summary>
public sealed record OptionStrategyConfirmation
{
    public string Exchange { get; init; } = "";

    public string StrategyName { get; init; } = "";

    public string EnglishName { get; init; } = "";

    public string Underlying { get; init; } = "";

    public string SettleCoin { get; init; } = "";

    /// <summary>The order as typed — quantity and choices — or the ladder's
    /// bounds and density when Calc Max Profit gave them.</summary>
    public string Summary { get; init; } = "";

    public IReadOnlyList<string> Legs { get; init; } = [];

    /// <summary>
    /// Pairs with NetText so one dialog shows either a cost or a credit without reformatting.
    /// </summary>
    public string NetLabel { get; init; } = "";

    /// <summary>
    /// Signed from the account's side: positive is a debit paid out, negative a credit received.
    /// </summary>
    public string NetText { get; init; } = "";

    public string MaxProfitText { get; init; } = "";

    public string MaxLossText { get; init; } = "";

    public string BreakEvenText { get; init; } = "";

    /// <summary>The half-spread paid legging across the legs of a multi-leg
    /// spread, for display. Only the preview can know the book; the authority
    /// gates the fee only on <c>strategy.max_entry_fee_fraction</c>.</summary>
    public string LeggingCostText { get; init; } = "";

    /// <summary>Non-empty when Deribit charges a rate-based entry fee above the
    /// local estimate — shown as a caution, and the authority may gate on it.</summary>
    public string EntryFeeText { get; init; } = "";

    /// <summary>The dollar size of the rate-based fee — zero for an index-settled
    /// venue, where the cap binds instead. Exposed for tests.</summary>
    public string EntryFeeValueText { get; init; } = "";

    /// <summary>
    /// Net cost or credit once the entry fee is taken into account.
    /// </summary>
    public string NetAfterFeesText { get; init; } = "";

    /// <summary>
    /// When set, the maximum loss has no bound and MaxLossText cannot give a finite figure.
    /// </summary>
    public bool IsRiskUnbounded { get; init; }

    /// <summary>
    /// Free-text caution appended to the dialog; empty means nothing extra to show.
    /// </summary>
    public string Caveat { get; init; } = "";
}
