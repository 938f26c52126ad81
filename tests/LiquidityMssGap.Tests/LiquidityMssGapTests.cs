/*
 * Tests the liquidity, MSS and gap module on one fixed BTCUSDT scenario built from closed 4H and
 * 1H candles. Only a 4H high level forms at 104. The 12:00 4H candle sweeps it, engulfs the candle
 * before it and closes red, confirming a short MSS, and the 1H candles inside it leave a bearish
 * gap. The detector's snapshot feeds the projection engine and factory, whose output the JSON
 * serializer and validator check. The remaining facts each test one policy alone: wick touch,
 * engulf, the three-candle gap, timeframe mapping, feature-flag safety and styles.
 */
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Application;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Configuration;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Detection;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Domain;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Policies;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Presentation;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Serialization;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Validation;
using Xunit;

namespace LiquidityMssGap.Tests;

public class LiquidityMssGapTests
{
    /// <summary>
    /// Midnight UTC on 1 January 2024; every candle's open time is counted in hours from here.
    /// </summary>
    static readonly DateTimeOffset T0 = new(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// A tick size of 0.5 for the detector.
    /// </summary>
    static readonly LiquidityMssGapDetectorOptionsV1 Options = new() { Exchange = "X", MarketType = "spot", Symbol = "BTCUSDT", TickSize = 0.5m };

    /// <summary>
    /// A candle closes four hours after it opens when tf is "4H" and one hour after otherwise.
    /// </summary>
    static ClosedCandleV1 C(string tf, int openHour, decimal o, decimal h, decimal l, decimal c)
    {
        var open = T0.AddHours(openHour);
        return new()
        {
            Key = new() { Exchange = "X", MarketType = "spot", Symbol = "BTCUSDT", Timeframe = tf, OpenTimeUtc = open },
            CloseTimeUtc = open.AddHours(tf == "4H" ? 4 : 1), Open = o, High = h, Low = l, Close = c, Volume = 1
        };
    }

    // 4H: green/red pair builds a High level at 104; the 12:00 candle sweeps it, engulfs the prior
    // candle and closes red (MSS); 1H candles inside it leave a bearish three-candle gap 99..101.
    static readonly ClosedCandleV1 Mss = C("4H", 12, 102, 105, 95, 96);
    /// <summary>
    /// The array is not in time order, and the detector facts still pass on it, so ProcessBatch
    /// does not need sorted input. The 1H 12:00 low of 101 and the 1H 14:00 high of 99 leave the
    /// gap 99..101 around the 13:00 middle candle.
    /// </summary>
    static ClosedCandleV1[] Candles() =>
    [
        C("1H", 15, 96, 96.5m, 95.5m, 96), Mss, C("1H", 14, 97.5m, 99, 95, 96), C("1H", 13, 101.5m, 101.8m, 97, 97.5m),
        C("4H", 0, 100, 105, 99, 104), C("4H", 4, 104, 106, 101, 102), C("4H", 8, 102, 103, 100, 101), C("1H", 12, 102, 105, 101, 101.5m)
    ];

    [Fact]
    public void Detector_finds_level_sweep_mss_and_gap()
    {
        var detector = new LiquidityMssGapDetectorV1(Options);
        var result = detector.ProcessBatch(Candles());
        var level = Assert.Single(result.Snapshot.Levels);
        Assert.Equal(("4H", "1H", 104m, LiquidityPivotTypeV1.High), (level.SourceTimeframe, level.GapTimeframe, level.LevelPrice, level.PivotType));
        Assert.Equal((LiquidityLevelStatusV1.Mitigated, LiquidityScenarioStateV1.CandidateReady, LiquidityScenarioDirectionV1.Short),
            (level.Status, level.ScenarioState, level.Direction));
        Assert.Equal(Mss, level.MitigatingCandle);
        Assert.Equal(Mss, level.MssEvidence!.ConfirmationCandle);
        // The gap comes from the 1H timeframe that the mapping assigns to a 4H level.
        Assert.Equal((99m, 101m, "1H"), (level.GapEvidence!.LowerPrice, level.GapEvidence.UpperPrice, level.GapEvidence.MiddleCandle.Key.Timeframe));
        // The events come in order: the level forms, is mitigated, MSS confirms, the gap appears
        // and the candidate is ready.
        Assert.Equal(["LiquidityLevelCreated", "LiquidityLevelMitigated", "MssConfirmed", "GapDetected", "CandidateReady"],
            result.NewEvents.Select(e => e.EventType));

        // Feeding the same candle again is flagged as a duplicate and raises no events.
        var again = detector.ProcessClosedCandle(Mss);
        Assert.True(again.WasDuplicate);
        Assert.Empty(again.NewEvents);
        // The same key with a different close is conflicting data and throws.
        Assert.Throws<InvalidDataException>(() => detector.ProcessClosedCandle(Mss with { Close = 97 }));
        // 16:00 is the MSS candle's close (12:00 + 4 h).
        Assert.Equal(T0.AddHours(16), detector.GetSnapshot().AsOfUtc);
    }

    [Fact]
    public void Engine_projects_batch_and_current_state()
    {
        var engine = new LiquidityMssGapLiveProjectionEngineV1(Options);
        var projection = engine.ProcessBatch(Candles());
        var level = Assert.Single(projection.Levels);
        Assert.Equal(LiquidityModuleStatusV1.Ready, projection.ModuleStatus);
        Assert.Equal(LiquidityScenarioStateV1.CandidateReady, level.ScenarioState);
        Assert.Equal(104m, Assert.IsType<HorizontalLiquidityGeometryV1>(level.Geometry).Price);
        // One timeline entry for each of the five events.
        Assert.Equal(5, projection.Timeline.Count);

        var zone = TimeZoneInfo.CreateCustomTimeZone("plus3", TimeSpan.FromHours(3), "plus3", "plus3");
        var shifted = engine.GetCurrentProjection(zone, "+3", "P3");
        // The pivot is the 04:00 UTC candle; in a UTC+3 zone it reads 07:00, with the given label.
        Assert.Equal("Pivot P3: 2024-01-01 07:00:00", shifted.Levels[0].Tooltip.PivotTimeText);
        Assert.Equal(5, engine.GetAuditSnapshot().Timeline.Count);
    }

    [Fact]
    public void Factory_creates_projection_from_snapshot()
    {
        var detector = new LiquidityMssGapDetectorV1(Options);
        var snapshot = detector.ProcessBatch(Candles()).Snapshot;
        // Builds a projection straight from the detector's snapshot, without the engine.
        var projection = new LiquidityLiveProjectionFactoryV1().Create(snapshot, 12, null, "UTC", "UTC", liquidityOnly: true);
        var level = projection.Levels[0];
        Assert.Equal("Mitigated UTC: 2024-01-01 16:00:00", level.Tooltip.MitigationTimeText);
        // 103/100 are the high and low of the 4H 08:00 candle that the MSS candle engulfs.
        Assert.StartsWith("MSS UTC: 2024-01-01 16:00:00 • sweep+engulf prev H/L 103/100", level.Tooltip.MssConfirmationText);
        Assert.Equal(3, level.Tooltip.NarrativeFa!.Split('\n').Length);
        // Event ids appear in the projection as GUID strings in "D" format, in timeline order.
        Assert.Equal(snapshot.Timeline.Select(e => e.EventId.ToString("D")), projection.Timeline.Select(e => e.EventId));
        // A second argument of 0 is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => new LiquidityLiveProjectionFactoryV1().Create(snapshot, 0));
    }

    [Fact]
    public void Json_round_trips_projection_and_session()
    {
        var engine = new LiquidityMssGapLiveProjectionEngineV1(Options);
        // The first batch holds only the candles closed by 12:00, before the MSS candle, giving an
        // earlier frame.
        var first = engine.ProcessBatch(Candles().Where(c => c.CloseTimeUtc <= T0.AddHours(12)));
        var second = engine.ProcessBatch(Candles());
        var json = LiquidityReplayProjectionJson.Serialize(second);
        Assert.Contains("\"kind\":\"horizontal\"", json);
        Assert.Contains("\"scenarioState\":\"CandidateReady\"", json);
        // Serialising, reading back and serialising again gives identical text.
        Assert.Equal(json, LiquidityReplayProjectionJson.Serialize(LiquidityReplayProjectionJson.DeserializeProjection(json)));

        // The frames are given newest first on purpose.
        var session = new LiquidityReplayProjectionSessionV1 { SessionContractVersion = LiquidityReplayContractV1.SessionContractVersion, SessionId = "s1", Frames = [second, first] };
        var sessionJson = LiquidityReplayProjectionJson.Serialize(session);
        var read = LiquidityReplayProjectionJson.DeserializeSession(sessionJson);
        // Reading the session back puts the frames in time order.
        Assert.Equal([first.AsOfUtc, second.AsOfUtc], read.Frames.Select(f => f.AsOfUtc));
        Assert.Equal(sessionJson, LiquidityReplayProjectionJson.Serialize(read));
        // An unknown property makes deserialisation throw.
        Assert.Throws<System.Text.Json.JsonException>(() => LiquidityReplayProjectionJson.DeserializeProjection(json.Insert(1, "\"extra\":1,")));
    }

    [Fact]
    public void Validator_rejects_invalid_projection()
    {
        var projection = new LiquidityMssGapLiveProjectionEngineV1(Options).ProcessBatch(Candles());

        // WaitingForGap without an MSS time, and an Unconfigured status with nothing named as
        // missing, each break a validator rule.
        var bad = projection with
        {
            ModuleStatus = LiquidityModuleStatusV1.Unconfigured,
            Levels = [projection.Levels[0] with { ScenarioState = LiquidityScenarioStateV1.WaitingForGap, MssConfirmedAtUtc = null, GapDetectedAtUtc = null }]
        };
        var result = LiquidityReplayProjectionValidator.Validate(bad);
        Assert.False(result.IsValid);
        Assert.Contains("levels[0].scenarioState WaitingForGap requires mssConfirmedAtUtc.", result.Errors);
        Assert.Contains("Unconfigured projection must name at least one missing policy or decision.", result.Errors);
        var ex = Assert.Throws<LiquidityReplayProjectionValidationException>(() => LiquidityReplayProjectionValidator.ValidateAndThrow(bad));
        // ValidateAndThrow carries the same error list that Validate returns.
        Assert.Equal(result.Errors, ex.Errors);
    }

    [Fact]
    public void FeatureFlags_report_safety_errors()
    {
        Assert.Empty(LiquidityMssGapFeatureFlags.Disabled.GetReleaseOneSafetyErrors());
        // Turning on alerts alone, with the default Enabled and ShadowMode, breaks three rules,
        // reported in this order.
        Assert.Equal(["AlertEnabled requires Enabled=true.", "AlertEnabled must remain false while ShadowMode=true.", "ExecutionAdapterEnabled must remain false in release one."],
            new LiquidityMssGapFeatureFlags { AlertEnabled = true, ExecutionAdapterEnabled = true }.GetReleaseOneSafetyErrors());
        // Alerts are allowed once Enabled is true and ShadowMode is false.
        Assert.Empty(new LiquidityMssGapFeatureFlags { Enabled = true, AlertEnabled = true, ShadowMode = false }.GetReleaseOneSafetyErrors());
    }

    [Fact]
    public void TimeframeStyle_picks_builtin_fallback_and_override()
    {
        Assert.Equal(TimeframeStyleV1.For("4H"), TimeframeStyleV1.For("15m"));   // an unknown timeframe takes the 4H style
        var custom = TimeframeStyleV1.For("1W") with { LineWidth = 8 };
        // A null entry in the override list is skipped, and the matching override is returned as
        // the same instance.
        Assert.Same(custom, TimeframeStyleV1.For("1W", [null!, custom]));
        Assert.Equal(TimeframeStyleV1.For("1H"), TimeframeStyleV1.For("1H", [custom]));   // an override names its own timeframe only
    }

    [Fact]
    public void WickTouch_is_inclusive()
    {
        var touch = new WickRangeTouchPolicyV1();
        // The touch includes both ends of the wick, 105 and 100; 105.5 lies just beyond the high.
        Assert.True(touch.IsTouched(105, C("1H", 0, 101, 105, 100, 104)));
        Assert.True(touch.IsTouched(100, C("1H", 0, 101, 105, 100, 104)));
        Assert.False(touch.IsTouched(105.5m, C("1H", 0, 101, 105, 100, 104)));
    }

    [Fact]
    public void Engulf_needs_strict_range_and_directional_close()
    {
        var mss = new SweepEngulfMssPolicyV1();
        var prev = C("1H", 0, 101, 105, 100, 104);
        // The previous range is 100..105. A 106 high and a 99 low engulf it strictly, and the
        // close of 100 below the open of 104 confirms Short.
        Assert.True(mss.IsConfirmed(LiquidityScenarioDirectionV1.Short, prev, C("1H", 1, 104, 106, 99, 100)));
        Assert.False(mss.IsConfirmed(LiquidityScenarioDirectionV1.Long, prev, C("1H", 1, 104, 106, 99, 100)));
        // A high equal to 105 is not a strict engulf.
        Assert.False(mss.IsConfirmed(LiquidityScenarioDirectionV1.Short, prev, C("1H", 1, 104, 105, 99, 100)));
        // Open and close both at 102 give no direction.
        Assert.False(mss.IsConfirmed(LiquidityScenarioDirectionV1.Short, prev, C("1H", 1, 102, 106, 99, 102)));
    }

    [Fact]
    public void ThreeCandleGap_follows_direction_and_minimum_tick()
    {
        var gap = new ThreeCandleDirectionalFvgPolicyV1();
        ClosedCandleV1 a = C("1H", 0, 100, 101, 99, 100.5m), b = C("1H", 1, 100.5m, 104, 100.5m, 103.5m), c = C("1H", 2, 103.5m, 104, 102, 103);
        var up = gap.Detect(LiquidityScenarioDirectionV1.Long, a, b, c, 1m);
        // a's high of 101 and c's low of 102 leave a one-point gap, which passes a minimum of 1
        // but not 1.5.
        Assert.Equal((101m, 102m), (up!.LowerPrice, up.UpperPrice));
        Assert.Null(gap.Detect(LiquidityScenarioDirectionV1.Long, a, b, c, 1.5m));
        Assert.Null(gap.Detect(LiquidityScenarioDirectionV1.Short, a, b, c, 0.5m));
        // Reversing the candles makes the same 101..102 gap a bearish one.
        var down = gap.Detect(LiquidityScenarioDirectionV1.Short, c, b, a, 1m);
        Assert.Equal((101m, 102m), (down!.LowerPrice, down.UpperPrice));
        // A minimum of zero is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => gap.Detect(LiquidityScenarioDirectionV1.Long, a, b, c, 0));
    }

    [Fact]
    public void Unapproved_timeframe_has_no_gap_step_and_is_rejected()
    {
        var mapping = new ApprovedTimeframeMappingPolicyV1();
        // 4H maps to 1H, 1D to 4H and 1W to 1D; 1H and 15m have no gap timeframe.
        Assert.Equal(["1H", "4H", "1D", null, null], new[] { "4H", "1D", "1W", "1H", "15m" }.Select(mapping.GetGapTimeframe));
        var detector = new LiquidityMssGapDetectorV1(Options);
        // A candle on an unapproved timeframe is rejected as invalid data.
        Assert.Throws<InvalidDataException>(() => detector.ProcessClosedCandle(C("15m", 0, 100, 101, 99, 100)));
    }
}
