/*
 * Immutable record of summary figures for a workspace's active legs (entry costs, payoff bounds,
 * net Greeks, payoff curve and leg counts), each set once through init accessors, with credit
 * status derived from the entry cost.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    /// <summary>
    /// Summary metrics for a workspace's active legs.
    /// NetEntryCost is positive for a debit and negative for a credit.
    /// </summary>
    public sealed record OptionWorkspaceMetrics
    {
        public decimal NetEntryCost { get; init; }
        public decimal NetMidCost { get; init; }
        public decimal LeggingCostUsd { get; init; }
        /// <summary>
        /// True only for a strictly negative entry cost: -1.25 gives true, while zero gives false.
        /// </summary>
        public bool IsCredit => NetEntryCost < 0m;
        public decimal? MaxProfit { get; init; }
        public decimal? MaxLoss { get; init; }
        public decimal LossAtZero { get; init; }
        /// <summary>
        /// Defaults to an empty array, so this list is never null unless an initializer sets it to
        /// null.
        /// </summary>
        public IReadOnlyList<OptionWorkspaceBreakEven> BreakEvens { get; init; } = Array.Empty<OptionWorkspaceBreakEven>();
        public decimal NetDelta { get; init; }
        public decimal NetGamma { get; init; }
        public decimal NetVega { get; init; }
        public decimal NetTheta { get; init; }
        public decimal? RiskRewardRatio { get; init; }
        public decimal? ProbabilityOfProfit { get; init; }

        public decimal SlopeAbove { get; init; }
        public decimal SlopeBelow { get; init; }
        public IReadOnlyList<OptionPayoffPoint> Curve { get; init; } = Array.Empty<OptionPayoffPoint>();
        public bool IsPayoffValid { get; init; }
        /// <summary>
        /// Caveat and Fee have no default and stay null unless set.
        /// </summary>
        public string Caveat { get; init; }

        public int ActiveLegCount { get; init; }
        public int ExcludedLegCount { get; init; }
        public int LegsWithoutEntry { get; init; }

        public OptionFeeReport Fee { get; init; }
        /// <summary>
        /// Holds another instance of this record type, so it may nest, and it is null unless
        /// assigned.
        /// </summary>
        public OptionWorkspaceMetrics NetOfFees { get; init; }
    }
}
