/*
 * Enumerations for order blocks, market structure, swings and trends, plus the contract of an ICT
 * pipeline phase module.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;

public enum OrderBlockType { Bullish, Bearish }

public enum OrderBlockConsumptionType { ShadowTouch, FullShadowBreak, FullCandleBreak, CloseInside }

/// <summary>
/// None is first, so a default StructureType is None.
/// </summary>
public enum StructureType { None, HH, HL, LH, LL, FH, FL }

public enum SwingType { High, Low }

public enum BOSType { Bullish, Bearish }

public enum CHOCHType { BullishReversal, BearishReversal }

public enum TrendlineType { Support, Resistance }

public enum TrendDirection { Unknown, Bullish, Bearish, Neutral }

public enum TrendAlignment { Unknown, FullAlignment, PartialAlignment, Conflicting }

public interface IIctPhaseModule
{
    IctPhase Phase { get; }
    /// <summary>
    /// Returns a bool for the shared pipeline context passed in.
    /// </summary>
    bool Evaluate(IctPipelineContext context);
}
