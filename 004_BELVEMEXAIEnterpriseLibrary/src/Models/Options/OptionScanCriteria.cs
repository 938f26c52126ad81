/*
 * Holds the settings for an option scan as an immutable record whose init-only properties carry
 * defaults, so callers override only what they need, for example with object initializers or
 * `with` expressions. Static family lists decide which strategy kinds CanScan accepts.
 * TargetPercentFor turns a target mode into a signed expected move. TargetEnabled and RangeEnabled
 * derive switches from TargetMode and Range.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    public sealed record OptionScanCriteria
    {
        /// <summary>
        /// The default is the shared DefaultFamilies list itself, not a copy, and each of its three
        /// kinds also appears in SupportedFamilies.
        /// </summary>
        public IReadOnlyList<OptionStrategyKind> Families { get; init; } = DefaultFamilies;

        /// <summary>
        /// A kind passes if it is in either SupportedFamilies or ExtendedFamilies, so Families may
        /// name kinds outside DefaultFamilies, such as any butterfly or condor variant.
        /// </summary>
        public static bool CanScan(OptionStrategyKind kind) =>
            SupportedFamilies.Contains(kind) || ExtendedFamilies.Contains(kind);

        public int MinDaysToExpiry { get; init; } = 3;

        public int MaxDaysToExpiry { get; init; } = 45;

        /// <summary>
        /// The default short-leg delta band of 0.10–0.35 and long-leg band of 0.35–0.65 meet at
        /// 0.35.
        /// </summary>
        public decimal ShortDeltaMin { get; init; } = 0.10m;

        public decimal ShortDeltaMax { get; init; } = 0.35m;

        public decimal LongDeltaMin { get; init; } = 0.35m;

        public decimal LongDeltaMax { get; init; } = 0.65m;

        public int MaxWidthSteps { get; init; } = 4;

        public decimal MinReturnOnRisk { get; init; } = 0.20m;

        public decimal? MaxLossUsd { get; init; }

        public decimal MinProbabilityOfProfit { get; init; }

        public decimal MinOpenInterest { get; init; } = 5m;

        public decimal MinVolume24h { get; init; }

        public decimal MaxSpreadPercent { get; init; } = 12m;

        public decimal? MaxLeggingCostUsd { get; init; } = 5m;

        public decimal Quantity { get; init; } = 0.01m;

        public int MaxResults { get; init; } = 150;

        public OptionScanSort SortBy { get; init; } = OptionScanSort.ReturnOnRisk;

        public int MaxEvaluations { get; init; } = 20_000;

        public OptionScanTargetMode TargetMode { get; init; } = OptionScanTargetMode.Off;

        public decimal? TargetPrice { get; init; }

        public decimal? MaxBudgetUsd { get; init; }

        public OptionFeePolicy FeePolicy { get; init; }

        /// <summary>
        /// Expected move in percent for each market view, signed so bearish views are negative;
        /// Off and any other value give null, meaning no target.
        /// </summary>
        public static decimal? TargetPercentFor(OptionScanTargetMode mode) => mode switch
        {
            OptionScanTargetMode.VeryBearish => -5m,
            OptionScanTargetMode.Bearish => -3m,
            OptionScanTargetMode.Neutral => 0m,
            OptionScanTargetMode.Bullish => 3m,
            OptionScanTargetMode.VeryBullish => 5m,
            _ => null
        };

        /// <summary>
        /// Only Off turns this off; it checks the mode alone and does not look at TargetPrice.
        /// </summary>
        public bool TargetEnabled => TargetMode != OptionScanTargetMode.Off;

        public OptionScanRange? Range { get; init; }

        /// <summary>
        /// Being on depends only on Range being set, not on the floor, ceiling or view it holds.
        /// </summary>
        public bool RangeEnabled => Range is not null;

        public static IReadOnlyList<OptionStrategyKind> DefaultFamilies { get; } =
            [OptionStrategyKind.BearCallSpread, OptionStrategyKind.BullPutSpread, OptionStrategyKind.IronCondor];

        public static IReadOnlyList<OptionStrategyKind> SupportedFamilies { get; } =
        [
            OptionStrategyKind.BearCallSpread, OptionStrategyKind.BullPutSpread,
            OptionStrategyKind.BullCallSpread, OptionStrategyKind.BearPutSpread,
            OptionStrategyKind.IronCondor, OptionStrategyKind.IronButterfly
        ];

        public static IReadOnlyList<OptionStrategyKind> ExtendedFamilies { get; } =
        [
            OptionStrategyKind.LongCallButterfly, OptionStrategyKind.LongPutButterfly,
            OptionStrategyKind.ShortCallButterfly, OptionStrategyKind.ShortPutButterfly,
            OptionStrategyKind.InverseIronButterfly, OptionStrategyKind.InverseIronCondor,
            OptionStrategyKind.LongCondor, OptionStrategyKind.LongPutCondor,
            OptionStrategyKind.ShortCallCondor, OptionStrategyKind.ShortPutCondor,
            OptionStrategyKind.CallBrokenWing, OptionStrategyKind.PutBrokenWing,
            OptionStrategyKind.InverseCallBrokenWing, OptionStrategyKind.InversePutBrokenWing
        ];
    }
}
