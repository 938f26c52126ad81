namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Determinism: strategy metrics record; no I/O; replay-stable.
/// </summary>
public sealed record OptionStrategyMetrics
{
    /// <summary>
    /// Net cost at resolved prices; negative means a credit received. Sign drives IsCredit.
    /// </summary>
    public decimal NetDebit { get; init; }

    /// <summary>
    /// Net debit at midpoints of resolved bid/ask pricing. Equals <see cref="NetDebit"/> when
    /// pricing basis is mid-defaulted; differs only under slippage.
    /// </summary>
    public decimal NetDebitMid { get; init; }

    /// <summary>
    /// Sum across legs of (legMid - legResolvedCost) * contracts * 100. &gt; 0 under bid/ask
    /// basis; equals 0 under mid basis (no slippage). Negative under credit-side passive fills.
    /// </summary>
    public decimal LeggingCostUsd { get; init; }

    /// <summary>
    /// Derived from NetDebit, so a negative net debit is a net credit; a zero net debit counts as a
    /// debit.
    /// </summary>
    public bool IsCredit => NetDebit < 0m;

    /// <summary>Maximum profit per 1 contract; <c>null</c> when unbounded above (e.g. naked long).</summary>
    public decimal? MaxProfit { get; init; }

    /// <summary>Maximum loss per 1 contract (positive); <c>null</c> when unbounded.</summary>
    public decimal? MaxLoss { get; init; }

    /// <summary>
    /// Profit or loss if the underlying goes to zero, kept apart from MaxLoss.
    /// </summary>
    public decimal LossAtZero { get; init; }

    /// <summary>Zero-crossing prices on the payoff curve, sorted ascending.</summary>
    public IReadOnlyList<decimal> BreakEvens { get; init; } = Array.Empty<decimal>();

    /// <summary>
    /// Combined sensitivities summed across legs.
    /// </summary>
    public decimal NetDelta { get; init; }
    public decimal NetGamma { get; init; }
    public decimal NetVega { get; init; }
    public decimal NetTheta { get; init; }

    /// <summary>Risk-reward = MaxProfit / |MaxLoss|; <c>null</c> for unbounded profit or zero loss.</summary>
    public decimal? RiskRewardRatio { get; init; }

    /// <summary>Probability-of-profit estimate. <c>null</c> when vol is unavailable.</summary>
    public decimal? ProbabilityOfProfit { get; init; }

    /// <summary>
    /// Payoff slopes beyond the outermost strikes; a nonzero slope means the payoff keeps changing
    /// past the curve's ends.
    /// </summary>
    public decimal SlopeAbove { get; init; }
    public decimal SlopeBelow { get; init; }

    /// <summary>Optional payoff curve; empty when not requested.</summary>
    public IReadOnlyList<OptionPayoffPoint> Curve { get; init; } = Array.Empty<OptionPayoffPoint>();

    /// <summary>False when the payoff curve was clipped.</summary>
    public bool IsPayoffValid { get; init; } = true;

    /// <summary>
    /// Empty when there is nothing to report; never null by default.
    /// </summary>
    public string Caveat { get; init; } = string.Empty;
}
