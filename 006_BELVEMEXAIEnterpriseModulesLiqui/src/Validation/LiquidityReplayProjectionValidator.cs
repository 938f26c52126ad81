/*
 * Checks replay projections and multi-frame replay sessions against a fixed set of structural,
 * identity, timing and display rules, and collects every violation as a path-prefixed message
 * rather than stopping at the first one. The projection overload checks the envelope, then each
 * level through ValidateLevel and its helpers, then the timeline against the level ids it found.
 * The session overload runs the projection overload on each frame and prefixes its messages with
 * the frame index. Every error list passes through Result, which removes duplicate messages and
 * sorts them ordinally, so the same input always yields the same message array. The
 * ValidateAndThrow overloads wrap these results into an exception.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Validation;

/// <summary>
/// Deterministic projection guard that is safe to duplicate at a later application boundary.
/// It validates frozen public read models only; it contains no scanning, persistence, or chart concepts.
/// </summary>
public static class LiquidityReplayProjectionValidator
{
    /// <summary>
    /// Allowed source timeframes, matched ordinally, so "1h" or "1 H" is rejected.
    /// </summary>
    private static readonly HashSet<string> SourceTimeframes = new(StringComparer.Ordinal) { "1H", "4H", "1D", "1W" };
    /// <summary>
    /// Maps each source timeframe to the only gap timeframe it may carry. "1H" has no entry, so a
    /// 1H level with any non-null gapTimeframe fails the lookup in ValidateLevel.
    /// </summary>
    private static readonly Dictionary<string, string> ApprovedGapTimeframes = new(StringComparer.Ordinal)
    {
        ["4H"] = "1H",
        ["1D"] = "4H",
        ["1W"] = "1D"
    };

    /// <summary>
    /// Returns a result rather than throwing. A null projection yields only "projection is
    /// required." because no other check can run without it.
    /// </summary>
    public static LiquidityReplayProjectionValidationResult Validate(LiquidityReplayProjectionV1? projection)
    {
        var errors = new List<string>();
        if (projection is null)
        {
            errors.Add("projection is required.");
            return Result(errors);
        }

        // A blank contractVersion produces both the required message and the exact-value mismatch
        // message below, since null and whitespace also fail the ordinal comparison.
        Required(projection.ContractVersion, "contractVersion", errors);
        if (!string.Equals(projection.ContractVersion, "liquidity-replay-projection/v1", StringComparison.Ordinal))
            errors.Add("contractVersion must be 'liquidity-replay-projection/v1'.");
        Required(projection.ReplayId, "replayId", errors);
        Required(projection.AlgorithmVersion, "algorithmVersion", errors);
        Utc(projection.AsOfUtc, "asOfUtc", errors);

        // Market context is all-or-nothing. With 0 of 3 fields present, levels are not compared to
        // the envelope. With 3 present, each level must match them exactly. With 1 or 2 present,
        // an error is added.
        var contextFieldCount = new[] { projection.Exchange, projection.MarketType, projection.Symbol }
            .Count(value => !string.IsNullOrWhiteSpace(value));
        if (contextFieldCount is > 0 and < 3)
            errors.Add("exchange, marketType, and symbol must be supplied together.");

        if (projection.PolicyVersions is null)
        {
            errors.Add("policyVersions is required.");
        }
        else
        {
            ValidatePolicyVersions(projection.PolicyVersions, errors);
        }

        if (projection.MissingPolicyIds is null)
        {
            errors.Add("missingPolicyIds is required.");
        }
        else
        {
            // A blank id is reported here. It still counts toward the duplicate check, so two
            // blank entries also produce the duplicates message.
            RejectBlankValues(projection.MissingPolicyIds, "missingPolicyIds", errors);
            if (projection.MissingPolicyIds.Distinct(StringComparer.Ordinal).Count() != projection.MissingPolicyIds.Count)
                errors.Add("missingPolicyIds cannot contain duplicates.");
        }

        // The null checks for levels and timeline only add errors. The code below uses
        // null-conditional access and guards, so each remaining check still runs or is skipped
        // independently.
        if (projection.Levels is null)
            errors.Add("levels is required.");
        if (projection.Timeline is null)
            errors.Add("timeline is required.");

        // Both flags ignore blank ids, so a list holding only whitespace counts as "nothing
        // missing" when deciding moduleStatus below.
        var hasProjectionMissing = projection.MissingPolicyIds?.Any(value =>
            !string.IsNullOrWhiteSpace(value)) == true;
        var hasDecisionMissing = projection.Levels?.Any(level => level?.MissingDecisions?.Any(value =>
            !string.IsNullOrWhiteSpace(value)) == true) == true;
        if (hasDecisionMissing && !hasProjectionMissing)
            errors.Add("missingPolicyIds must expose every missing level decision at the projection envelope.");
        // Every level decision id must also appear in the envelope list, compared ordinally. For
        // example, a level listing "pol-A" while missingPolicyIds holds only "pol-a" yields one
        // error naming 'pol-A'.
        if (projection.MissingPolicyIds is not null && projection.Levels is not null)
        {
            var missingPolicyIds = projection.MissingPolicyIds.ToHashSet(StringComparer.Ordinal);
            foreach (var decisionId in projection.Levels
                .Where(level => level?.MissingDecisions is not null)
                .SelectMany(level => level.MissingDecisions!))
            {
                if (!missingPolicyIds.Contains(decisionId))
                    errors.Add($"missingPolicyIds does not include level decision '{decisionId}'.");
            }
        }
        // These two checks make Unconfigured equivalent to "something is missing". A missing id
        // with status other than Unconfigured fails the first. Unconfigured with nothing missing
        // fails the second.
        if ((hasProjectionMissing || hasDecisionMissing) && projection.ModuleStatus != LiquidityModuleStatusV1.Unconfigured)
            errors.Add("moduleStatus must be Unconfigured when any policy or decision is missing.");
        if (projection.ModuleStatus == LiquidityModuleStatusV1.Unconfigured && !hasProjectionMissing && !hasDecisionMissing)
            errors.Add("Unconfigured projection must name at least one missing policy or decision.");

        if (projection.Levels is not null)
        {
            // Tracks level ids seen so far so that only the second and later occurrences of an id
            // are reported. Blank ids are skipped here because ValidateLevel already reports them
            // as required.
            var levelIds = new HashSet<string>(StringComparer.Ordinal);
            for (var index = 0; index < projection.Levels.Count; index++)
            {
                var level = projection.Levels[index];
                // A null entry is reported and skipped, so later checks never dereference it.
                if (level is null)
                {
                    errors.Add($"levels[{index}] is required.");
                    continue;
                }

                ValidateLevel(level, index, projection.AsOfUtc, errors);
                if (contextFieldCount == 3 &&
                    (!string.Equals(level.Exchange, projection.Exchange, StringComparison.Ordinal) ||
                     !string.Equals(level.MarketType, projection.MarketType, StringComparison.Ordinal) ||
                     !string.Equals(level.Symbol, projection.Symbol, StringComparison.Ordinal)))
                    errors.Add($"levels[{index}] identity must match the projection context.");
                if (!string.IsNullOrWhiteSpace(level.LevelId) && !levelIds.Add(level.LevelId))
                    errors.Add($"levels[{index}].levelId duplicates '{level.LevelId}'.");
            }
        }

        // When levels is null, the timeline is still checked against an empty level set, so every
        // non-blank timeline levelId is reported as unknown.
        if (projection.Timeline is not null)
            ValidateTimeline(projection.Timeline, projection.Levels ?? Array.Empty<LiquidityLevelProjectionV1>(), projection.AsOfUtc, errors);

        return Result(errors);
    }

    /// <summary>
    /// A null session or null frames list returns early. An empty frames list is reported but still
    /// goes through the loop, which does nothing.
    /// </summary>
    public static LiquidityReplayProjectionValidationResult Validate(LiquidityReplayProjectionSessionV1? session)
    {
        var errors = new List<string>();
        if (session is null)
        {
            errors.Add("session is required.");
            return Result(errors);
        }

        Required(session.SessionContractVersion, "sessionContractVersion", errors);
        if (!string.Equals(session.SessionContractVersion, "liquidity-replay-session/v1", StringComparison.Ordinal))
            errors.Add("sessionContractVersion must be 'liquidity-replay-session/v1'.");
        Required(session.SessionId, "sessionId", errors);
        if (session.Frames is null)
        {
            errors.Add("frames is required.");
            return Result(errors);
        }

        if (session.Frames.Count == 0)
            errors.Add("frames must contain at least one projection.");
        DateTimeOffset? previousFrameAsOf = null;
        for (var index = 0; index < session.Frames.Count; index++)
        {
            var frame = session.Frames[index];
            // Each frame's own messages are prefixed with its index. A null frame therefore yields
            // "frames[i].projection is required.".
            foreach (var error in Validate(frame).Errors)
                errors.Add($"frames[{index}].{error}");
            if (frame is not null)
            {
                // Frame times must strictly increase. Null frames are skipped and do not reset the
                // baseline, so frame 2 is compared to frame 0 when frame 1 is null. Equal asOfUtc
                // values fail.
                if (previousFrameAsOf is { } previous && frame.AsOfUtc <= previous)
                    errors.Add($"frames[{index}].asOfUtc must be later than the preceding frame.");
                previousFrameAsOf = frame.AsOfUtc;
            }
        }

        return Result(errors);
    }

    /// <summary>
    /// Throws only when at least one error exists, and carries the full sorted list of messages.
    /// </summary>
    public static void ValidateAndThrow(LiquidityReplayProjectionV1 projection)
    {
        var result = Validate(projection);
        if (!result.IsValid)
            throw new LiquidityReplayProjectionValidationException(result.Errors);
    }

    public static void ValidateAndThrow(LiquidityReplayProjectionSessionV1 session)
    {
        var result = Validate(session);
        if (!result.IsValid)
            throw new LiquidityReplayProjectionValidationException(result.Errors);
    }

    /// <summary>
    /// Policy ids must be non-blank and unique under ordinal comparison. Only the non-blank repeats
    /// are flagged as duplicates, so blank ids are not double-reported.
    /// </summary>
    private static void ValidatePolicyVersions(IReadOnlyList<PolicyVersionV1> policies, List<string> errors)
    {
        var policyIds = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 0; index < policies.Count; index++)
        {
            var policy = policies[index];
            if (policy is null)
            {
                errors.Add($"policyVersions[{index}] is required.");
                continue;
            }

            Required(policy.PolicyId, $"policyVersions[{index}].policyId", errors);
            Required(policy.Version, $"policyVersions[{index}].version", errors);
            if (!string.IsNullOrWhiteSpace(policy.PolicyId) && !policyIds.Add(policy.PolicyId))
                errors.Add($"policyVersions[{index}].policyId duplicates '{policy.PolicyId}'.");
        }
    }

    private static void ValidateLevel(LiquidityLevelProjectionV1 level, int index, DateTimeOffset asOfUtc, List<string> errors)
    {
        var path = $"levels[{index}]";
        Required(level.LevelId, $"{path}.levelId", errors);
        Required(level.Exchange, $"{path}.exchange", errors);
        Required(level.MarketType, $"{path}.marketType", errors);
        Required(level.Symbol, $"{path}.symbol", errors);
        Required(level.SourceTimeframe, $"{path}.sourceTimeframe", errors);
        // Format is checked only when a value exists, so a blank timeframe yields just the
        // required message from the line above.
        if (!string.IsNullOrWhiteSpace(level.SourceTimeframe) && !SourceTimeframes.Contains(level.SourceTimeframe))
            errors.Add($"{path}.sourceTimeframe must be 1H, 4H, 1D, or 1W.");
        // A gap timeframe is checked only when both it and the source timeframe are present. For
        // example, source "1D" requires gap "4H", and gap "1H" on a "1D" level fails.
        if (level.GapTimeframe is not null && !string.IsNullOrWhiteSpace(level.SourceTimeframe))
        {
            if (!ApprovedGapTimeframes.TryGetValue(level.SourceTimeframe, out var expectedGapTimeframe) ||
                !string.Equals(level.GapTimeframe, expectedGapTimeframe, StringComparison.Ordinal))
                errors.Add($"{path}.gapTimeframe must follow the approved one-step-down mapping (4H→1H, 1D→4H, 1W→1D).");
        }
        // scenarioId gates all scenario data. Without it, direction, scenarioState and the MSS and
        // gap timestamps must be absent. With it, direction and scenarioState must both be set.
        var hasScenarioId = !string.IsNullOrWhiteSpace(level.ScenarioId);
        if (!hasScenarioId && (level.Direction is not null || level.ScenarioState is not null))
            errors.Add($"{path}.direction and scenarioState require scenarioId.");
        if (hasScenarioId && (level.Direction is null || level.ScenarioState is null))
            errors.Add($"{path}.scenarioId requires explicit direction and scenarioState.");
        if (!hasScenarioId && (level.MssConfirmedAtUtc is not null || level.GapDetectedAtUtc is not null))
            errors.Add($"{path} cannot contain scenario evidence without scenarioId.");
        Utc(level.PivotTimeUtc, $"{path}.pivotTimeUtc", errors);
        Utc(level.ConfirmedAtUtc, $"{path}.confirmedAtUtc", errors);
        OptionalUtc(level.MitigatedAtUtc, $"{path}.mitigatedAtUtc", errors);
        OptionalUtc(level.MssConfirmedAtUtc, $"{path}.mssConfirmedAtUtc", errors);
        OptionalUtc(level.GapDetectedAtUtc, $"{path}.gapDetectedAtUtc", errors);
        // These checks enforce the event order pivot < confirmed <= mitigated <= mssConfirmed <=
        // gapDetected. Each later stage requires the previous stage's timestamp, so a gap time
        // without an MSS time is rejected even if the ordering would hold.
        if (level.ConfirmedAtUtc <= level.PivotTimeUtc)
            errors.Add($"{path}.confirmedAtUtc must be later than pivotTimeUtc.");
        if (level.MitigatedAtUtc is not null && level.MitigatedAtUtc < level.ConfirmedAtUtc)
            errors.Add($"{path}.mitigatedAtUtc cannot precede confirmedAtUtc.");
        if (level.MssConfirmedAtUtc is not null && level.MitigatedAtUtc is null)
            errors.Add($"{path}.mssConfirmedAtUtc requires mitigatedAtUtc.");
        if (level.MssConfirmedAtUtc is not null && level.MitigatedAtUtc is not null && level.MssConfirmedAtUtc < level.MitigatedAtUtc)
            errors.Add($"{path}.mssConfirmedAtUtc cannot precede mitigatedAtUtc.");
        if (level.GapDetectedAtUtc is not null && level.MssConfirmedAtUtc is null)
            errors.Add($"{path}.gapDetectedAtUtc requires mssConfirmedAtUtc.");
        if (level.GapDetectedAtUtc is not null && level.MssConfirmedAtUtc is not null && level.GapDetectedAtUtc < level.MssConfirmedAtUtc)
            errors.Add($"{path}.gapDetectedAtUtc cannot precede mssConfirmedAtUtc.");
        // Compares the latest of all present event times to asOfUtc. For example, pivot 10:00,
        // confirmed 11:00 and mitigated 13:00 with asOf 12:00 gives a latest of 13:00, so the
        // error is added.
        if (Latest(level.PivotTimeUtc, level.ConfirmedAtUtc, level.MitigatedAtUtc, level.MssConfirmedAtUtc, level.GapDetectedAtUtc) > asOfUtc)
            errors.Add($"{path} contains an event after asOfUtc.");

        // The sub-object checks each add their own messages and tolerate null input, so one
        // invalid part does not hide errors in the others.
        ValidateOriginCandle(level.FirstOriginCandle, $"{path}.firstOriginCandle", level, errors);
        ValidateOriginCandle(level.SecondOriginCandle, $"{path}.secondOriginCandle", level, errors);
        ValidateGeometry(level.Geometry, $"{path}.geometry", errors);
        ValidateStyle(level.Style, $"{path}.style", errors);
        ValidateOriginBox(level.OriginBox, $"{path}.originBox", errors);
        ValidateTooltip(level.Tooltip, $"{path}.tooltip", errors);
        if (level.MissingDecisions is null)
            errors.Add($"{path}.missingDecisions is required.");
        else
        {
            RejectBlankValues(level.MissingDecisions, $"{path}.missingDecisions", errors);
            if (level.MissingDecisions.Distinct(StringComparer.Ordinal).Count() != level.MissingDecisions.Count)
                errors.Add($"{path}.missingDecisions cannot contain duplicates.");
        }
        // Only Active and Mitigated are tied to mitigatedAtUtc here. Other status values are not
        // checked against it.
        if (level.Status == LiquidityLevelStatusV1.Active && level.MitigatedAtUtc is not null)
            errors.Add($"{path}.status Active cannot have mitigatedAtUtc.");
        if (level.Status == LiquidityLevelStatusV1.Mitigated && level.MitigatedAtUtc is null)
            errors.Add($"{path}.status Mitigated requires mitigatedAtUtc.");

        ValidateScenarioShape(level, path, errors);
    }

    /// <summary>
    /// Adds requirements per scenario state on top of the shape rules in ValidateLevel. A null
    /// state returns at once, because ValidateLevel has already reported a missing state when
    /// scenarioId is set.
    /// </summary>
    private static void ValidateScenarioShape(LiquidityLevelProjectionV1 level, string path, List<string> errors)
    {
        if (level.ScenarioState is null)
            return;

        var state = level.ScenarioState.Value;
        if (state is LiquidityScenarioStateV1.WaitingForMss or LiquidityScenarioStateV1.Mitigated &&
            level.MitigatedAtUtc is null)
            errors.Add($"{path}.scenarioState {state} requires mitigatedAtUtc.");
        // This range check relies on the enum's underlying values. Every state numbered from
        // MssConfirmed up to WaitingForGap inclusive needs mssConfirmedAtUtc, so reordering or
        // inserting enum members changes which states are covered.
        if (state is >= LiquidityScenarioStateV1.MssConfirmed and <= LiquidityScenarioStateV1.WaitingForGap &&
            level.MssConfirmedAtUtc is null)
            errors.Add($"{path}.scenarioState {state} requires mssConfirmedAtUtc.");
        if (state == LiquidityScenarioStateV1.WaitingForLowerTimeframeGap && level.GapTimeframe is null)
            errors.Add($"{path}.scenarioState {state} requires gapTimeframe.");
        if (state is LiquidityScenarioStateV1.GapDetected or LiquidityScenarioStateV1.CandidateReady &&
            level.GapDetectedAtUtc is null)
            errors.Add($"{path}.scenarioState {state} requires gapDetectedAtUtc.");
    }

    /// <summary>
    /// A null key returns early, which skips the identity checks below. When a key exists, its
    /// exchange, market type, symbol and timeframe must equal the level's own values exactly.
    /// </summary>
    private static void ValidateOriginCandle(OriginCandleV1 candle, string path, LiquidityLevelProjectionV1 level, List<string> errors)
    {
        if (candle is null)
        {
            errors.Add($"{path} is required.");
            return;
        }
        if (candle.Close <= 0)
            errors.Add($"{path}.close must be positive.");
        if (candle.Key is null)
        {
            errors.Add($"{path}.key is required.");
            return;
        }

        var key = candle.Key;
        Required(key.Exchange, $"{path}.key.exchange", errors);
        Required(key.MarketType, $"{path}.key.marketType", errors);
        Required(key.Symbol, $"{path}.key.symbol", errors);
        Required(key.Timeframe, $"{path}.key.timeframe", errors);
        Utc(key.OpenTimeUtc, $"{path}.key.openTimeUtc", errors);
        if (!string.Equals(key.Exchange, level.Exchange, StringComparison.Ordinal))
            errors.Add($"{path}.key.exchange must match the level exchange.");
        if (!string.Equals(key.MarketType, level.MarketType, StringComparison.Ordinal))
            errors.Add($"{path}.key.marketType must match the level marketType.");
        if (!string.Equals(key.Symbol, level.Symbol, StringComparison.Ordinal))
            errors.Add($"{path}.key.symbol must match the level symbol.");
        if (!string.Equals(key.Timeframe, level.SourceTimeframe, StringComparison.Ordinal))
            errors.Add($"{path}.key.timeframe must match sourceTimeframe.");
    }

    /// <summary>
    /// Dispatch is by runtime type, and a case also matches derived types. Any other geometry
    /// subtype falls to the default case and is reported as unsupported.
    /// </summary>
    private static void ValidateGeometry(LiquidityGeometryV1 geometry, string path, List<string> errors)
    {
        switch (geometry)
        {
            case null:
                errors.Add($"{path} is required.");
                break;
            case HorizontalLiquidityGeometryV1 horizontal:
                if (horizontal.Price <= 0)
                    errors.Add($"{path}.price must be positive.");
                break;
            case SegmentLiquidityGeometryV1 segment:
                Utc(segment.T1Utc, $"{path}.t1Utc", errors);
                Utc(segment.T2Utc, $"{path}.t2Utc", errors);
                // A segment must run forward in time with both prices positive. Equal t1 and t2
                // fail.
                if (segment.T2Utc <= segment.T1Utc)
                    errors.Add($"{path}.t2Utc must be later than t1Utc.");
                if (segment.P1 <= 0 || segment.P2 <= 0)
                    errors.Add($"{path}.p1 and p2 must be positive.");
                break;
            default:
                errors.Add($"{path} uses an unsupported geometry type.");
                break;
        }
    }

    private static void ValidateStyle(LiquidityLineStyleV1 style, string path, List<string> errors)
    {
        if (style is null)
        {
            errors.Add($"{path} is required.");
            return;
        }
        CssColor(style.LineColor, $"{path}.lineColor", errors);
        // Line width must be between 1 and 8 inclusive. 0 and 9 fail, while 1 and 8 pass.
        if (style.LineWidth is < 1 or > 8)
            errors.Add($"{path}.lineWidth must be between 1 and 8.");
        Required(style.SourceTimeframeLabel, $"{path}.sourceTimeframeLabel", errors);
        Required(style.LineLabel, $"{path}.lineLabel", errors);
    }

    private static void ValidateOriginBox(LiquidityOriginBoxV1 box, string path, List<string> errors)
    {
        if (box is null)
        {
            errors.Add($"{path} is required.");
            return;
        }
        CssColor(box.FillColor, $"{path}.fillColor", errors);
        Utc(box.StartTimeUtc, $"{path}.startTimeUtc", errors);
        Utc(box.EndTimeUtc, $"{path}.endTimeUtc", errors);
        if (box.EndTimeUtc <= box.StartTimeUtc)
            errors.Add($"{path}.endTimeUtc must be later than startTimeUtc.");
        // One message covers both price rules. For example, top 100 with bottom 100 fails, as does
        // bottom 0 with top 5.
        if (box.TopPrice <= box.BottomPrice || box.BottomPrice <= 0)
            errors.Add($"{path} requires topPrice > bottomPrice > 0.");
    }

    /// <summary>
    /// Only text presence is checked. The tooltip's content is not compared to the level's
    /// timestamps or prices.
    /// </summary>
    private static void ValidateTooltip(LiquidityTooltipV1 tooltip, string path, List<string> errors)
    {
        if (tooltip is null)
        {
            errors.Add($"{path} is required.");
            return;
        }
        Required(tooltip.Title, $"{path}.title", errors);
        Required(tooltip.SourceTimeframeText, $"{path}.sourceTimeframeText", errors);
        Required(tooltip.PivotTimeText, $"{path}.pivotTimeText", errors);
        Required(tooltip.ConfirmationTimeText, $"{path}.confirmationTimeText", errors);
        Required(tooltip.FirstCloseText, $"{path}.firstCloseText", errors);
        Required(tooltip.SecondCloseText, $"{path}.secondCloseText", errors);
        Required(tooltip.StateText, $"{path}.stateText", errors);
        Required(tooltip.AlgorithmVersionText, $"{path}.algorithmVersionText", errors);
    }

    private static void ValidateTimeline(
        IReadOnlyList<LiquidityTimelineEventV1> timeline,
        IReadOnlyList<LiquidityLevelProjectionV1> levels,
        DateTimeOffset asOfUtc,
        List<string> errors)
    {
        var eventIds = new HashSet<string>(StringComparer.Ordinal);
        // Built from the levels as given, including entries that failed validation, so a timeline
        // event can reference a level that has its own errors.
        var levelIds = new HashSet<string>(levels.Select(level => level?.LevelId!), StringComparer.Ordinal);
        long? previousSequence = null;
        DateTimeOffset? previousAt = null;
        for (var index = 0; index < timeline.Count; index++)
        {
            var evt = timeline[index];
            var path = $"timeline[{index}]";
            if (evt is null)
            {
                errors.Add($"{path} is required.");
                continue;
            }
            if (evt.Sequence < 1)
                errors.Add($"{path}.sequence must be positive.");
            // The baseline is updated even after a failure, so each sequence is compared only with
            // its immediate predecessor. For sequences 1, 5, 3, 4, index 2 fails (3 <= 5) and
            // index 3 passes (4 > 3).
            if (previousSequence is { } sequence && evt.Sequence <= sequence)
                errors.Add($"{path}.sequence must be strictly increasing.");
            previousSequence = evt.Sequence;

            Required(evt.EventId, $"{path}.eventId", errors);
            if (!string.IsNullOrWhiteSpace(evt.EventId) && !eventIds.Add(evt.EventId))
                errors.Add($"{path}.eventId duplicates '{evt.EventId}'.");
            Required(evt.LevelId, $"{path}.levelId", errors);
            if (!string.IsNullOrWhiteSpace(evt.LevelId) && !levelIds.Contains(evt.LevelId))
                errors.Add($"{path}.levelId does not exist in levels.");
            Required(evt.EventType, $"{path}.eventType", errors);
            Required(evt.Label, $"{path}.label", errors);
            Required(evt.EvidenceSummary, $"{path}.evidenceSummary", errors);
            Required(evt.PolicyId, $"{path}.policyId", errors);
            Required(evt.PolicyVersion, $"{path}.policyVersion", errors);
            Utc(evt.OccurredAtUtc, $"{path}.occurredAtUtc", errors);
            // Event times may repeat but may not go backwards, unlike sequences, which must
            // strictly increase.
            if (previousAt is { } previous && evt.OccurredAtUtc < previous)
                errors.Add($"{path}.occurredAtUtc cannot precede the prior event.");
            if (evt.OccurredAtUtc > asOfUtc)
                errors.Add($"{path}.occurredAtUtc cannot be after asOfUtc.");
            previousAt = evt.OccurredAtUtc;
        }
    }

    /// <summary>
    /// Deduplicates and sorts ordinally, so messages come out alphabetically, not in the order
    /// checks ran. Identical messages from separate checks collapse into one.
    /// </summary>
    private static LiquidityReplayProjectionValidationResult Result(List<string> errors) =>
        new(errors.Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray());

    private static void Required(string? value, string path, List<string> errors)
    {
        if (string.IsNullOrWhiteSpace(value))
            errors.Add($"{path} is required.");
    }

    private static void RejectBlankValues(IEnumerable<string> values, string path, List<string> errors)
    {
        if (values.Any(string.IsNullOrWhiteSpace))
            errors.Add($"{path} cannot contain blank values.");
    }

    /// <summary>
    /// Only the offset is checked. A value for the same instant written with +02:00 is rejected
    /// even though it could be converted.
    /// </summary>
    private static void Utc(DateTimeOffset value, string path, List<string> errors)
    {
        if (value.Offset != TimeSpan.Zero)
            errors.Add($"{path} must use UTC offset zero.");
    }

    private static void OptionalUtc(DateTimeOffset? value, string path, List<string> errors)
    {
        if (value is not null)
            Utc(value.Value, path, errors);
    }

    /// <summary>
    /// Accepts "#" followed by 6 or 8 ASCII hex digits in either case. "#1A2B3C" and "#1a2b3cff"
    /// pass, while "#12345" and "1A2B3C4" fail. A blank value gets only the required message.
    /// </summary>
    private static void CssColor(string? value, string path, List<string> errors)
    {
        Required(value, path, errors);
        if (string.IsNullOrWhiteSpace(value))
            return;
        var valid = value.Length is 7 or 9 &&
            value[0] == '#' &&
            value.AsSpan(1).ToArray().All(char.IsAsciiHexDigit);
        if (!valid)
            errors.Add($"{path} must be #RRGGBB or #RRGGBBAA.");
    }

    /// <summary>
    /// Returns the largest of the two required times and any non-null optional times. Null entries
    /// are ignored, so Latest(10:00, 11:00, null, 12:00) returns 12:00.
    /// </summary>
    private static DateTimeOffset Latest(DateTimeOffset first, DateTimeOffset second, params DateTimeOffset?[] remaining)
    {
        var result = first > second ? first : second;
        foreach (var value in remaining)
        {
            if (value is { } timestamp && timestamp > result)
                result = timestamp;
        }
        return result;
    }
}
