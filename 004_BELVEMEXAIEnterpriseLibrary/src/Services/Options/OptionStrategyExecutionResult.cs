using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.Library.Services.Options;

/// <summary>One leg of an executed structure and where it stands.</summary>
public sealed record OptionLegExecution(OptionStrategyLeg Leg, OptionLegExecutionStatus Status);

/// <summary>What an execution did: every leg, a one-line summary, the outcome and whether any order went out.</summary>
public sealed record OptionStrategyExecutionResult(
    IReadOnlyList<OptionLegExecution> Legs,
    string Summary,
    OptionStrategyExecutionOutcome Outcome,
    bool AnythingSent);
