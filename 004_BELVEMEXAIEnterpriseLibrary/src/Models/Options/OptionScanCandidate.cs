using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

// A strategy evaluated by the scanner: the generated spread plus the data
// needed to rank it.
public sealed record OptionScanCandidate
{
    // The priced spread (strikes, legs, best-case return).
    public required OptionStrategyPlan Plan { get; init; }

    // Break-evens and max loss of the structure.
    public required OptionStrategyMetrics Metrics { get; init; }

    // Best-case return over the worst-case loss.
    public required decimal ReturnOnRisk { get; init; }

    // Probability of finishing past breakeven. Null when it could not be estimated.
    public decimal? ProbabilityOfProfit { get; init; }

    // Expected P&L. Null when it could not be estimated.
    public decimal? ExpectedValue { get; init; }

    // P&L at the user's range target. Null when no target was supplied.
    public decimal? ProfitAtTarget { get; init; }

    // Distance between the structure and the user's target, as a fraction.
    public decimal? TargetDistancePercent { get; init; }

    // Maximum loss as a fraction of the working budget. Null when no
    // budget was supplied.
    public decimal? BudgetConsumed { get; init; }

    // Where the range targets fall on the profit-at-expiry tent; see
    // OptionRangeOutcome. Null when the caller supplied no range targets.
    public OptionRangeOutcome? Range { get; init; }

    // Max bid-ask spread across the structure, as a fraction.
    public required decimal WorstSpreadPercent { get; init; }

    // Smallest open interest across the legs.
    public required decimal WorstOpenInterest { get; init; }

    /// <summary>
    /// Days remaining until the legs expire, fixed when the candidate was built. It is stored
    /// rather than derived from Plan, so it stays the same while the record is kept, and ranking
    /// compares candidates on this fixed number.
    /// </summary>
    public required int DaysToExpiry { get; init; }

    // Width between outermost strikes; 0 with fewer than two strikes.
    public decimal StrikeWidth => Plan.Strikes.Count >= 2
        ? Plan.Strikes[^1] - Plan.Strikes[0]
        : 0m;

    // "30 / 45 / 60" -- the positions being traded.
    public string StrikesText => string.Join(" / ", Plan.Strikes.Select(OptionSymbol.FormatStrike));
}
