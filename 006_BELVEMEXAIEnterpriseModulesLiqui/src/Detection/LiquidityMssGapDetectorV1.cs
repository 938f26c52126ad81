/*
 * Turns a stream of closed candles for one exchange, market type and symbol into liquidity levels,
 * scenario state and an append-only event timeline. Each accepted candle goes through a fixed
 * pipeline: create a level from a two-candle origin pair, confirm zigzag swings (and drop stale
 * unconfirmed levels), resolve pending gaps, test touch and market-structure-shift, then resolve
 * gaps again. The rules for each step come from injected policy objects, while this class owns the
 * per-timeframe candle series, swings, levels and timeline. A level moves from Active to Mitigated
 * on its first touch, and its scenario moves WaitingForMss → WaitingForGap → CandidateReady, or
 * back to WaitingForMss when no gap qualifies. All public calls lock one gate and return
 * snapshots, so the mutable state never leaves the lock.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Detection;

public sealed class LiquidityMssGapDetectorV1 : ILiquidityMssGapDetectorV1
{
    /// <summary>
    /// The only timeframes accepted; each one also gets its own candle series and swing list in the
    /// constructor, and any other timeframe is rejected by ValidateCandle.
    /// </summary>
    private static readonly HashSet<string> SupportedTimeframes = new(StringComparer.Ordinal)
    { "1H", "4H", "1D", "1W" };

    /// <summary>
    /// Order matters: on each new candle a High-pivot level is tried before a Low-pivot level.
    /// </summary>
    private static readonly LiquidityPivotTypeV1[] PivotTypes =
        [LiquidityPivotTypeV1.High, LiquidityPivotTypeV1.Low];

    private readonly LiquidityMssGapDetectorOptionsV1 _options;
    private readonly IZigZagConfirmationPolicyV1 _zigZag;
    private readonly IOriginCandlePairPolicyV1 _candlePair;
    private readonly ILiquidityGeometryPolicyV1 _geometry;
    private readonly ILiquidityTouchPolicyV1 _touch;
    private readonly IMssConfirmationPolicyV1 _mss;
    private readonly IGapDetectionPolicyV1 _gap;
    private readonly ITimeframeMappingPolicyV1 _mapping;

    /// <summary>
    /// Wires the default policy set; the swing-confirmation policy is seeded from options.Swings,
    /// or an empty array when that is null. A null options object still throws in the chained
    /// constructor.
    /// </summary>
    public LiquidityMssGapDetectorV1(LiquidityMssGapDetectorOptionsV1 options)
        : this(
            options,
            new ExternalSwingConfirmationPolicyV1(options?.Swings ?? Array.Empty<ExternalSwingV1>()),
            new ConsecutiveOriginCandlePairPolicyV1(),
            new OriginBodyBoundaryGeometryPolicyV1(),
            new WickRangeTouchPolicyV1(),
            new SweepEngulfMssPolicyV1(),
            new ThreeCandleDirectionalFvgPolicyV1(),
            new ApprovedTimeframeMappingPolicyV1())
    {
    }

    /// <summary>
    /// Options are validated before any policy is checked, so invalid options throw even when a
    /// policy argument is also null.
    /// </summary>
    public LiquidityMssGapDetectorV1(
        LiquidityMssGapDetectorOptionsV1 options,
        IZigZagConfirmationPolicyV1 zigZag,
        IOriginCandlePairPolicyV1 candlePair,
        ILiquidityGeometryPolicyV1 geometry,
        ILiquidityTouchPolicyV1 touch,
        IMssConfirmationPolicyV1 mss,
        IGapDetectionPolicyV1 gap,
        ITimeframeMappingPolicyV1 mapping)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _options.Validate();
        _zigZag = zigZag ?? throw new ArgumentNullException(nameof(zigZag));
        _candlePair = candlePair ?? throw new ArgumentNullException(nameof(candlePair));
        _geometry = geometry ?? throw new ArgumentNullException(nameof(geometry));
        _touch = touch ?? throw new ArgumentNullException(nameof(touch));
        _mss = mss ?? throw new ArgumentNullException(nameof(mss));
        _gap = gap ?? throw new ArgumentNullException(nameof(gap));
        _mapping = mapping ?? throw new ArgumentNullException(nameof(mapping));
        // The dictionaries are field initializers, so they already exist here; pre-creating every
        // series lets later code index them without a missing-key check.
        foreach (string timeframe in SupportedTimeframes)
        {
            _candles[timeframe] = new List<ClosedCandleV1>();
            _swings[timeframe] = new List<ConfirmedSwingV1>();
        }
    }

    /// <summary>
    /// Passes through the configured option value unchanged.
    /// </summary>
    public int MaxProjectionLevelsPerTimeframe => _options.MaxProjectionLevelsPerTimeframe;

    /// <summary>
    /// Every public entry point takes this lock, and all private methods assume it is held.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<string, List<ClosedCandleV1>> _candles = new(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by CandleIdentity; it lets a resubmitted candle be told apart from a new one across
    /// all timeframes.
    /// </summary>
    private readonly Dictionary<string, ClosedCandleV1> _seenCandles = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<ConfirmedSwingV1>> _swings = new(StringComparer.Ordinal);
    /// <summary>
    /// Level IDs are deterministic and checked before insertion, so the list never holds two levels
    /// with the same ID.
    /// </summary>
    private readonly List<MutableLevel> _levels = new();
    private readonly List<LiquidityDetectionEventV1> _timeline = new();
    /// <summary>
    /// Only moves forward: it tracks the latest close time accepted so far.
    /// </summary>
    private DateTimeOffset _asOfUtc;
    /// <summary>
    /// Incremented before each event is stored, so the first event gets sequence 1; removed events
    /// do not give their numbers back.
    /// </summary>
    private long _eventSequence;

    /// <summary>
    /// The sequence is read before processing so that Result can return only the events this call
    /// produced.
    /// </summary>
    public LiquidityMssGapProcessingResultV1 ProcessClosedCandle(ClosedCandleV1 candle)
    {
        lock (_gate)
        {
            long startSequence = _eventSequence;
            bool duplicate = ProcessOne(candle);
            return Result(duplicate, startSequence);
        }
    }

    /// <summary>
    /// Sorting by close time, then timeframe rank (1H before 4H before 1D before 1W), then open
    /// time puts finer candles first when close times match. For example, the 1H candle closing at
    /// 12:00 is stored before the 4H candle closing at 12:00 is evaluated. Processing stops at the
    /// first candle that throws, and candles processed before it stay applied.
    /// </summary>
    public LiquidityMssGapProcessingResultV1 ProcessBatch(IEnumerable<ClosedCandleV1> candles)
    {
        ArgumentNullException.ThrowIfNull(candles);
        ClosedCandleV1[] ordered = candles
            .OrderBy(candle => candle.CloseTimeUtc)
            .ThenBy(candle => TimeframeOrder(candle.Key.Timeframe))
            .ThenBy(candle => candle.Key.OpenTimeUtc)
            .ToArray();
        lock (_gate)
        {
            long startSequence = _eventSequence;
            // Starts true only for a non-empty batch, so the result is a duplicate only if every
            // candle was already seen; an empty batch reports false.
            bool duplicate = ordered.Length > 0;
            foreach (ClosedCandleV1 candle in ordered)
            {
                duplicate &= ProcessOne(candle);
            }

            return Result(duplicate, startSequence);
        }
    }

    public LiquidityMssGapDetectionSnapshotV1 GetSnapshot()
    {
        lock (_gate)
        {
            return CreateSnapshot();
        }
    }

    /// <summary>
    /// Returns true for an exact resubmission, which changes nothing; a new candle returns false
    /// after the whole pipeline has run.
    /// </summary>
    private bool ProcessOne(ClosedCandleV1 candle)
    {
        ValidateCandle(candle);
        string identity = CandleIdentity(candle.Key);
        if (_seenCandles.TryGetValue(identity, out ClosedCandleV1? existing))
        {
            // Same identity with a candle that is unequal by the type's != operator means
            // conflicting data for one slot, so it throws rather than keeping either candle.
            if (existing != candle)
            {
                throw new InvalidDataException($"Conflicting duplicate candle '{identity}'.");
            }

            return true;
        }

        List<ClosedCandleV1> series = _candles[candle.Key.Timeframe];
        // Each timeframe series must have strictly increasing open times, because later steps use
        // series[^1], series[^2] and index neighbours as chronological. Example: with the last 1H
        // open at 10:00, a new 1H candle opening at 09:00 throws here.
        if (series.Count > 0 && candle.Key.OpenTimeUtc <= series[^1].Key.OpenTimeUtc)
        {
            throw new InvalidDataException(
                $"Out-of-order candle '{identity}'. Use ProcessBatch for unordered input.");
        }

        series.Add(candle);
        _seenCandles.Add(identity, candle);
        if (candle.CloseTimeUtc > _asOfUtc) _asOfUtc = candle.CloseTimeUtc;

        // The order is deliberate. The first gap pass can return a scenario to WaitingForMss,
        // which lets this candle be tested for a new MSS. The second pass lets a scenario that
        // reached WaitingForGap on this candle resolve right away against gap-timeframe candles
        // that are already stored.
        TryCreatePairLevel(series);
        ConfirmLatestSwing(series);
        ResolvePendingGapCandidates(candle.CloseTimeUtc);
        EvaluateTouchAndMss(candle);
        ResolvePendingGapCandidates(candle.CloseTimeUtc);
        return false;
    }

    /// <summary>
    /// Only the newest candle can be the second candle of a new pair. A pair whose second candle is
    /// older is skipped, so earlier pairs are not rebuilt on every call.
    /// </summary>
    private void TryCreatePairLevel(IReadOnlyList<ClosedCandleV1> series)
    {
        if (series.Count < 2) return;
        int secondIndex = series.Count - 1;
        foreach (LiquidityPivotTypeV1 pivotType in PivotTypes)
        {
            OriginPairV1? pair = _candlePair.Select(series, secondIndex, pivotType);
            if (pair is null || pair.Second.Key.OpenTimeUtc != series[secondIndex].Key.OpenTimeUtc) continue;
            CreateLevelFromPair(series[secondIndex].Key.Timeframe, pivotType, pair);
        }
    }

    /// <summary>
    /// Builds the level box from both origin candles, for example highs 105 and 107 with lows 100
    /// and 101 give a top of 107, a bottom of 100 and, for a High pivot, the second candle as
    /// pivot. Ties pick the first candle.
    /// </summary>
    private void CreateLevelFromPair(
        string timeframe,
        LiquidityPivotTypeV1 pivotType,
        OriginPairV1 pair)
    {
        ClosedCandleV1 first = pair.First;
        ClosedCandleV1 second = pair.Second;
        decimal levelPrice = _geometry.Calculate(pivotType, first, second);
        ClosedCandleV1 pivotCandle = pivotType == LiquidityPivotTypeV1.High
            ? (first.High >= second.High ? first : second)
            : (first.Low <= second.Low ? first : second);

        // The ID depends only on the detector identity, timeframe, pivot time, pivot type and both
        // candle identities, so the same pair always maps to the same ID and is not added twice.
        Guid levelId = DeterministicIdentityV1.CreateGuid(
            "level",
            _options.Exchange,
            _options.MarketType,
            _options.Symbol,
            timeframe,
            pivotCandle.Key.OpenTimeUtc.ToString("O"),
            pivotType.ToString(),
            CandleIdentity(first.Key),
            CandleIdentity(second.Key),
            "liquidity-mss-gap/v3.0.0");
        if (_levels.Any(item => item.LevelId == levelId)) return;

        // A High pivot gives a Short scenario and a Low pivot a Long one. ScenarioState stays null
        // until the MSS stage starts it.
        var level = new MutableLevel
        {
            LevelId = levelId,
            SourceTimeframe = timeframe,
            GapTimeframe = _mapping.GetGapTimeframe(timeframe),
            PivotType = pivotType,
            Status = LiquidityLevelStatusV1.Active,
            Direction = pivotType == LiquidityPivotTypeV1.High
                ? LiquidityScenarioDirectionV1.Short
                : LiquidityScenarioDirectionV1.Long,
            PivotTimeUtc = pivotCandle.Key.OpenTimeUtc,
            ConfirmedAtUtc = second.CloseTimeUtc,
            FirstOriginCandle = pair.FirstOrigin,
            SecondOriginCandle = pair.SecondOrigin,
            LevelPrice = levelPrice,
            OriginBoxStartTimeUtc = first.Key.OpenTimeUtc,
            OriginBoxEndTimeUtc = second.CloseTimeUtc,
            OriginBoxTopPrice = Math.Max(first.High, second.High),
            OriginBoxBottomPrice = Math.Min(first.Low, second.Low)
        };
        _levels.Add(level);
        AddEvent(level.LevelId, null, "LiquidityLevelCreated", level.ConfirmedAtUtc,
            $"Horizontal origin body-boundary level {level.LevelPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
            _geometry);
    }

    /// <summary>
    /// Asks the zigzag policy whether the latest candle confirms an earlier pivot. A swing ID
    /// already stored is ignored, so repeat confirmations do not re-stamp or re-expire levels.
    /// </summary>
    private void ConfirmLatestSwing(IReadOnlyList<ClosedCandleV1> series)
    {
        ZigZagConfirmationV1? confirmed = _zigZag.TryConfirmLatest(series, _options.ZigZagStrength);
        if (confirmed is null) return;

        ConfirmedSwingV1 swing = confirmed.Swing;
        List<ConfirmedSwingV1> swings = _swings[swing.Timeframe];
        if (swings.Any(item => item.SwingId == swing.SwingId)) return;
        swings.Add(swing);

        // The confirmed pivot is matched to a level through the origin pair at the pivot index:
        // same timeframe, same pivot type and same box start time. The level is stamped at most
        // once.
        OriginPairV1? pair = _candlePair.Select(series, confirmed.PivotIndex, swing.PivotType);
        if (pair is not null)
        {
            MutableLevel? level = _levels.FirstOrDefault(item =>
                string.Equals(item.SourceTimeframe, swing.Timeframe, StringComparison.Ordinal)
                && item.PivotType == swing.PivotType
                && item.OriginBoxStartTimeUtc == pair.First.Key.OpenTimeUtc);
            if (level is not null && !level.PivotConfirmed)
            {
                level.PivotConfirmed = true;
                AddEvent(level.LevelId, level.ScenarioId, "PivotConfirmed", swing.ConfirmedAtUtc,
                    $"{swing.PivotType} pivot {swing.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)} at {swing.PivotTimeUtc:O}",
                    _zigZag);
            }
        }

        // Runs after stamping, so a level stamped by this swing is kept, while older unstamped
        // levels on the same timeframe are dropped.
        ExpireUnstampedLevelsBefore(swing.Timeframe, swing.PivotTimeUtc);
    }

    /// <summary>
    /// Removes the levels on the timeframe whose origin box starts before the newly confirmed
    /// pivot and which no pivot-confirmation event has stamped, together with their timeline events.
    /// </summary>
    private void ExpireUnstampedLevelsBefore(string timeframe, DateTimeOffset pivotOpenTimeUtc)
    {
        HashSet<Guid> expiredIds = _levels
            .Where(item => string.Equals(item.SourceTimeframe, timeframe, StringComparison.Ordinal)
                && !item.PivotConfirmed
                && item.OriginBoxStartTimeUtc < pivotOpenTimeUtc)
            .Select(item => item.LevelId)
            .ToHashSet();
        if (expiredIds.Count == 0) return;

        _levels.RemoveAll(item => expiredIds.Contains(item.LevelId));
        // Their events leave the timeline too. Sequence numbers are not reused, so gaps in
        // Sequence can appear in later snapshots.
        _timeline.RemoveAll(item => expiredIds.Contains(item.LevelId));
    }

    /// <summary>
    /// Needs a previous candle of the same timeframe as the engulfed candle for the MSS policy, so
    /// the first candle of a series never triggers anything.
    /// </summary>
    private void EvaluateTouchAndMss(ClosedCandleV1 candle)
    {
        List<ClosedCandleV1> series = _candles[candle.Key.Timeframe];
        if (series.Count < 2) return;
        ClosedCandleV1 previous = series[^2];

        // Every level on this timeframe is visited, including mitigated ones, because MSS may
        // confirm on a later touching candle.
        foreach (MutableLevel level in _levels.Where(item =>
            string.Equals(item.SourceTimeframe, candle.Key.Timeframe, StringComparison.Ordinal)))
        {
            EvaluateLevelAgainstCandle(level, candle, previous, candle.CloseTimeUtc);
        }
    }

    private void EvaluateLevelAgainstCandle(
        MutableLevel level,
        ClosedCandleV1 candle,
        ClosedCandleV1 previousCandle,
        DateTimeOffset knowledgeTimeUtc)
    {
        // A level already waiting for its gap or holding a ready candidate is not re-evaluated.
        if (level.ScenarioState is LiquidityScenarioStateV1.WaitingForGap
            or LiquidityScenarioStateV1.CandidateReady)
        {
            return;
        }

        // Candles closing at or before the end of the origin box are not evaluated against the level.
        if (candle.CloseTimeUtc <= level.OriginBoxEndTimeUtc)
        {
            return;
        }

        // A touch is required for both mitigation and MSS, so an MSS can only confirm on a candle
        // that also touches the level.
        if (!_touch.IsTouched(level.LevelPrice, candle))
        {
            return;
        }

        // Mitigation happens once. Later touches skip this block and go straight to the MSS test.
        if (level.Status == LiquidityLevelStatusV1.Active)
        {
            level.Status = LiquidityLevelStatusV1.Mitigated;
            level.MitigatedAtUtc = knowledgeTimeUtc;
            level.MitigatingCandle = candle;
            // Without the MSS stage the level is only mitigated: ScenarioId stays null and the
            // method returns after the event.
            if (_options.EnableMssStage)
            {
                // The scenario ID includes the mitigating candle, so a repeat of the same level
                // and candle gives the same ID.
                level.ScenarioId = DeterministicIdentityV1.CreateGuid(
                    "scenario", level.LevelId.ToString("D"), level.Direction.ToString(),
                    CandleIdentity(candle.Key), "liquidity-mss-gap/v3.0.0");
                level.ScenarioState = LiquidityScenarioStateV1.WaitingForMss;
            }

            AddEvent(level.LevelId, level.ScenarioId, "LiquidityLevelMitigated", knowledgeTimeUtc,
                "First wick-range touch by " + CandleIdentity(candle.Key), _touch);
        }

        if (!_options.EnableMssStage ||
            level.ScenarioState != LiquidityScenarioStateV1.WaitingForMss)
        {
            return;
        }

        if (!_mss.IsConfirmed(level.Direction, previousCandle, candle))
        {
            return;
        }

        ConfirmedSwingV1? brokenSwing = null;
        // A Short scenario must close strictly below the latest Low swing known by this candle's
        // close, and a Long one strictly above the latest High swing. Example: a Short with that
        // swing at 95 passes on a close of 94.5 and fails on 95.
        if (_options.RequireSwingCloseBreak)
        {
            LiquidityPivotTypeV1 requiredSwingType = level.Direction == LiquidityScenarioDirectionV1.Short
                ? LiquidityPivotTypeV1.Low
                : LiquidityPivotTypeV1.High;
            // Swings confirmed after knowledgeTimeUtc are excluded. Ties on confirmation time go
            // to the later pivot.
            brokenSwing = _swings[level.SourceTimeframe]
                .Where(swing => swing.PivotType == requiredSwingType
                    && swing.ConfirmedAtUtc <= knowledgeTimeUtc)
                .OrderByDescending(swing => swing.ConfirmedAtUtc)
                .ThenByDescending(swing => swing.PivotTimeUtc)
                .FirstOrDefault();
            if (brokenSwing is null
                || (level.Direction == LiquidityScenarioDirectionV1.Short
                    ? candle.Close >= brokenSwing.Price
                    : candle.Close <= brokenSwing.Price))
            {
                return;
            }
        }

        // When the swing break is not required, brokenSwing stays null and the evidence's swing
        // fields are null.
        level.MssConfirmedAtUtc = knowledgeTimeUtc;
        level.MssEvidence = new MssEvidenceV1
        {
            ConfirmationCandle = candle,
            EngulfedCandle = previousCandle,
            SwingId = brokenSwing?.SwingId,
            BrokenSwingType = brokenSwing?.PivotType,
            BrokenSwingPrice = brokenSwing?.Price,
            SwingConfirmedAtUtc = brokenSwing?.ConfirmedAtUtc
        };
        // From here the level is skipped by touch/MSS evaluation until the gap step either
        // promotes it or sends it back to WaitingForMss.
        level.ScenarioState = LiquidityScenarioStateV1.WaitingForGap;
        string brokenSwingEvidence = brokenSwing is null
            ? string.Empty
            : $"; close broke {brokenSwing.PivotType} {brokenSwing.Price.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        AddEvent(level.LevelId, level.ScenarioId, "MssConfirmed", knowledgeTimeUtc,
            $"Same-candle sweep MSS by {CandleIdentity(candle.Key)}: engulfed prev H/L " +
            $"{previousCandle.High.ToString(System.Globalization.CultureInfo.InvariantCulture)}/" +
            $"{previousCandle.Low.ToString(System.Globalization.CultureInfo.InvariantCulture)}, " +
            $"close {candle.Close.ToString(System.Globalization.CultureInfo.InvariantCulture)}" +
            brokenSwingEvidence,
            _mss);
    }

    /// <summary>
    /// With the gap stage disabled, levels that reach WaitingForGap stay there.
    /// </summary>
    private void ResolvePendingGapCandidates(DateTimeOffset knowledgeTimeUtc)
    {
        if (!_options.EnableGapStage) return;
        foreach (MutableLevel level in _levels)
        {
            if (level.ScenarioState != LiquidityScenarioStateV1.WaitingForGap) continue;
            TryResolveGapCandidate(level, knowledgeTimeUtc);
        }
    }

    private void TryResolveGapCandidate(
        MutableLevel level,
        DateTimeOffset knowledgeTimeUtc)
    {
        // MssEvidence is set together with the WaitingForGap state, and that is the only state
        // that reaches this method.
        ClosedCandleV1 mss = level.MssEvidence!.ConfirmationCandle;
        List<ClosedCandleV1> source = _candles[level.SourceTimeframe];
        int mssIndex = source.FindIndex(item => item.Key.OpenTimeUtc == mss.Key.OpenTimeUtc);
        // The source window needs a candle before the MSS candle; without one (index 0) nothing is
        // tried yet.
        if (mssIndex < 1) return;

        var windows = new List<(ClosedCandleV1 First, ClosedCandleV1 Middle, ClosedCandleV1 Third)>();
        if (level.GapTimeframe is not null)
        {
            List<ClosedCandleV1> gapSeries = _candles[level.GapTimeframe];
            // Collects three-candle windows on the gap timeframe whose middle candle lies inside
            // the MSS candle's time span. Both neighbours must exist, so the loop runs from the
            // second to the next-to-last candle. For example, if the gap timeframe were 1H for a
            // 4H MSS candle spanning 08:00–12:00, middles opening at 08:00 through 11:00 qualify
            // once their following candle exists.
            for (int index = 1; index < gapSeries.Count - 1; index++)
            {
                ClosedCandleV1 middle = gapSeries[index];
                // The series is in open-time order, so once a middle closes after the MSS candle
                // no later one can qualify.
                if (middle.CloseTimeUtc > mss.CloseTimeUtc) break;
                if (middle.Key.OpenTimeUtc < mss.Key.OpenTimeUtc) continue;
                windows.Add((gapSeries[index - 1], middle, gapSeries[index + 1]));
            }
        }

        // Also tries the source-timeframe window with the MSS candle itself as the middle, once
        // the next source candle exists.
        if (mssIndex + 1 < source.Count)
        {
            windows.Add((source[mssIndex - 1], source[mssIndex], source[mssIndex + 1]));
        }

        // The window that completed earliest wins, then the finer timeframe, then the earlier
        // middle. Only the first window with a gap is used.
        foreach (var window in windows.OrderBy(item => item.Third.CloseTimeUtc)
                                      .ThenBy(item => TimeframeOrder(item.Middle.Key.Timeframe))
                                      .ThenBy(item => item.Middle.Key.OpenTimeUtc))
        {
            GapEvidenceV1? gap = _gap.Detect(
                level.Direction, window.First, window.Middle, window.Third, _options.TickSize);
            if (gap is null) continue;
            level.GapEvidence = gap;
            level.GapDetectedAtUtc = knowledgeTimeUtc;
            level.ScenarioState = LiquidityScenarioStateV1.CandidateReady;
            AddEvent(level.LevelId, level.ScenarioId, "GapDetected", knowledgeTimeUtc,
                $"{level.Direction} 3-candle FVG on {window.Middle.Key.Timeframe} inside MSS candle {gap.LowerPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)}-{gap.UpperPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)}",
                _gap);
            AddEvent(level.LevelId, level.ScenarioId, "CandidateReady", knowledgeTimeUtc,
                "Detection candidate only; no order or execution permission.", _gap);
            return;
        }

        // Expiry waits until no more windows can form: the next source candle must exist, and the
        // gap series must hold a candle opening at or after the MSS candle's close.
        bool peerMssCandleClosed = level.GapTimeframe is null
            || _candles[level.GapTimeframe].Any(item => item.Key.OpenTimeUtc >= mss.CloseTimeUtc);
        if (mssIndex + 1 < source.Count && peerMssCandleClosed)
        {
            // Clears the MSS and gap evidence but keeps ScenarioId and the mitigation fields, so a
            // later MSS continues the same scenario.
            level.ScenarioState = LiquidityScenarioStateV1.WaitingForMss;
            level.MssConfirmedAtUtc = null;
            level.MssEvidence = null;
            level.GapEvidence = null;
            level.GapDetectedAtUtc = null;
            AddEvent(level.LevelId, level.ScenarioId, "MssCandidateExpired", knowledgeTimeUtc,
                "No qualifying FVG inside or around MSS candle " + CandleIdentity(mss.Key)
                + "; scenario returned to WaitingForMss.", _gap);
        }
    }

    /// <summary>
    /// Every event records the ID and version of the policy that decided it. The event ID includes
    /// the sequence, so two otherwise identical events still get distinct IDs.
    /// </summary>
    private void AddEvent(
        Guid levelId,
        Guid? scenarioId,
        string eventType,
        DateTimeOffset occurredAtUtc,
        string evidence,
        IVersionedLiquidityPolicyV1 policy)
    {
        long sequence = ++_eventSequence;
        _timeline.Add(new LiquidityDetectionEventV1
        {
            EventId = DeterministicIdentityV1.CreateGuid(
                "event", levelId.ToString("D"), scenarioId?.ToString("D") ?? string.Empty,
                eventType, occurredAtUtc.ToString("O"),
                sequence.ToString(System.Globalization.CultureInfo.InvariantCulture),
                "liquidity-mss-gap/v3.0.0"),
            LevelId = levelId,
            ScenarioId = scenarioId,
            EventType = eventType,
            OccurredAtUtc = occurredAtUtc,
            EvidenceSummary = evidence,
            PolicyId = policy.PolicyId,
            PolicyVersion = policy.Version,
            Sequence = sequence
        });
    }

    /// <summary>
    /// Takes the snapshot under the caller's lock. New events are those with a sequence above the
    /// starting value, so events created and then removed by expiry in the same call are not
    /// returned.
    /// </summary>
    private LiquidityMssGapProcessingResultV1 Result(bool wasDuplicate, long startSequence)
    {
        LiquidityMssGapDetectionSnapshotV1 snapshot = CreateSnapshot();
        return new LiquidityMssGapProcessingResultV1
        {
            WasDuplicate = wasDuplicate,
            NewEvents = snapshot.Timeline.Where(item => item.Sequence > startSequence).ToArray(),
            Snapshot = snapshot
        };
    }

    /// <summary>
    /// Levels are sorted by confirmation time, then ID, and swings from all timeframes are merged
    /// by pivot time, then timeframe rank. The timeline keeps insertion order.
    /// </summary>
    private LiquidityMssGapDetectionSnapshotV1 CreateSnapshot() =>
        new()
        {
            AlgorithmVersion = "liquidity-mss-gap/v3.0.0",
            Exchange = _options.Exchange,
            MarketType = _options.MarketType,
            Symbol = _options.Symbol,
            AsOfUtc = _asOfUtc,
            PolicyVersions = PolicyVersions(),
            Levels = _levels.OrderBy(item => item.ConfirmedAtUtc).ThenBy(item => item.LevelId)
                .Select(item => item.ToRecord()).ToArray(),
            Timeline = _timeline.ToArray(),
            Swings = _swings.Values.SelectMany(list => list)
                .OrderBy(swing => swing.PivotTimeUtc)
                .ThenBy(swing => TimeframeOrder(swing.Timeframe))
                .ToArray(),
            PendingSwings = ResolvePendingSwings()
        };

    /// <summary>
    /// Pending swings come from options and are priced from the stored candle at their pivot open
    /// time. Entries with an unsupported timeframe or no such candle yet are left out. The stable
    /// sort keeps option order within a timeframe.
    /// </summary>
    private PendingSwingV1[] ResolvePendingSwings()
    {
        if (_options.PendingSwings.Count == 0) return Array.Empty<PendingSwingV1>();
        var records = new List<PendingSwingV1>(_options.PendingSwings.Count);
        foreach (ExternalSwingV1 pending in _options.PendingSwings)
        {
            if (!SupportedTimeframes.Contains(pending.Timeframe)) continue;
            ClosedCandleV1? candle = _candles[pending.Timeframe]
                .FirstOrDefault(item => item.Key.OpenTimeUtc == pending.PivotOpenTimeUtc);
            if (candle is null) continue;
            records.Add(new PendingSwingV1
            {
                Timeframe = pending.Timeframe,
                PivotType = pending.PivotType,
                PivotTimeUtc = pending.PivotOpenTimeUtc,
                Price = pending.PivotType == LiquidityPivotTypeV1.High ? candle.High : candle.Low
            });
        }
        return records.OrderBy(item => TimeframeOrder(item.Timeframe)).ToArray();
    }

    /// <summary>
    /// Sorted by PolicyId with ordinal comparison, so the list order does not depend on constructor
    /// order.
    /// </summary>
    private PolicyVersionV1[] PolicyVersions() =>
        new IVersionedLiquidityPolicyV1[] { _zigZag, _candlePair, _geometry, _touch, _mss, _gap, _mapping }
            .Select(policy => new PolicyVersionV1 { PolicyId = policy.PolicyId, Version = policy.Version })
            .OrderBy(policy => policy.PolicyId, StringComparer.Ordinal)
            .ToArray();

    /// <summary>
    /// Rejects candles for another instrument or timeframe, non-zero offsets, a close not after the
    /// open, non-positive prices, negative volume, or inconsistent OHLC. For example, Open 10,
    /// Close 12 and High 11 fail because the high is below the close.
    /// </summary>
    private void ValidateCandle(ClosedCandleV1 candle)
    {
        ArgumentNullException.ThrowIfNull(candle);
        ArgumentNullException.ThrowIfNull(candle.Key);
        if (!string.Equals(candle.Key.Exchange, _options.Exchange, StringComparison.Ordinal)
            || !string.Equals(candle.Key.MarketType, _options.MarketType, StringComparison.Ordinal)
            || !string.Equals(candle.Key.Symbol, _options.Symbol, StringComparison.Ordinal))
        {
            throw new InvalidDataException("Candle identity does not match detector identity.");
        }

        if (!SupportedTimeframes.Contains(candle.Key.Timeframe))
        {
            throw new InvalidDataException($"Unsupported timeframe '{candle.Key.Timeframe}'.");
        }

        if (candle.Key.OpenTimeUtc.Offset != TimeSpan.Zero || candle.CloseTimeUtc.Offset != TimeSpan.Zero)
        {
            throw new InvalidDataException("Candle times must use UTC offset zero.");
        }

        if (candle.CloseTimeUtc <= candle.Key.OpenTimeUtc)
        {
            throw new InvalidDataException("Closed candle close time must be after open time.");
        }

        if (candle.Open <= 0 || candle.High <= 0 || candle.Low <= 0 || candle.Close <= 0)
        {
            throw new InvalidDataException("OHLC prices must be positive.");
        }

        if (candle.High < Math.Max(candle.Open, candle.Close) ||
            candle.Low > Math.Min(candle.Open, candle.Close) ||
            candle.High < candle.Low)
        {
            throw new InvalidDataException("Candle OHLC range is inconsistent.");
        }

        if (candle.Volume < 0) throw new InvalidDataException("Candle volume cannot be negative.");
    }

    /// <summary>
    /// Joins the key fields with '|' and the round-trip "O" time format. The result serves as the
    /// duplicate key and as input to the deterministic IDs.
    /// </summary>
    private static string CandleIdentity(CandleKeyV1 key) =>
        string.Join('|', key.Exchange, key.MarketType, key.Symbol, key.Timeframe,
            key.OpenTimeUtc.ToString("O"));

    /// <summary>
    /// Ranks supported timeframes from finest to coarsest. Anything else gets int.MaxValue and
    /// sorts last.
    /// </summary>
    private static int TimeframeOrder(string timeframe) => timeframe switch
    { "1H" => 1, "4H" => 2, "1D" => 3, "1W" => 4, _ => int.MaxValue };

    /// <summary>
    /// Working copy of a level that the pipeline mutates in place. ToRecord copies its current
    /// values into the contract record for snapshots.
    /// </summary>
    private sealed class MutableLevel
    {
        public required Guid LevelId { get; init; }
        public Guid? ScenarioId { get; set; }
        public required string SourceTimeframe { get; init; }
        public string? GapTimeframe { get; init; }
        public required LiquidityPivotTypeV1 PivotType { get; init; }
        public required LiquidityLevelStatusV1 Status { get; set; }
        public required LiquidityScenarioDirectionV1 Direction { get; init; }
        public LiquidityScenarioStateV1? ScenarioState { get; set; }
        public bool PivotConfirmed { get; set; }
        public required DateTimeOffset PivotTimeUtc { get; init; }
        public required DateTimeOffset ConfirmedAtUtc { get; init; }
        public DateTimeOffset? MitigatedAtUtc { get; set; }
        public DateTimeOffset? MssConfirmedAtUtc { get; set; }
        public DateTimeOffset? GapDetectedAtUtc { get; set; }
        public required OriginCandleV1 FirstOriginCandle { get; init; }
        public required OriginCandleV1 SecondOriginCandle { get; init; }
        public required decimal LevelPrice { get; init; }
        public required DateTimeOffset OriginBoxStartTimeUtc { get; init; }
        public required DateTimeOffset OriginBoxEndTimeUtc { get; init; }
        public required decimal OriginBoxTopPrice { get; init; }
        public required decimal OriginBoxBottomPrice { get; init; }
        public ClosedCandleV1? MitigatingCandle { get; set; }
        public MssEvidenceV1? MssEvidence { get; set; }
        public GapEvidenceV1? GapEvidence { get; set; }
        public PremiumDiscountMetadataV1? PremiumDiscountMetadata { get; init; }

        public LiquidityLevelDetectionV1 ToRecord() =>
            new()
            {
                LevelId = LevelId,
                ScenarioId = ScenarioId,
                PivotConfirmed = PivotConfirmed,
                SourceTimeframe = SourceTimeframe,
                GapTimeframe = GapTimeframe,
                PivotType = PivotType,
                Status = Status,
                Direction = Direction,
                ScenarioState = ScenarioState,
                PivotTimeUtc = PivotTimeUtc,
                ConfirmedAtUtc = ConfirmedAtUtc,
                MitigatedAtUtc = MitigatedAtUtc,
                MssConfirmedAtUtc = MssConfirmedAtUtc,
                GapDetectedAtUtc = GapDetectedAtUtc,
                FirstOriginCandle = FirstOriginCandle,
                SecondOriginCandle = SecondOriginCandle,
                LevelPrice = LevelPrice,
                OriginBoxStartTimeUtc = OriginBoxStartTimeUtc,
                OriginBoxEndTimeUtc = OriginBoxEndTimeUtc,
                OriginBoxTopPrice = OriginBoxTopPrice,
                OriginBoxBottomPrice = OriginBoxBottomPrice,
                MitigatingCandle = MitigatingCandle,
                MssEvidence = MssEvidence,
                GapEvidence = GapEvidence,
                PremiumDiscountMetadata = PremiumDiscountMetadata
            };
    }
}
