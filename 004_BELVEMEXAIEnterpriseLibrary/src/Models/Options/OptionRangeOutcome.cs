namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    /// <summary>
    /// P/L at a closed expiration range — the user's floor and ceiling —
    /// and the best/worst across every strike the structure spans. Score is
    /// what the range scan ranks by: worst P/L, or whichever end the user
    /// actually believes in.
    /// </summary>
    public sealed record OptionRangeOutcome(
        decimal AtFloor,
        decimal AtCeiling,
        decimal Worst,
        decimal Best,
        decimal Score,
        bool FeesIncluded)
    {
        /// <summary>
        /// Computed from each leg's own strike, never the spot price.
        /// </summary>
        /// <param name="entryFees">
        /// Fees, charged once against every outcome when known.
        /// Absence is reported through FeesIncluded rather than forging a number.
        /// </param>
        public static OptionRangeOutcome Compute(
            OptionStrategyPlan plan, OptionScanRange range, decimal? entryFees)
        {
            // Both are dereferenced below, so null fails here with a clear argument name.
            ArgumentNullException.ThrowIfNull(plan);
            ArgumentNullException.ThrowIfNull(range);

            // Missing fees count as zero in the arithmetic; FeesIncluded keeps that distinction
            // visible to callers.
            decimal fees = entryFees ?? 0m;

            // Rounded to cents, with halves going away from zero, so 12.345 becomes 12.35 and
            // -12.345 becomes -12.35.
            decimal At(decimal settlement) =>
                Math.Round(OptionStrategyMath.PayoffAt(plan, settlement) - fees, 2, MidpointRounding.AwayFromZero);

            // Piecewise-linear, so the range ENDS are where the distinct
            // values live — on top of every strike between them.
            List<decimal> outcomes = plan.Legs.Select(l => l.Strike)
                .Where(k => k > range.Floor && k < range.Ceiling)
                .Append(range.Floor)
                .Append(range.Ceiling)
                .Distinct().Select(At).ToList();

            // These are also in outcomes, but they are named separately because the score switch
            // needs each end by itself.
            decimal atFloor = At(range.Floor);
            decimal atCeiling = At(range.Ceiling);
            // outcomes is never empty, since both range ends are always appended, so Min and Max
            // cannot throw.
            decimal worst = outcomes.Min();
            // Any view other than the three directional ones is scored by the worst outcome
            // anywhere in the range.
            decimal score = range.View switch
            {
                OptionRangeView.MoveUp => atCeiling,
                OptionRangeView.MoveDown => atFloor,
                OptionRangeView.MoveEitherWay => Math.Min(atFloor, atCeiling),
                _ => worst
            };

            return new OptionRangeOutcome(atFloor, atCeiling, worst, outcomes.Max(), score, entryFees is not null);
        }
    }
}
