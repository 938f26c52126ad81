/*
 * Shared enumerations for trading setups, ICT phases, trends and signal outcomes; several carry
 * alias names or explicit values, and an alias compares equal to the member it names.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>Buy/Bullish are other names of Long, Sell/Bearish of Short.</summary>
public enum SetupDirection { Long, Short, Buy = Long, Bullish = Long, Sell = Short, Bearish = Short }

public enum TradingSetupType { BosObContinuation, SmcConfluence, ChochReversal, MtfOrderBlockCluster, FvgRebalance, IctStrategy, IctV2Strategy }

public enum IctKillZoneType { London, NewYork, NewYorkPm, Asia }

/// <summary>
/// Numbering starts at 1, so Step2_KillZone is 2 and Step7_Signal is 7; default(IctPhase) is 0,
/// which names no member.
/// </summary>
public enum IctPhase { Step1_Trend = 1, Step2_KillZone, Step3_SwingLevel, Step4_Mss, Step5_Fvg, Step6_Reentry, Step7_Signal }

[Flags]
public enum IctPhaseFlags
{
    /// <summary>
    /// Each flag is a distinct power of two so phases combine bitwise; All sums to 127.
    /// </summary>
    None = 0, Trend = 1, KillZone = 2, SwingLevel = 4, Mss = 8, Fvg = 16, Reentry = 32, Signal = 64,
    All = Trend | KillZone | SwingLevel | Mss | Fvg | Reentry | Signal
}

public enum TrendDetectionMode { ZigZag, Counting }

public enum SignalTheoreticalResult { Pending, HitTakeProfit, HitTakeProfit2, HitStopLoss, HitBreakEven }

/// <summary>Ascending: a later member is older.</summary>
public enum SignalValidity { Fresh, Valid, Aging, Expired }

public enum ExitStrategy { None, FixedTarget, StagedExit, SlMove }

public enum ZigZagTrend { Range = 0, Up = 1, Down = 2 }

public enum MssType { Bullish, Bearish }

/// <summary>Bull is another name of Up, None of Unknown.</summary>
public enum MarketTrend { Unknown, Up, Down, Range, Bull = Up, None = Unknown }

public enum StructureShiftMode { Cisd = 0, Mss = 1, WickBreak = 2 }
