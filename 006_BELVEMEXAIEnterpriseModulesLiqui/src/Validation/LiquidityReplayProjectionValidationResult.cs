/*
 * Holds a list of validation error messages and is valid only when the list is empty; the
 * exception carries the same list and joins it with spaces into its message.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Validation;

public sealed record LiquidityReplayProjectionValidationResult(IReadOnlyList<string> Errors)
{
    public bool IsValid => Errors.Count == 0;
}

public sealed class LiquidityReplayProjectionValidationException(IReadOnlyList<string> errors)
    : Exception("Liquidity replay projection is invalid: " + string.Join(" ", errors))
{
    public IReadOnlyList<string> Errors { get; } = errors;
}
