/*
 * Immutable record of a required classification string with range high, low and equilibrium prices
 * that stay null unless set.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

public sealed record PremiumDiscountMetadataV1
{
    public required string Classification { get; init; }
    public decimal? RangeHigh { get; init; }
    public decimal? RangeLow { get; init; }
    public decimal? Equilibrium { get; init; }
}
