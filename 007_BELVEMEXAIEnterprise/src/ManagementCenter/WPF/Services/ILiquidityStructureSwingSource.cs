/*
 * Declares a swing source whose two methods take the same timeframe, closed candles, strength and
 * leading guard count, and differ only in returning a list or a StructureSwingsV1.
 */
using System.Collections.Generic;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

public interface ILiquidityStructureSwingSource
{
    IReadOnlyList<ExternalSwingV1> DetectSwings(
        string timeframe,
        IReadOnlyList<ClosedCandleV1> candles,
        int strength,
        int leadingGuardBars);

    StructureSwingsV1 DetectSwingsWithPending(
        string timeframe,
        IReadOnlyList<ClosedCandleV1> candles,
        int strength,
        int leadingGuardBars);
}

/// <summary>
/// High and Low have the explicit values 0 and 1.
/// </summary>
public enum LastCandleExtremeSide
{
    High = 0,
    Low = 1,
}
