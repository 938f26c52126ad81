namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>One of the sequential stages a liquidity-reversal setup walks through.</summary>
/// <param name="Number">Ordinal of the stage.</param>
/// <param name="Title">Short stage title.</param>
/// <param name="Status">Status of the stage for this candidate.</param>
/// <param name="Detail">Short human-readable rationale.</param>
public sealed record SetupStage(int Number, string Title, SetupStageStatus Status, string Detail);
