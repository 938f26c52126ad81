/*
 * Turns one detection snapshot into a validated replay projection for a live chart viewer. Create
 * keeps the newest levels for each source timeframe and maps each through MapLevel into line,
 * origin-box and tooltip data. It keeps only timeline events that belong to those levels and adds
 * pivot markers from confirmed and pending swings through MapPivots. Tooltip lines and the
 * BuildNarrativeFa text only read evidence already stored on each level, showing times in a
 * caller-given zone and prices in invariant culture. The only instance state is an optional
 * style-override list, which every MapLevel call reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Validation;

namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;

/// <summary>
/// هر طبیعتِ viewer را از یک snapshot پایدارِ sealed می‌سازد. هیچ محاسبهٔ گپ یا معناشناسی جریان پنهان تکرار نمی‌شود.
/// </summary>
public sealed class LiquidityLiveProjectionFactoryV1
{
    /// <summary>
    /// Passed to TimeframeStyleV1.For for every level; it stays null when the parameterless
    /// constructor is used.
    /// </summary>
    private readonly IReadOnlyList<TimeframeStyleV1> _styleOverrides;

    public LiquidityLiveProjectionFactoryV1()
    {
    }

    /// <summary>
    /// Stores the given list reference as is, and Create reads it on every call.
    /// </summary>
    public LiquidityLiveProjectionFactoryV1(IReadOnlyList<TimeframeStyleV1> styleOverrides)
    {
        _styleOverrides = styleOverrides;
    }

    /// <summary>
    /// Checks arguments, selects levels, builds the projection, then validates it. ModuleStatus is
    /// always Ready and MissingPolicyIds always empty on this path.
    /// </summary>
    public LiquidityReplayProjectionV1 Create(
        LiquidityMssGapDetectionSnapshotV1 snapshot,
        int maxLevelsPerSourceTimeframe = 12,
        TimeZoneInfo displayZone = null,
        string zoneLabelFa = "UTC",
        string zoneAbbrEn = "UTC",
        bool liquidityOnly = false)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        // A cap below one is rejected, so every source timeframe that has levels keeps at least
        // one.
        if (maxLevelsPerSourceTimeframe < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(maxLevelsPerSourceTimeframe));
        }

        // A null zone means UTC display. zoneLabelFa and zoneAbbrEn are only printed and are never
        // checked against this zone, so callers must pass matching labels; the "UTC" defaults
        // match this fallback.
        displayZone ??= TimeZoneInfo.Utc;

        // Grouping uses ordinal comparison, so "1h" and "1H" form separate groups. Each group
        // keeps its newest N by ConfirmedAtUtc, with ties going to the higher LevelId, and the
        // result is then re-sorted oldest first. Example: with cap 12, 20 levels on "15m" and 5 on
        // "4h" give the 12 newest 15m levels plus all 5 4h levels, 17 in total.
        LiquidityLevelDetectionV1[] selectedLevels = snapshot.Levels
            .GroupBy(level => level.SourceTimeframe, StringComparer.Ordinal)
            .SelectMany(group => group
                .OrderByDescending(level => level.ConfirmedAtUtc)
                .ThenByDescending(level => level.LevelId)
                .Take(maxLevelsPerSourceTimeframe))
            .OrderBy(level => level.ConfirmedAtUtc)
            .ThenBy(level => level.LevelId)
            .ToArray();

        // Timeline events are kept only for these ids, so events of levels dropped by the cap
        // never reach the projection.
        HashSet<Guid> selectedIds = selectedLevels.Select(level => level.LevelId).ToHashSet();

        // ReplayId uses only exchange, market type and symbol, so every live projection of one
        // market gets the same id whatever its AsOfUtc. Timeline events are ordered by Sequence,
        // not by occurrence time.
        var projection = new LiquidityReplayProjectionV1
        {
            ContractVersion = "liquidity-replay-projection/v1",
            ReplayId = $"live:{snapshot.Exchange}:{snapshot.MarketType}:{snapshot.Symbol}",
            AlgorithmVersion = snapshot.AlgorithmVersion,
            Exchange = snapshot.Exchange,
            MarketType = snapshot.MarketType,
            Symbol = snapshot.Symbol,
            PolicyVersions = snapshot.PolicyVersions,
            AsOfUtc = snapshot.AsOfUtc,
            ModuleStatus = LiquidityModuleStatusV1.Ready,
            MissingPolicyIds = Array.Empty<string>(),
            Levels = selectedLevels
                .Select(level => MapLevel(snapshot, level, displayZone, zoneLabelFa, zoneAbbrEn, liquidityOnly, _styleOverrides))
                .ToArray(),
            Timeline = snapshot.Timeline
                .Where(item => selectedIds.Contains(item.LevelId))
                .OrderBy(item => item.Sequence)
                .Select(MapEvent)
                .ToArray(),
            Pivots = MapPivots(snapshot)
        };

        // Nothing is returned unless the finished projection passes validation; a failure surfaces
        // as the validator's exception.
        LiquidityReplayProjectionValidator.ValidateAndThrow(projection);
        return projection;
    }

    /// <summary>
    /// Line colour comes from the timeframe style for the pivot side. Box colour and box label are
    /// fixed per side: High versus any other pivot type.
    /// </summary>
    private static LiquidityLevelProjectionV1 MapLevel(
        LiquidityMssGapDetectionSnapshotV1 snapshot,
        LiquidityLevelDetectionV1 level,
        TimeZoneInfo displayZone,
        string zoneLabelFa,
        string zoneAbbrEn,
        bool liquidityOnly,
        IReadOnlyList<TimeframeStyleV1> styleOverrides)
    {
        // Any status other than Active counts as mitigated here, which drives the MITIGATED title.
        bool mitigated = level.Status != LiquidityLevelStatusV1.Active;
        bool isHigh = level.PivotType == LiquidityPivotTypeV1.High;
        TimeframeStyleV1 style = TimeframeStyleV1.For(level.SourceTimeframe, styleOverrides);
        string lineColor = isHigh ? style.HighPivotColor : style.LowPivotColor;
        string linePattern = "Dashed";
        string statusText = mitigated ? "MITIGATED" : "ACTIVE";
        string title = string.Concat("LMG • ", level.SourceTimeframe, " • ", statusText);
        string boxColor = isHigh ? "#FF1744" : "#00C853";
        string boxLabel = isHigh ? "LMG HIGH" : "LMG LOW";
        // Shows the scenario state when one exists and otherwise falls back to the plain level
        // status.
        string stateText = level.ScenarioState?.ToString() ?? level.Status.ToString();

        // Optional lines are null, not empty, when their evidence or mitigation time is missing.
        // The MSS line has two forms: without a broken swing price it prints the engulfed candle's
        // high/low; with one it compares the confirmation close to that swing. Tooltip times use
        // DisplayTime, with seconds.
        var tooltip = new LiquidityTooltipV1
        {
            Title = title,
            SourceTimeframeText = "Source TF: " + level.SourceTimeframe,
            PivotTimeText = $"Pivot {zoneAbbrEn}: {DisplayTime(level.PivotTimeUtc, displayZone)}",
            ConfirmationTimeText = $"Confirmed {zoneAbbrEn}: {DisplayTime(level.ConfirmedAtUtc, displayZone)}",
            FirstCloseText = "Close 1: " + Price(level.FirstOriginCandle.Close),
            SecondCloseText = "Close 2: " + Price(level.SecondOriginCandle.Close),
            StateText = "State: " + stateText,
            AlgorithmVersionText = "Algorithm: " + snapshot.AlgorithmVersion,
            MitigationTimeText = level.MitigatedAtUtc.HasValue
                ? $"Mitigated {zoneAbbrEn}: {DisplayTime(level.MitigatedAtUtc.Value, displayZone)}"
                : null,
            MssConfirmationText = level.MssEvidence is null
                ? null
                : !level.MssEvidence.BrokenSwingPrice.HasValue
                    ? $"MSS {zoneAbbrEn}: {DisplayTime(level.MssEvidence.ConfirmationCandle.CloseTimeUtc, displayZone)} • sweep+engulf prev H/L {Price(level.MssEvidence.EngulfedCandle.High)}/{Price(level.MssEvidence.EngulfedCandle.Low)} • close {Price(level.MssEvidence.ConfirmationCandle.Close)}"
                    : $"MSS {zoneAbbrEn}: {DisplayTime(level.MssEvidence.ConfirmationCandle.CloseTimeUtc, displayZone)} • sweep+engulf close {Price(level.MssEvidence.ConfirmationCandle.Close)} vs swing {Price(level.MssEvidence.BrokenSwingPrice.Value)}",
            GapDetectionText = level.GapEvidence is not null
                ? $"Gap {zoneAbbrEn}: {DisplayTime(level.GapEvidence.ThirdCandle.CloseTimeUtc, displayZone)} • {Price(level.GapEvidence.LowerPrice)}–{Price(level.GapEvidence.UpperPrice)}"
                : null,
            NarrativeFa = BuildNarrativeFa(level, displayZone, zoneLabelFa, liquidityOnly)
        };

        // Guids become "D" strings, hyphenated with no braces. Direction is copied only when the
        // level has a scenario id and is otherwise null.
        return new LiquidityLevelProjectionV1
        {
            LevelId = level.LevelId.ToString("D"),
            ScenarioId = level.ScenarioId?.ToString("D"),
            Direction = level.ScenarioId.HasValue ? level.Direction : null,
            ScenarioState = level.ScenarioState,
            Exchange = snapshot.Exchange,
            MarketType = snapshot.MarketType,
            Symbol = snapshot.Symbol,
            SourceTimeframe = level.SourceTimeframe,
            GapTimeframe = level.GapTimeframe,
            PivotType = level.PivotType,
            Status = level.Status,
            PivotTimeUtc = level.PivotTimeUtc,
            ConfirmedAtUtc = level.ConfirmedAtUtc,
            MitigatedAtUtc = level.MitigatedAtUtc,
            MssConfirmedAtUtc = level.MssConfirmedAtUtc,
            GapDetectedAtUtc = level.GapDetectedAtUtc,
            FirstOriginCandle = level.FirstOriginCandle,
            SecondOriginCandle = level.SecondOriginCandle,
            Geometry = new HorizontalLiquidityGeometryV1 { Price = level.LevelPrice },
            Style = new LiquidityLineStyleV1
            {
                LineColor = lineColor,
                LineWidth = style.LineWidth,
                SourceTimeframeLabel = level.SourceTimeframe,
                LineLabel = style.ShortLabel,
                LinePattern = linePattern,
                DashPattern = style.DashPattern,
                BadgeText = "LMG"
            },
            OriginBox = new LiquidityOriginBoxV1
            {
                FillColor = boxColor,
                StartTimeUtc = level.OriginBoxStartTimeUtc,
                EndTimeUtc = level.OriginBoxEndTimeUtc,
                TopPrice = level.OriginBoxTopPrice,
                BottomPrice = level.OriginBoxBottomPrice,
                Label = boxLabel
            },
            Tooltip = tooltip,
            MissingDecisions = Array.Empty<string>()
        };
    }

    /// <summary>
    /// Builds newline-joined lines. In liquidityOnly mode it gives two steps, construction and
    /// touch. Otherwise it gives four steps (liquidity, touch, MSS, gap) plus a final state line
    /// from StateFa. A High pivot picks the short/buy-side wording, and every other pivot type
    /// picks long/sell-side.
    /// </summary>
    private static string BuildNarrativeFa(LiquidityLevelDetectionV1 level, TimeZoneInfo displayZone, string zoneLabelFa, bool liquidityOnly)
    {
        bool isHigh = level.PivotType == LiquidityPivotTypeV1.High;
        string pivotWord = isHigh ? "سقف" : "کف";
        string scenarioDirection = isHigh ? "نزولی (Short)" : "صعودی (Long)";
        string liquiditySide = isHigh ? "نقدینگیِ خرید (buy-side)" : "نقدینگیِ فروش (sell-side)";

        // This mode leaves out the MSS and gap steps even when that evidence exists on the level.
        if (liquidityOnly)
        {
            var liquidityLines = new List<string>
            {
                "📊 خطِ نقدینگی — همهٔ زمان\u200Cها به\u200Cوقتِ " + zoneLabelFa + ":",
                $"۱) ساخت: روی تایم\u200Cفریمِ {level.SourceTimeframe} یک پیوتِ {pivotWord} در {ShortDisplayTime(level.PivotTimeUtc, displayZone)} تأیید شد؛ خط روی مرزِ بدنهٔ دو کندلِ مادر در قیمتِ {Price(level.LevelPrice)} کشیده شد — {liquiditySide}."
            };
            liquidityLines.Add(level.MitigatedAtUtc.HasValue
                ? "۲) لمس: قیمت در " + ShortDisplayTime(level.MitigatedAtUtc.Value, displayZone) + " با شدو این خط را لمس کرد ⇒ خط فقط تا همان\u200Cجا رسم و کم\u200Cرنگ می\u200Cشود."
                : "۲) لمس: هنوز لمس نشده — خط زنده است و رو به جلو ادامه دارد.");
            return string.Join("\n", liquidityLines);
        }

        var lines = new List<string>
        {
            "📊 چطور این LMG ساخته شد (نقدینگی ← MSS ← گپ) — همهٔ زمان\u200Cها به\u200Cوقتِ " + zoneLabelFa + ":",
            $"۱) نقدینگی: روی تایم\u200Cفریمِ {level.SourceTimeframe} یک پیوتِ {pivotWord} در {ShortDisplayTime(level.PivotTimeUtc, displayZone)} تأیید شد؛ خطِ نقدینگی روی مرزِ بدنهٔ دو کندلِ مادر در قیمتِ {Price(level.LevelPrice)} کشیده شد."
        };

        lines.Add(level.MitigatedAtUtc.HasValue
            ? $"۲) لمس: قیمت در {ShortDisplayTime(level.MitigatedAtUtc.Value, displayZone)} با شدو این خط را جارو کرد ⇒ سناریوی {scenarioDirection} آغاز شد."
            : "۲) لمس: هنوز قیمت این خط را لمس نکرده — خطِ نقدینگیِ «فعال»، منتظرِ برخوردِ قیمت.");

        // Stored MSS evidence wins. Without it, a non-Active (touched) level says it awaits an
        // engulfing candle, and an Active one says a touch must come first.
        if (level.MssEvidence is not null)
        {
            MssEvidenceV1 mss = level.MssEvidence;
            lines.Add($"۳) شکستِ ساختار (MSS): همان کندلِ لمس، بازهٔ های/لوی کندلِ قبل ({Price(mss.EngulfedCandle.High)}/{Price(mss.EngulfedCandle.Low)}) را کامل بلعید و {(isHigh ? "قرمز" : "سبز")} بست ({Price(mss.ConfirmationCandle.Close)}) ⇒ در {ShortDisplayTime(mss.ConfirmationCandle.CloseTimeUtc, displayZone)} تأیید شد.");
        }
        else if (level.Status != LiquidityLevelStatusV1.Active)
        {
            lines.Add("۳) شکستِ ساختار (MSS): هنوز ساخته نشده — منتظرِ کندلِ لمسی که کلِ بازهٔ کندلِ قبل را انگالف کند و هم\u200Cجهتِ سناریو ببندد.");
        }
        else
        {
            lines.Add("۳) شکستِ ساختار (MSS): هنوز نوبتش نرسیده (اول باید لمس شود).");
        }

        // Stored gap evidence wins. Without it, only the two gap-waiting scenario states report
        // that MSS is confirmed and a gap is awaited; every other state says the gap stage is not
        // reached.
        if (level.GapEvidence is not null)
        {
            lines.Add($"۴) گپ: یک گپِ سه\u200Cکندلی (FVG) داخلِ کندلِ MSS بین {Price(level.GapEvidence.LowerPrice)} تا {Price(level.GapEvidence.UpperPrice)} پیدا شد ⇒ کاندیدِ کامل.");
        }
        else if (level.ScenarioState is LiquidityScenarioStateV1.WaitingForLowerTimeframeGap or LiquidityScenarioStateV1.WaitingForGap)
        {
            lines.Add("۴) گپ: MSS تأیید شده ولی گپِ FVG داخل/اطرافِ همان کندلِ MSS هنوز پیدا نشده — منتظرِ گپ.");
        }
        else
        {
            lines.Add("۴) گپ: هنوز به مرحلهٔ گپ نرسیده.");
        }

        lines.Add("وضعیتِ فعلی: " + StateFa(level));
        return string.Join("\n", lines);
    }

    /// <summary>
    /// A null or unlisted scenario state falls back on level status, where Active reads as
    /// untouched and anything else as touched.
    /// </summary>
    private static string StateFa(LiquidityLevelDetectionV1 level)
    {
        return level.ScenarioState switch
        {
            LiquidityScenarioStateV1.WaitingForMss => "لمس\u200Cشده، منتظرِ MSS",
            LiquidityScenarioStateV1.WaitingForLowerTimeframeGap or LiquidityScenarioStateV1.WaitingForGap => "MSS تأیید، منتظرِ گپ",
            LiquidityScenarioStateV1.CandidateReady => "کاندیدِ کامل (نقدینگی+MSS+گپ)",
            LiquidityScenarioStateV1.Invalidated => "باطل\u200Cشده",
            LiquidityScenarioStateV1.Expired => "منقضی",
            _ => level.Status == LiquidityLevelStatusV1.Active ? "فعال (لمس\u200Cنشده)" : "لمس\u200Cشده"
        };
    }

    /// <summary>
    /// Converts to UTC, then to the zone, at minute precision with invariant digits. Example: 09:30
    /// UTC in a UTC+03:30 zone prints 13:00.
    /// </summary>
    private static string ShortDisplayTime(DateTimeOffset value, TimeZoneInfo zone)
    {
        return TimeZoneInfo.ConvertTime(value.ToUniversalTime(), zone).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Confirmed swings come first, then pending ones. Each marker is flagged when any level shares
    /// its timeframe, pivot time and pivot type.
    /// </summary>
    private static LiquidityPivotMarkerV1[] MapPivots(LiquidityMssGapDetectionSnapshotV1 snapshot)
    {
        // With no swings of either kind, the level key set is never built.
        if (snapshot.Swings.Count == 0 && snapshot.PendingSwings.Count == 0)
        {
            return Array.Empty<LiquidityPivotMarkerV1>();
        }

        // Keys come from every snapshot level, not only the capped selection, so a marker can be
        // flagged for a level the projection does not show. Tuple equality compares strings
        // ordinally and compares DateTimeOffset by instant, so equal moments in different offsets
        // match.
        HashSet<(string Timeframe, DateTimeOffset PivotTimeUtc, LiquidityPivotTypeV1 PivotType)> levelPivots = snapshot.Levels
            .Select(level => (level.SourceTimeframe, level.PivotTimeUtc, level.PivotType))
            .ToHashSet();

        IEnumerable<LiquidityPivotMarkerV1> confirmed = snapshot.Swings.Select(swing => new LiquidityPivotMarkerV1
        {
            Timeframe = swing.Timeframe,
            PivotType = swing.PivotType,
            PivotTimeUtc = swing.PivotTimeUtc,
            Price = swing.Price,
            ProducedLevel = levelPivots.Contains((swing.Timeframe, swing.PivotTimeUtc, swing.PivotType))
        });

        IEnumerable<LiquidityPivotMarkerV1> pending = snapshot.PendingSwings.Select(swing => new LiquidityPivotMarkerV1
        {
            Timeframe = swing.Timeframe,
            PivotType = swing.PivotType,
            PivotTimeUtc = swing.PivotTimeUtc,
            Price = swing.Price,
            ProducedLevel = levelPivots.Contains((swing.Timeframe, swing.PivotTimeUtc, swing.PivotType)),
            IsPending = true
        });

        // IsPending is set only on pending markers and keeps its default on confirmed ones.
        return confirmed.Concat(pending).ToArray();
    }

    /// <summary>
    /// Copies one event one-to-one, reusing EventType as the label and formatting guids as "D"
    /// strings.
    /// </summary>
    private static LiquidityTimelineEventV1 MapEvent(LiquidityDetectionEventV1 item)
    {
        return new LiquidityTimelineEventV1
        {
            Sequence = item.Sequence,
            EventId = item.EventId.ToString("D"),
            LevelId = item.LevelId.ToString("D"),
            ScenarioId = item.ScenarioId?.ToString("D"),
            EventType = item.EventType,
            OccurredAtUtc = item.OccurredAtUtc,
            Label = item.EventType,
            EvidenceSummary = item.EvidenceSummary,
            PolicyId = item.PolicyId,
            PolicyVersion = item.PolicyVersion
        };
    }

    /// <summary>
    /// Same conversion as ShortDisplayTime but with seconds.
    /// </summary>
    private static string DisplayTime(DateTimeOffset value, TimeZoneInfo zone)
    {
        // Tooltips use this seconds-precision form, while the narrative uses the minute form.
        return TimeZoneInfo.ConvertTime(value.ToUniversalTime(), zone).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Invariant culture keeps "." as the decimal separator whatever the thread culture. Decimal
    /// keeps its scale, so 1.50m prints "1.50".
    /// </summary>
    private static string Price(decimal value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
