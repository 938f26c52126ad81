/*
 * Detector contract: process one closed candle or a batch to get a processing result, or read the
 * current snapshot.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Detection;

public interface ILiquidityMssGapDetectorV1
{
    LiquidityMssGapProcessingResultV1 ProcessClosedCandle(ClosedCandleV1 candle);
    LiquidityMssGapProcessingResultV1 ProcessBatch(IEnumerable<ClosedCandleV1> candles);
    LiquidityMssGapDetectionSnapshotV1 GetSnapshot();
}
