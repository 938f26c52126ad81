/*
 * Status values for each leg during execution, and the overall outcome of a multi-leg run.
 */
namespace BELVEMEX.AI.Enterprise.Library.Services.Options;

public enum OptionLegExecutionStatus
{
    Pending,
    Placed,
    Filled,
    Rejected,
    Skipped
}

public enum OptionStrategyExecutionOutcome
{
    Complete,
    PlacedPending,
    PartialSafe,
    Aborted
}
