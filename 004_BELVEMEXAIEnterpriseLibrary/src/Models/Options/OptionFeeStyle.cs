namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Which of an exchange's fee rates a given order pays. Taker = immediately-crossing orders
/// (crossable/mark entry, or any order that does not wait for a fill); Maker = resting limit
/// orders that wait for a counterparty (used when a combo entry chooses
/// <see cref="OptionExecutionPricing.Mid"/> and its legs fill individually — the scanner's
/// auto/leg mode).
/// </summary>
public enum OptionFeeStyle
{
    /// <summary>
    /// Taker is the zero value, so the crossing fee is the default when nothing is chosen.
    /// </summary>
    Taker,
    Maker
}
