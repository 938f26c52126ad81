/*
 * Feeds closed candles into one detector and turns its snapshot into a display projection built by
 * a factory configured from the same options. The detector keeps its state across calls, so
 * ProcessClosedCandle, ProcessBatch and GetCurrentProjection all project the same accumulated
 * snapshot. Each projection is capped at the options' per-timeframe level count and is
 * liquidity-only when the MSS stage is disabled. GetAuditSnapshot returns that snapshot raw,
 * without projection.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Detection;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Application;

public sealed class LiquidityMssGapLiveProjectionEngineV1
{
    private readonly LiquidityMssGapDetectorV1 _detector;
    private readonly LiquidityLiveProjectionFactoryV1 _projectionFactory;
    private readonly int _projectionLimit;
    private readonly bool _liquidityOnly;

    /// <summary>
    /// Equivalent to passing null style overrides, so the factory uses whatever styles it falls
    /// back to.
    /// </summary>
    public LiquidityMssGapLiveProjectionEngineV1(LiquidityMssGapDetectorOptionsV1 options)
        : this(options, styleOverrides: null)
    {
    }

    public LiquidityMssGapLiveProjectionEngineV1(
        LiquidityMssGapDetectorOptionsV1 options,
        IReadOnlyList<TimeframeStyleV1>? styleOverrides)
    {
        ArgumentNullException.ThrowIfNull(options);

        _detector = new LiquidityMssGapDetectorV1(options);
        _projectionFactory = new LiquidityLiveProjectionFactoryV1(styleOverrides);
        _projectionLimit = options.MaxProjectionLevelsPerTimeframe;
        // Inverted here once so each Create call can pass a liquidity-only flag directly: with
        // EnableMssStage false, projections are built as liquidity-only.
        _liquidityOnly = !options.EnableMssStage;
    }

    public LiquidityReplayProjectionV1 ProcessClosedCandle(
        ClosedCandleV1 candle,
        TimeZoneInfo? displayZone = null,
        string zoneLabelFa = "UTC",
        string zoneAbbrEn = "UTC")
    {
        var result = _detector.ProcessClosedCandle(candle);
        return _projectionFactory.Create(
            result.Snapshot,
            _projectionLimit,
            displayZone,
            zoneLabelFa,
            zoneAbbrEn,
            _liquidityOnly);
    }

    public LiquidityReplayProjectionV1 ProcessBatch(
        IEnumerable<ClosedCandleV1> candles,
        TimeZoneInfo? displayZone = null,
        string zoneLabelFa = "UTC",
        string zoneAbbrEn = "UTC")
    {
        var result = _detector.ProcessBatch(candles);
        return _projectionFactory.Create(
            result.Snapshot,
            _projectionLimit,
            displayZone,
            zoneLabelFa,
            zoneAbbrEn,
            _liquidityOnly);
    }

    /// <summary>
    /// Feeds no candle and only re-projects the detector's current state, e.g. to render the same
    /// state in another display zone.
    /// </summary>
    public LiquidityReplayProjectionV1 GetCurrentProjection(
        TimeZoneInfo? displayZone = null,
        string zoneLabelFa = "UTC",
        string zoneAbbrEn = "UTC")
    {
        return _projectionFactory.Create(
            _detector.GetSnapshot(),
            _projectionLimit,
            displayZone,
            zoneLabelFa,
            zoneAbbrEn,
            _liquidityOnly);
    }

    /// <summary>
    /// Unlike the other methods, this applies no level limit and no display-zone formatting.
    /// </summary>
    public LiquidityMssGapDetectionSnapshotV1 GetAuditSnapshot()
    {
        return _detector.GetSnapshot();
    }
}
