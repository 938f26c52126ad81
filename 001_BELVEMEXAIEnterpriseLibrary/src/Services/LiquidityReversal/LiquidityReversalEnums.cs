/*
 * States, level kinds and stage statuses for a liquidity-reversal setup; the state enum runs from
 * lacking data through waiting stages to alert and signal.
 */
namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

public enum LiquidityReversalState { NotEnoughData, NoTrend, WaitingForLiquidity, WaitingForStructureShift, WaitingForReturn, Alert, Signal }

public enum LiquidityLevelKind
{
    PreviousDayHigh, PreviousDayLow, PreviousWeekHigh, PreviousWeekLow,
    PreviousKillZoneHigh, PreviousKillZoneLow, OrderBlock, LmgSupportResistanceLevel
}

public enum SetupStageStatus { Waiting, Confirmed, Failed, Blocked, Off }
