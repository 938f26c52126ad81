/*
 * Detects a liquidity-reversal trade setup on a candle series and reports its progress as six
 * stages. Evaluate checks that there is enough data, derives the bar interval and the end of the
 * last candle, and takes confirmed swing points from TechnicalIndicators. It builds high and low
 * levels for the previous week, the previous day and the last finished kill zone, then adds any
 * external levels. Scan walks recent candles through a state machine held in a mutable Scenario: a
 * touch of a level against the trend, a structure shift with displacement and a fair value gap, a
 * return into that gap (alert), then a close beyond the alert candle (signal). A scenario that
 * times out or is invalidated is replaced by a fresh one carrying the failure reason, and Build
 * turns the remaining scenario into the result, withholding signals outside the kill zone.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>
/// موتور طیف کیل — چک‌لیست:
/// روند ← برخورد به سطحِ نقدینگی ← تغییرِ ساختار (CISD/MSS/MSS سقف و کف) + displacement + FVG
/// ← بازگشت به FVG (+ اعلام) ← کیل‌زون / پریمیوم-دیسکانت (اختیاری) ← سیگنال با SL پیشنهادی.
/// هشدار (Alert) پیش از تأییدِ نهایی اندیکاتور می‌دهد؛ تعیینِ جهت با کلوزِ شکستِ سویینگ‌های تأییدشده — بدون re-paint.
/// </summary>
public static class LiquidityReversalSetupEngine
{
    /// <summary>
    /// Titles of the six stages, indexed by stage number minus one; both Stages and Build rely on
    /// this order.
    /// </summary>
    private static readonly string[] StageTitles =
    {
        "تشخیصِ روند",
        "سطوحِ نقدینگی",
        "تغییرِ ساختار",
        "بازگشت به FVG",
        "کیل‌زون",
        "سیگنالِ نهایی"
    };

    /// <summary>حالتِ ستاپ در حافظه (برای واماندگی بین فریم‌ها).</summary>
    internal sealed class Scenario
    {
        /// <summary>
        /// Trend as seen when the level was touched; Evaluate overwrites it only while the scenario
        /// is still waiting for a touch.
        /// </summary>
        public MarketTrend Trend;
        /// <summary>
        /// True for a sell setup, which is sought in an uptrend (a buy in a downtrend); every
        /// direction-dependent check reads this flag.
        /// </summary>
        public bool IsShort;
        /// <summary>
        /// Times are in seconds: TouchTime is the touch candle's start, ShiftTime the start of the
        /// displacement group, and AlertTime the start of the candle that entered the gap.
        /// </summary>
        public long? TouchTime;
        public long? ShiftTime;
        public long? AlertTime;
        /// <summary>
        /// Stays set across repeated TryConfirm calls, because each call only ORs new evidence into
        /// it.
        /// </summary>
        public bool ExitedFvg;        // پس از هشدار، قیمت از FVG خارج شده
        /// <summary>
        /// Null until TryTouch assigns it; every reader checks the state first, so it is only
        /// dereferenced after a touch.
        /// </summary>
        public LiquidityLevel Level = null!;
        /// <summary>
        /// Gap bounds copied from FindFvgInside once a shift is accepted; for either direction Top
        /// is above Bottom.
        /// </summary>
        public decimal FvgTop;
        public decimal FvgBottom;
        /// <summary>
        /// Set only by TryConfirm: the end time of the confirming candle and its close.
        /// </summary>
        public long? SignalTime;
        public decimal? SignalPrice;
        /// <summary>
        /// Set by ApplyKillZone when the signal time falls outside an enabled kill zone; Build then
        /// withholds the signal.
        /// </summary>
        public bool KillZoneBlocked;
        /// <summary>
        /// Every new scenario starts waiting for a touch, and Scan dispatches on this value for
        /// each candle.
        /// </summary>
        public LiquidityReversalState State = LiquidityReversalState.WaitingForLiquidity;
        public string TrendText = string.Empty;
        /// <summary>
        /// Candle indexes, -1 until reached; the timeouts in Scan count bars from them, and
        /// TryShift never looks before TouchIndex.
        /// </summary>
        public int TouchIndex = -1;
        public int ShiftIndex = -1;
        public string ShiftText = string.Empty;
        public int AlertIndex = -1;
        public string PdText = string.Empty;
        public string KillZoneText = string.Empty;
        /// <summary>
        /// Reason the previous scenario was abandoned, carried by Restart so the level stage can
        /// show it.
        /// </summary>
        public string LastFailure = string.Empty;
    }

    /// <summary>
    /// Seconds in a UTC day, used to floor Unix times to midnight.
    /// </summary>
    private const long DaySeconds = 86_400;

    /// <summary>
    /// Stateless entry point: each call rescans the lookback window from scratch and turns the
    /// resulting scenario into a result.
    /// </summary>
    public static LiquidityReversalResult Evaluate(
        LiquidityReversalInputs inputs,
        LiquidityReversalSettings settings)
    {
        ArgumentNullException.ThrowIfNull(inputs);
        ArgumentNullException.ThrowIfNull(settings);

        var candles = inputs.Candles;
        // A PivotLegs value below 1 is treated as 1. Example: legs 3 needs at least 2*3+5 = 11
        // candles; with fewer, NotEnoughData is returned with only the first stage filled.
        var legs = Math.Max(1, settings.PivotLegs);
        if (candles.Count < 2 * legs + 5)
        {
            return new LiquidityReversalResult
            {
                State = LiquidityReversalState.NotEnoughData,
                Stages = Stages(new SetupStage(1, StageTitles[0], SetupStageStatus.Waiting, $"دادهٔ کافی نیست (حداقل {2 * legs + 5} کندل)"), settings),
                Summary = "دادهٔ کافی برای ستاپ نیست"
            };
        }

        // tf is the spacing of the last two candles, and now is the end of the last candle,
        // assuming that candle spans one full interval. Example: a last candle at 1,700,000,000
        // with tf 300 gives now 1,700,000,300.
        var tf = IntervalSeconds(candles);
        var now = Sec(candles[^1].Time) + tf;

        // Only confirmed swings are kept; every later use filters them again by time through
        // ConfirmedBefore.
        var confirmedPivots = TechnicalIndicators
            .DetectMarketStructure(candles, legs, settings.DeviationPercent)
            .Where(p => p.IsConfirmed)
            .ToList();

        var levels = BuildLevels(candles, inputs.ExternalLevels, settings, now);
        var scenario = Scan(candles, inputs.LowerTimeframeCandles, levels, confirmedPivots, settings, tf);

        // روند: در مسیرِ ساختار از سناریو؛ وگرنه از آخرین سقف/کفِ تأییدشده (با موتورِ مشترک)
        if (scenario.State == LiquidityReversalState.WaitingForLiquidity)
        {
            // With no touch pending, the trend comes from all confirmed pivots; a sell is sought
            // in an uptrend and a buy in a downtrend, since the setup trades a reversal.
            var (trend, text) = EvaluateTrend(confirmedPivots, legs, settings.DeviationPercent);
            scenario.Trend = trend;
            scenario.TrendText = text;
            scenario.IsShort = trend == MarketTrend.Up;
            // A range stops here with NoTrend and placeholder stages, still passing along the
            // built levels and the last failure reason.
            if (trend == MarketTrend.Range)
            {
                return new LiquidityReversalResult
                {
                    State = LiquidityReversalState.NoTrend,
                    Trend = trend,
                    Levels = levels,
                    Stages = Stages(new SetupStage(1, StageTitles[0], SetupStageStatus.Failed, text), settings, scenario.LastFailure),
                    Summary = "روند مشخص نیست — ستاپ منتظرِ روند می‌ماند"
                };
            }
        }

        // Once a touch exists, the trend stage reports the trend recorded at the touch candle
        // rather than the current one.
        return Build(
            new SetupStage(1, StageTitles[0], SetupStageStatus.Confirmed,
                scenario.State == LiquidityReversalState.WaitingForLiquidity
                    ? scenario.TrendText
                    : scenario.TrendText + " — در لحظهٔ برخورد"),
            scenario.Trend,
            scenario.IsShort ? SetupDirection.Sell : SetupDirection.Buy,
            levels, scenario, settings, scenario.IsShort);
    }

    /// <summary>
    /// تشخیص روند از دو سقف و دو کفِ آخرِ ساختارِ تأییدشده — کمترین شکلِ ساختارِ ممکن:
    /// سقفِ بالاتر و کفِ بالاتر = صعودی، سقفِ پایین‌تر و کفِ پایین‌تر = نزولی، بقیه رنج.
    /// </summary>
    internal static (MarketTrend Trend, string Text) EvaluateTrend(
        IReadOnlyList<MarketStructurePoint> confirmedPivots, int legs, decimal deviationPercent)
    {
        // Takes the last two highs and last two lows in list order. Example: highs 10 then 12 with
        // lows 8 then 9 give Up; highs 12 then 10 with lows 9 then 8 give Down.
        var highs = confirmedPivots.Where(p => p.Type == SwingType.High).TakeLast(2).ToList();
        var lows = confirmedPivots.Where(p => p.Type == SwingType.Low).TakeLast(2).ToList();
        var cfg = $"لگ {legs}، انحراف {deviationPercent:0.##}٪";
        // Fewer than two of either kind is reported as Range, which callers treat as having no
        // trade direction.
        if (highs.Count < 2 || lows.Count < 2)
            return (MarketTrend.Range, "هنوز دو سقف و دو کفِ تأییدشده نیست (" + cfg + ")");

        // Equal prices set neither flag, so a double top or double bottom yields Range.
        var higherHighs = highs[1].Price > highs[0].Price;
        var higherLows = lows[1].Price > lows[0].Price;
        var lowerHighs = highs[1].Price < highs[0].Price;
        var lowerLows = lows[1].Price < lows[0].Price;

        if (higherHighs && higherLows)
            return (MarketTrend.Up, "صعودی — سقفِ بالاتر و کفِ بالاتر (" + cfg + ")");
        if (lowerHighs && lowerLows)
            return (MarketTrend.Down, "نزولی — سقفِ پایین‌تر و کفِ پایین‌تر (" + cfg + ")");
        return (MarketTrend.Range, "رنج — سقف و کف هم‌جهت نیستند (" + cfg + ")");
    }

    /// <summary>سطوحِ نقدینگیِ خودکار از کندل‌های داخلی + سطوحِ خارجی.</summary>
    internal static List<LiquidityLevel> BuildLevels(
        IReadOnlyList<CandleDto> candles, IReadOnlyList<LiquidityLevel> external,
        LiquidityReversalSettings settings, long now)
    {
        // Levels are appended in a fixed order (week, day, kill zone, then external), and TryTouch
        // takes the first level that matches, so this order decides which level wins when a candle
        // touches several.
        var levels = new List<LiquidityLevel>();

        if (settings.UsePreviousWeek)
        {
            // Midnight UTC of the last candle's day, as for the previous day below.
            var dayStart = (now - 1) / DaySeconds * DaySeconds;
            // DayOfWeek counts Sunday as 0, so (dow + 6) % 7 is the number of days since Monday.
            // Example: a Wednesday gives dow 3 and an offset of 2 days; a Sunday gives 6.
            var dow = (int)DateTimeOffset.FromUnixTimeSeconds(dayStart).DayOfWeek; // 0 = یکشنبه
            // شروعِ هفتهٔ ایزو (دوشنبه ۰۰:۰۰ UTC) بازِ قدیمی‌تر یا برابر با امروز
            var thisWeek = dayStart - ((dow + 6) % 7) * DaySeconds;
            // The previous week is the half-open span from last Monday 00:00 UTC up to this
            // Monday, built only from the supplied candles, so a short history gives a partial
            // week or no level at all.
            AddRange(levels, candles, thisWeek - 7 * DaySeconds, thisWeek,
                     LiquidityLevelKind.PreviousWeekHigh, LiquidityLevelKind.PreviousWeekLow,
                     "هفتهٔ قبل", "1W");
        }

        if (settings.UsePreviousDay)
        {
            // The previous day is the UTC day before the one containing the last candle; using now
            // - 1 keeps a candle that ends exactly at midnight on its own day.
            var today = (now - 1) / DaySeconds * DaySeconds; // همان روزِ شمعِ فعلی
            AddRange(levels, candles, today - DaySeconds, today,
                     LiquidityLevelKind.PreviousDayHigh, LiquidityLevelKind.PreviousDayLow,
                     "روزِ قبل", "1D");
        }

        if (settings.UsePreviousKillZone)
        {
            // Skipped when no enabled window has finished within the last three local days.
            var kz = LastFinishedKillZone(settings, now);
            if (kz is not null)
            {
                var (from, to, name) = kz.Value;
                AddRange(levels, candles, from, to,
                         LiquidityLevelKind.PreviousKillZoneHigh, LiquidityLevelKind.PreviousKillZoneLow,
                         $"کیل‌زونِ قبل ({name})", "KZ");
            }
        }

        // External levels are appended unchanged after the built ones.
        levels.AddRange(external);
        return levels;
    }

    private static void AddRange(List<LiquidityLevel> levels, IReadOnlyList<CandleDto> candles,
                                 long from, long to, LiquidityLevelKind highKind, LiquidityLevelKind lowKind,
                                 string name, string timeframe)
    {
        // Scans every candle whose start falls in [from, to) for the highest high and lowest low;
        // if none falls in the span, nothing is added, so a pair's two levels are added together
        // or not at all.
        decimal? high = null, low = null;
        foreach (var c in candles)
        {
            var t = Sec(c.Time);
            if (t < from || t >= to) continue;
            high = high is null ? c.High : Math.Max(high.Value, c.High);
            low = low is null ? c.Low : Math.Min(low.Value, c.Low);
        }
        if (high is null || low is null) return;
        levels.Add(new LiquidityLevel(highKind, high.Value, null, "سقفِ " + name, timeframe));
        levels.Add(new LiquidityLevel(lowKind, low.Value, null, "کفِ " + name, timeframe));
    }

    /// <summary>آخرین کیل‌زونِ تمام‌شده — در منطقهٔ زمانی‌ای که در تنظیمات هست.</summary>
    internal static (long From, long To, string Name)? LastFinishedKillZone(
        LiquidityReversalSettings settings, long now)
    {
        // Window minutes are measured from local midnight in New York time; FindSystemTimeZoneById
        // throws if that zone id is not available on the host.
        var tz = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
        var localNow = TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeSeconds(now).UtcDateTime, tz);
        var w = settings.KillZoneWindows;
        var windows = new List<(IctKillZoneType Type, int Start, int End, string Name)>
        {
            (IctKillZoneType.London, w.LondonStartMinutes, w.LondonEndMinutes, "لندن"),
            (IctKillZoneType.NewYork, w.NewYorkStartMinutes, w.NewYorkEndMinutes, "نیویورکِ صبح"),
            (IctKillZoneType.NewYorkPm, w.NewYorkPmStartMinutes, w.NewYorkPmEndMinutes, "نیویورکِ عصر"),
            (IctKillZoneType.Asia, w.AsiaStartMinutes, w.AsiaEndMinutes, "آسیا")
        };

        (long From, long To, string Name)? best = null;
        // Checks today and the two previous local days, keeping the window whose end is latest
        // without being after now.
        for (int dayBack = 0; dayBack <= 2; dayBack++)
        {
            var day = localNow.Date.AddDays(-dayBack);
            foreach (var (type, start, end, name) in windows)
            {
                // Disabled kill zones and zero-length windows are skipped.
                if (!settings.KillZones.Contains(type) || start == end) continue;
                var fromLocal = day.AddMinutes(start);
                // A window whose end is not after its start crosses midnight, so its end moves to
                // the next day. Example: start 1200 and end 60 gives 20:00 to 01:00 the following
                // day.
                var toLocal = day.AddMinutes(end > start ? end : end + 1440);
                // Each bound uses the offset valid at that local time, so a window straddling a
                // daylight-saving change gets correct UTC instants.
                long fromSec = new DateTimeOffset(fromLocal, tz.GetUtcOffset(fromLocal)).ToUnixTimeSeconds();
                long toSec = new DateTimeOffset(toLocal, tz.GetUtcOffset(toLocal)).ToUnixTimeSeconds();
                if (toSec > now) continue;            // هنوز تمام نشده
                if (best is null || toSec > best.Value.To)
                    best = (fromSec, toSec, name);
            }
        }
        return best;
    }

    /// <summary>
    /// پیمایشِ کندل‌ها: برخورد به سطح ← تغییرِ ساختار ←
    /// بازگشت به FVG ← کیل‌زون/پریمیوم-دیسکانت ← سیگنالِ نهایی (+ هشدارِ میانی).
    /// </summary>
    private static Scenario Scan(
        IReadOnlyList<CandleDto> candles, IReadOnlyList<CandleDto>? lower,
        List<LiquidityLevel> levels, IReadOnlyList<MarketStructurePoint> pivots,
        LiquidityReversalSettings settings, long tf)
    {
        var legs = Math.Max(1, settings.PivotLegs);
        var s = new Scenario();

        // Restart discards all progress and returns a fresh scenario waiting for a touch, keeping
        // only the reason.
        Scenario Restart(string why) => new() { LastFailure = why };

        // At least 10 bars are scanned, and start is never below 1 because TryTouch reads the
        // previous candle. Example: 500 candles with LookbackBars 200 start at index 300.
        var start = Math.Max(1, candles.Count - Math.Max(10, settings.LookbackBars));
        // Holds the latest scenario that reached a signal, so it can still be reported after the
        // scanner has restarted.
        Scenario? completed = null;

        for (int i = start; i < candles.Count; i++)
        {
            switch (s.State)
            {
                case LiquidityReversalState.WaitingForLiquidity:
                    TryTouch(candles, i, levels, pivots, legs, tf, settings, s);
                    break;

                case LiquidityReversalState.WaitingForStructureShift:
                    // The timeout applies only when TryShift fails, so a shift found on the
                    // timeout bar still counts.
                    if (!TryShift(candles, i, pivots, settings, s.IsShort, legs, tf, s)
                        && i - s.TouchIndex > settings.MaxBarsTouchToShift)
                    {
                        s = Restart($"بعد از برخورد به «{s.Level.Label}» تا {settings.MaxBarsTouchToShift} کندل تغییرِ ساختاری نیامد");
                        // The same candle is checked for a new touch, so a touch that coincides
                        // with the timeout is not lost.
                        TryTouch(candles, i, levels, pivots, legs, tf, settings, s); // برخوردِ جدید فوراً بررسی شود
                    }
                    break;

                case LiquidityReversalState.WaitingForReturn:
                    // Entry is tested before close-through, so a candle that wicks into the gap
                    // and closes beyond it becomes an alert.
                    if (EntersFvg(candles[i], s, s.IsShort))
                    {
                        // Premium/discount uses only swings already confirmed at this candle's
                        // start; a failure here restarts without rechecking this candle for a
                        // touch.
                        if (settings.UsePremiumDiscount
                            && !PremiumDiscountAllows(ConfirmedBefore(pivots, Sec(candles[i].Time), legs, tf), s, s.IsShort, out var why))
                        {
                            s = Restart(why);
                            break;
                        }
                        if (!settings.UsePremiumDiscount)
                            s.PdText = "پریمیوم/دیسکانت خاموش است";
                        // The alert candle's own index is recorded; confirmation is sought from
                        // the following candle onward.
                        s.AlertIndex = i;
                        s.AlertTime = Sec(candles[i].Time);
                        s.State = LiquidityReversalState.Alert;
                    }
                    else if (ClosesThroughFvg(candles[i], s, s.IsShort))
                    {
                        s = Restart("قیمت پیش از بازگشت، آن‌سوی FVG بسته شد");
                    }
                    else if (i - s.ShiftIndex > settings.MaxBarsShiftToReturn)
                    {
                        s = Restart($"قیمت تا {settings.MaxBarsShiftToReturn} کندل به FVG برنگشت");
                    }
                    break;

                case LiquidityReversalState.Alert:
                    var t = Sec(candles[i].Time);
                    // The window [t, t + tf) covers the current candle, so lower-timeframe
                    // confirmation is taken only from candles inside it.
                    if (TryConfirm(candles, lower, t, t + tf, i, tf, s, s.IsShort))
                    {
                        ApplyKillZone(settings, s);
                        completed = s;
                        // After a signal the scanner restarts with an empty reason and may pick up
                        // a later setup; the finished one stays in completed.
                        s = Restart(string.Empty);
                    }
                    else if (ClosesThroughFvg(candles[i], s, s.IsShort))
                    {
                        s = Restart("بعد از هشدار، قیمت آن‌سوی FVG بسته شد — هشدار باطل شد");
                    }
                    else if (i - s.AlertIndex > settings.MaxBarsAlertToSignal)
                    {
                        s = Restart($"تا {settings.MaxBarsAlertToSignal} کندل بعد از هشدار، تأییدِ نهایی نیامد");
                    }
                    break;
            }
        }

        // هشدارِ در انتظار: تأییدِ نهایی با کندل‌های تایم‌فریمِ پایین‌تر
        if (s.State == LiquidityReversalState.Alert && lower is not null && lower.Count > 0)
        {
            // A pending alert can still be confirmed by lower-timeframe candles starting at or
            // after the end of the last candle; that scenario is then returned even if an older
            // completed one exists.
            var t = Sec(candles[^1].Time) + tf;
            if (TryConfirm(candles, lower, t, long.MaxValue, candles.Count, tf, s, s.IsShort))
            {
                ApplyKillZone(settings, s);
                return s; // نتیجهٔ تازه
            }
        }

        // پس از بازنشانی: سناریوی تمام‌شده نشان داده شود تا سیگنال در کندلِ فعلی ظاهر بماند
        if (s.State == LiquidityReversalState.WaitingForLiquidity
            && completed is { SignalTime: { } st } && st >= Sec(candles[^1].Time) + tf - 20 * tf)
        {
            // Reached only when the scanner is idle: a signal whose time lies within 20 bars of
            // now is returned instead of the empty scenario. Example: with tf 300, a signal stays
            // visible while it is at most 6,000 seconds before now.
            return completed;
        }
        return s;
    }

    /// <summary>کندلِ برخورد به یک سطحِ فعال در جهتِ روند.</summary>
    private static void TryTouch(
        IReadOnlyList<CandleDto> candles, int i, List<LiquidityLevel> levels,
        IReadOnlyList<MarketStructurePoint> pivots, int legs, long tf,
        LiquidityReversalSettings settings, Scenario s)
    {
        var c = candles[i];
        var prev = candles[i - 1];
        // The trend is recomputed for each candle from swings confirmed by its start, so it can
        // differ from the trend Evaluate would report now.
        var (trend, trendText) = EvaluateTrend(ConfirmedBefore(pivots, Sec(c.Time), legs, tf), legs, settings.DeviationPercent);
        if (trend == MarketTrend.Range) return;
        bool isShort = trend == MarketTrend.Up;

        // A touch is a first crossing: for a sell, this candle's high reaches the level's Bottom
        // while the previous high was below it; for a buy, this low reaches Top while the previous
        // low was above it. A level already crossed on the previous candle does not count.
        foreach (var level in levels)
        {
            // فروش: فقط برخورد به سطحِ بالاتر؛ خرید: فقط به سطحِ پایین‌تر
            bool touched = isShort ? (c.High >= level.Bottom && prev.High < level.Bottom)
                                   : (c.Low <= level.Top && prev.Low > level.Top);
            if (!touched) continue;

            // The first matching level wins, and the scenario switches to waiting for a structure
            // shift.
            s.Trend = trend;
            s.TrendText = trendText;
            s.IsShort = isShort;
            s.TouchIndex = i;
            s.TouchTime = Sec(c.Time);
            s.Level = level;
            s.State = LiquidityReversalState.WaitingForStructureShift;
            return;
        }
    }

    /// <summary>
    /// تغییرِ ساختارِ تأییدشده در پنجرهٔ displacementِ مجاور: شمع‌هایِ هم‌جهتِ متوالی با
    /// بدنهٔ بزرگ + FVG داخل پنجره + شکستِ سویینگ به تنهایی یا به همراهِ
    /// sweepِ سویینگِ مخالفِ تأییدشده (مسیرِ MSS-سقف-و-کف).
    /// </summary>
    private static bool TryShift(
        IReadOnlyList<CandleDto> candles, int i, IReadOnlyList<MarketStructurePoint> pivots,
        LiquidityReversalSettings settings, bool isShort, int legs, long tf, Scenario s)
    {
        int last = i - 1; // کندلِ قبل از تیکِ فعلی (کندلِ فعلی در حالِ تشکیل است)
        // Tries groups ending at the previous candle, lengthening by one candle each time; the
        // shortest group passing every test is used. Example: with MaxDisplacementCandles 3 and i
        // = 50, the groups are 49, then 48–49, then 47–49.
        for (int len = 1; len <= Math.Max(1, settings.MaxDisplacementCandles); len++)
        {
            int from = last - len + 1;
            // A group may not start before the touch candle or at index 0, which keeps
            // candles[from - 1] valid; longer groups cannot satisfy this either, hence the break.
            if (from < Math.Max(s.TouchIndex, 1)) break;

            var group = new List<CandleDto>(len);
            for (int k = from; k <= last; k++) group.Add(candles[k]);
            // Every candle must close in the trade direction; a mixed group is skipped, but a
            // longer one is still tried.
            if (!group.All(c => isShort ? c.Close < c.Open : c.Close > c.Open)) continue;

            var end = group[^1].Close;
            var open = group[0].Open;
            var hi = group.Max(c => c.High);
            var lo = group.Min(c => c.Low);

            // displacement کافی (اگر کفایت نکرد، شاید طولانی‌تر شود)
            var range = Math.Abs(end - open);
            // A group with no net body is rejected.
            if (range <= 0) continue;
            var upperWick = hi - Math.Max(open, end);
            var lowerWick = Math.Min(open, end) - lo;
            // Each wick outside the group's body must be shorter than the body. Example: a sell
            // group with open 100, last close 95, high 101 and low 94 has body 5 and wicks 1 and
            // 1, so it passes.
            if (upperWick >= range || lowerWick >= range) continue;

            // The gap's middle candle must lie within the group; lastAvailable is the scan index
            // i, which bounds the third candle of the triple.
            var fvg = FindFvgInside(candles, from, last, i, isShort);
            if (fvg is null) continue;

            // سویینگ‌های تأییدشده‌ای که پیش از آغازِ displacement قابل‌دیدن بوده‌اند
            var known = ConfirmedBefore(pivots, Sec(candles[from].Time), legs, tf);
            // The latest high and low known before the displacement began, null when none; swings
            // confirmed after the group's first candle are ignored.
            decimal? latestHigh = known.Where(p => p.Type == SwingType.High).Select(p => (decimal?)p.Price).LastOrDefault();
            decimal? latestLow = known.Where(p => p.Type == SwingType.Low).Select(p => (decimal?)p.Price).LastOrDefault();
            // The candle just before the group, the reference for CISD.
            var prev = candles[from - 1];

            // Each mode yields a description when the group's last close breaks its reference, or
            // null otherwise. CISD compares with the pre-group candle's low or high, and MSS with
            // the latest known swing. The default mode also needs a sweep first: for a sell, a
            // candle between the touch and the group's end must trade above the last known high
            // before the close breaks below the last known low; a buy is mirrored.
            var shiftText = settings.ShiftMode switch
            {
                StructureShiftMode.Cisd =>
                    isShort && end < prev.Low
                        ? $"CISD نزولی — کلوز زیرِ کفِ کندلِ قبل ({prev.Low:0.#####})"
                    : !isShort && end > prev.High
                        ? $"CISD صعودی — کلوز بالای سقفِ کندلِ قبل ({prev.High:0.#####})"
                    : null,

                // MSS ساده: کلوزِ شکستِ سویینگِ زیگزاگ + displacement + FVG
                StructureShiftMode.Mss =>
                    isShort && latestLow is { } ml && end < ml
                        ? $"MSS نزولی — کلوز زیرِ کفِ زیگزاگ ({ml:0.#####})"
                    : !isShort && latestHigh is { } mh && end > mh
                        ? $"MSS صعودی — کلوز بالای سقفِ زیگزاگ ({mh:0.#####})"
                    : null,

                // MSS سقف و کف: از لحظهٔ برخورد ابتدا سویینگِ مخالفِ زیگزاگ sweep می‌شود
                // و سپس کلوزِ displacement سویینگِ هم‌جهت را می‌شکند
                _ =>
                    SweptOppositeSwing(candles, s.TouchIndex, last, isShort ? latestHigh : latestLow, isShort)
                    && BreaksSwing(end, isShort ? latestLow : latestHigh, isShort)
                        ? $"MSS سقف و کف — اول {(isShort ? "سقف" : "کف")}ِ زیگزاگ شکست، بعد کلوز {(isShort ? "زیرِ کفِ" : "بالای سقفِ")} زیگزاگ"
                        : null
            };
            if (shiftText is null) continue;

            // ShiftIndex is the scan index, the candle after the group, so the return timeout
            // counts from there; ShiftTime is the group's first candle.
            s.ShiftIndex = i;
            s.ShiftTime = Sec(candles[from].Time);
            s.ShiftText = $"{shiftText} + displacement {len} کندلی با FVG";
            s.FvgTop = fvg.Value.Top;
            s.FvgBottom = fvg.Value.Bottom;
            s.State = LiquidityReversalState.WaitingForReturn;
            return true;
        }
        return false;
    }

    /// <summary>
    /// FVGِ داخلِ پنجرهٔ displacement (۳ کندلِ متوالی): نزولی = کفِ کندلِ اول &gt; سقفِ کندلِ سوم؛
    /// صعودی = سقفِ کندلِ اول &lt; کفِ کندلِ سوم. تازه‌ترین گپِ معتبر.
    /// </summary>
    internal static (decimal Top, decimal Bottom)? FindFvgInside(
        IReadOnlyList<CandleDto> candles, int start, int end, int lastAvailable, bool isShort)
    {
        // Walks middle candles from the end of the range back to its start and returns the newest
        // gap; the first and third candles may lie just outside the range. A triple whose third
        // candle is past lastAvailable or past the list is skipped. Example (sell): first low 105
        // and third high 102 give Top 105 and Bottom 102.
        for (int i = end; i >= start; i--)
        {
            if (i - 1 < 0 || i + 1 > lastAvailable) continue; // سه‌گانه خودش باید بسته باشد
            if (i + 1 >= candles.Count) continue;
            var first = candles[i - 1];
            var third = candles[i + 1];
            if (isShort && first.Low > third.High) return (first.Low, third.High);
            // For a buy, the gap runs from the first candle's high up to the third candle's low.
            if (!isShort && first.High < third.Low) return (third.Low, first.High);
        }
        return null;
    }

    /// <summary>
    /// A swing counts as visible at a time only after legs + 1 bars have passed since it. Example:
    /// with legs 2 and tf 300, a swing at 1,000 is usable from time 1,900.
    /// </summary>
    private static List<MarketStructurePoint> ConfirmedBefore(IReadOnlyList<MarketStructurePoint> pivots, long time, int legs, long tf)
        => pivots.Where(p => Sec(p.Time) + (legs + 1) * tf <= time).ToList();

    /// <summary>
    /// A missing swing never counts as broken.
    /// </summary>
    private static bool BreaksSwing(decimal close, decimal? swing, bool isShort)
        => swing is { } v && (isShort ? close < v : close > v);

    /// <summary>آیا از کندلِ برخورد تا همین لحظه، سویینگِ مخالف (سقف/کف) لمس شده — شرطِ مسیرِ MSS-سقف-و-کف.</summary>
    private static bool SweptOppositeSwing(IReadOnlyList<CandleDto> candles, int from, int to, decimal? swing, bool isShort)
    {
        // Returns false when there is no swing; otherwise true as soon as any candle in from..to
        // trades strictly beyond it.
        if (swing is not { } level) return false;
        for (int k = Math.Max(0, from); k <= to; k++)
        {
            if (isShort ? candles[k].High > level : candles[k].Low < level) return true;
        }
        return false;
    }

    /// <summary>
    /// Entering means reaching the near edge: the bottom for a sell, with price rising into the
    /// gap, and the top for a buy.
    /// </summary>
    private static bool EntersFvg(CandleDto c, Scenario s, bool isShort)
        => isShort ? c.High >= s.FvgBottom : c.Low <= s.FvgTop;

    /// <summary>
    /// Invalidation needs a close past the far edge; a wick beyond it does not count.
    /// </summary>
    private static bool ClosesThroughFvg(CandleDto c, Scenario s, bool isShort)
        => isShort ? c.Close > s.FvgTop : c.Close < s.FvgBottom;

    /// <summary>
    /// پریمیوم/دیسکانت: پریمیوم = بالای ۵۰٪ بازهٔ آخرین سقف و کفِ تأییدشده؛ فروش فقط در پریمیوم،
    /// خرید فقط در دیسکانت.
    /// </summary>
    private static bool PremiumDiscountAllows(
        IReadOnlyList<MarketStructurePoint> known, Scenario s, bool isShort, out string text)
    {
        // Takes the most recent confirmed high and low in list order.
        var lastHigh = known.LastOrDefault(p => p.Type == SwingType.High);
        var lastLow = known.LastOrDefault(p => p.Type == SwingType.Low);
        // A zero price, or a high not above the low, leaves the filter inactive and lets the setup
        // through, recording why.
        if (lastHigh.Price == 0 || lastLow.Price == 0 || lastHigh.Price <= lastLow.Price)
        {
            text = "پریمیوم/دیسکانت: سقف و کفِ معتبر نیست — فیلتر اعمال نشد";
            s.PdText = text;
            return true; // ساختارِ معتبر نیست → فیلتر بی‌اثر
        }
        // Equilibrium is the midpoint. Example: high 110 and low 100 give 105; a sell passes if
        // the gap bottom is at or above 105, and a buy if the gap top is at or below it.
        var equilibrium = (lastHigh.Price + lastLow.Price) / 2m;
        var entryZone = isShort ? s.FvgBottom : s.FvgTop;
        var allowed = isShort ? entryZone >= equilibrium : entryZone <= equilibrium;
        text = allowed
            ? $"{(isShort ? "پریمیوم" : "دیسکانت")} — FVG {(isShort ? "بالای" : "زیرِ")} ۵۰٪ ({equilibrium:0.#####})"
            : $"پریمیوم/دیسکانت اجازه نداد: FVG {(isShort ? "زیرِ" : "بالای")} ۵۰٪ ({equilibrium:0.#####})";
        s.PdText = text;
        return allowed;
    }

    /// <summary>
    /// تأییدِ نهایی در پنجرهٔ کندلِ بعدِ هشدار: با کندل‌های تایم‌فریمِ پایین‌تر (lower) اگر باشند؛
    /// وگرنه با خودِ کندلِ متناظر.
    /// </summary>
    private static bool TryConfirm(
        IReadOnlyList<CandleDto> candles, IReadOnlyList<CandleDto>? lower,
        long from, long to, int i, long tf, Scenario s, bool isShort)
    {
        // The alert candle's range is the confirmation threshold: a sell needs a close below its
        // low, a buy a close above its high.
        var alert = candles[s.AlertIndex];
        var alertEnd = Sec(alert.Time) + tf; // پایانِ کندلِ هشدار

        if (lower is { Count: > 0 })
        {
            // With lower-timeframe data, its candles are read from the close of the alert candle
            // up to `to`; their interval comes from the last two lower candles.
            var lowerTf = IntervalSeconds(lower);
            foreach (var lc in lower)
            {
                var t = Sec(lc.Time);
                if (t < alertEnd) continue;     // پیش از بسته‌شدنِ کندلِ هشدار
                if (t >= to) break;             // بعد از کندلِ بعد: تأییدِ تازه مالِ کندلِ بعد از آن است

                // An exit from the gap in the trade direction is recorded from every lower candle
                // after the alert closed, including those before `from`, so the exit and the
                // confirming close may come from different candles.
                s.ExitedFvg |= isShort ? lc.Low < s.FvgBottom : lc.High > s.FvgTop;
                if (t < from || !s.ExitedFvg) continue;

                var ok = isShort ? lc.Close < alert.Low : lc.Close > alert.High;
                if (!ok) continue;

                // The signal time is the end of the confirming lower candle, so it can fall before
                // the end of the higher candle.
                s.SignalTime = t + lowerTf; // پایانِ زمانیِ همین کندلِ تایم‌فریمِ پایین‌تر
                s.SignalPrice = lc.Close;
                return true;
            }
            return false;
        }

        // Without lower data, the higher candle at i is used alone; it must come after the alert
        // candle and exist in the list.
        if (i <= s.AlertIndex || i >= candles.Count) return false;
        var cur = candles[i];

        // The exit flag is updated before the close test, so one candle can supply both the exit
        // and the confirming close.
        s.ExitedFvg |= isShort ? cur.Low < s.FvgBottom : cur.High > s.FvgTop;

        if (!s.ExitedFvg) return false;

        if (!(isShort ? cur.Close < alert.Low : cur.Close > alert.High)) return false;

        // The signal time is the end of candle i.
        s.SignalTime = Sec(cur.Time) + tf;
        s.SignalPrice = cur.Close;
        return true;
    }

    /// <summary>ثبتِ سیگنال و بررسیِ کیل‌زون در زمانِ سیگنال؛ بیرونِ کیل‌زون سیگنال مسدود می‌شود.</summary>
    private static void ApplyKillZone(LiquidityReversalSettings settings, Scenario s)
    {
        // The state becomes Signal whether or not the kill-zone check passes; blocking is
        // expressed only through KillZoneBlocked.
        s.State = LiquidityReversalState.Signal;
        if (!settings.UseKillZone) return;
        if (s.SignalTime is not { } t) return;

        // IctStrategyEngine.EvaluateKillZone decides membership from the signal's UTC time and the
        // configured windows.
        var (kz, name) = IctStrategyEngine.EvaluateKillZone(
            DateTimeOffset.FromUnixTimeSeconds(t).UtcDateTime, settings.KillZones, settings.KillZoneWindows);
        s.KillZoneBlocked = !kz.IsConfirmed;
        s.KillZoneText = kz.IsConfirmed ? "داخلِ کیل‌زونِ " + name : kz.Description;
    }

    /// <summary>همهٔ مراحل با وضعیت‌های ثابت — مرحله‌های بازبینی‌نشده «منتظر» می‌مانند.</summary>
    private static IReadOnlyList<SetupStage> Stages(SetupStage first, LiquidityReversalSettings settings, string lastFailure = "")
        => new[]
        {
            first,
            new SetupStage(2, StageTitles[1], SetupStageStatus.Waiting,
                string.IsNullOrEmpty(lastFailure) ? "منتظرِ روند" : "منتظرِ روند | قبلی: " + lastFailure),
            new SetupStage(3, StageTitles[2], SetupStageStatus.Waiting, "—"),
            new SetupStage(4, StageTitles[3], SetupStageStatus.Waiting, "—"),
            new SetupStage(5, StageTitles[4], settings.UseKillZone ? SetupStageStatus.Waiting : SetupStageStatus.Off,
                settings.UseKillZone ? "—" : "خاموش"),
            new SetupStage(6, StageTitles[5], SetupStageStatus.Waiting, "—")
        };

    private static LiquidityReversalResult Build(
        SetupStage trendStage, MarketTrend trend, SetupDirection direction,
        List<LiquidityLevel> levels, Scenario s, LiquidityReversalSettings settings, bool isShort)
    {
        // Each later state includes all earlier milestones, so the flags nest from touched down to
        // signaled.
        var verb = isShort ? "فروش" : "خرید";
        bool touched = s.State != LiquidityReversalState.WaitingForLiquidity;
        bool shifted = s.State is LiquidityReversalState.WaitingForReturn or
                       LiquidityReversalState.Alert or LiquidityReversalState.Signal;
        bool returned = s.State is LiquidityReversalState.Alert or LiquidityReversalState.Signal;
        bool signaled = s.State == LiquidityReversalState.Signal;

        // Stage 5 is Off when kill zones are disabled, waiting until a signal exists, then Blocked
        // or Confirmed; stage 6 follows the same kill-zone outcome once signaled.
        var stages = new[]
        {
            trendStage,
            touched
                ? new SetupStage(2, StageTitles[1], SetupStageStatus.Confirmed, $"برخورد با «{s.Level.Label}» @ {s.Level.Price:0.#####}")
                : new SetupStage(2, StageTitles[1], SetupStageStatus.Waiting, levels.Count == 0 ? "هیچ سطحی ساخته نشد" : $"منتظرِ برخورد — {levels.Count} سطح فعال" + (s.LastFailure.Length == 0 ? null : " | قبلی: " + s.LastFailure)),
            shifted
                ? new SetupStage(3, StageTitles[2], SetupStageStatus.Confirmed, s.ShiftText)
                : new SetupStage(3, StageTitles[2], SetupStageStatus.Waiting,
                    touched ? $"منتظرِ {ModeName(settings.ShiftMode)} {(isShort ? "نزولی" : "صعودی")} با displacement و FVG" : "—"),
            returned
                ? new SetupStage(4, StageTitles[3], SetupStageStatus.Confirmed, $"قیمت به FVG برگشت ({s.FvgBottom:0.#####}–{s.FvgTop:0.#####}) — {s.PdText}")
                : new SetupStage(4, StageTitles[3], SetupStageStatus.Waiting,
                    shifted ? $"منتظرِ ورود به FVG ({s.FvgBottom:0.#####}–{s.FvgTop:0.#####})" : "—"),
            !settings.UseKillZone ? new SetupStage(5, StageTitles[4], SetupStageStatus.Off, "خاموش")
            : signaled ? new SetupStage(5, StageTitles[4], s.KillZoneBlocked ? SetupStageStatus.Blocked : SetupStageStatus.Confirmed, s.KillZoneText)
                       : new SetupStage(5, StageTitles[4], SetupStageStatus.Waiting, "هنگامِ سیگنال بررسی می‌شود"),
            signaled
                ? new SetupStage(6, StageTitles[5], s.KillZoneBlocked ? SetupStageStatus.Blocked : SetupStageStatus.Confirmed,
                    s.KillZoneBlocked ? "سیگنال بیرونِ کیل‌زون بود — اعلام نشد"
                    : $"سیگنالِ {verb} @ {s.SignalPrice:0.#####} — حدِ ضررِ پیشنهادی آن‌سوی FVG {(isShort ? s.FvgTop : s.FvgBottom):0.#####}؛ حدِ سود دستی")
                : new SetupStage(6, StageTitles[5], SetupStageStatus.Waiting,
                    returned ? $"هشدار: آمادهٔ {verb} — منتظرِ خروج از FVG و کلوزِ {(isShort ? "زیرِ کفِ" : "بالای سقفِ")} کندلِ هشدار" : "—")
        };

        // A signal blocked by the kill zone is reported as waiting for liquidity, with its time
        // and price left null below, while the stages still show why it was withheld.
        var finalState = signaled && s.KillZoneBlocked ? LiquidityReversalState.WaitingForLiquidity : s.State;

        // Fields for later milestones stay null until the state shows they were reached, so a
        // caller can tell the stage from which fields are set.
        return new LiquidityReversalResult
        {
            State = finalState,
            Trend = trend,
            Direction = direction,
            Stages = stages,
            Levels = levels,
            TouchedLevel = touched ? s.Level : null,
            TouchTime = touched ? s.TouchTime : null,
            DisplacementTime = shifted ? s.ShiftTime : null,
            AlertTime = returned ? s.AlertTime : null,
            FvgTop = shifted ? s.FvgTop : null,
            FvgBottom = shifted ? s.FvgBottom : null,
            SignalTime = signaled && !s.KillZoneBlocked ? s.SignalTime : null,
            SignalPrice = signaled && !s.KillZoneBlocked ? s.SignalPrice : null,
            // فاصلهٔ حد ضرر: آن‌سوی FVG (فروش: بالای بازه / خرید: زیرِ آن) — نقطهٔ ابطال
            SuggestedStopLoss = shifted ? (isShort ? s.FvgTop : s.FvgBottom) : null,
            Summary = finalState switch
            {
                LiquidityReversalState.Signal => "سیگنالِ " + verb,
                LiquidityReversalState.Alert => "هشدار: آمادهٔ " + verb,
                LiquidityReversalState.WaitingForReturn => "منتظرِ بازگشت به FVG",
                LiquidityReversalState.WaitingForStructureShift => $"برخورد با «{s.Level.Label}» — منتظرِ تغییرِ ساختار",
                _ => $"روند {(trend == MarketTrend.Up ? "صعودی" : "نزولی")} — منتظرِ برخورد به سطحِ نقدینگی"
            }
        };
    }

    /// <summary>
    /// Label for the structure-shift mode; any mode other than CISD or MSS is shown as the swing
    /// high-and-low variant, matching TryShift's default branch.
    /// </summary>
    private static string ModeName(StructureShiftMode mode) => mode switch
    {
        StructureShiftMode.Cisd => "CISD",
        StructureShiftMode.Mss => "MSS",
        _ => "MSS سقف و کف"
    };

    /// <summary>
    /// Times above 9,999,999,999 are taken as milliseconds. Example: 1,700,000,000,000 becomes
    /// 1,700,000,000, while 1,700,000,000 is already in seconds.
    /// </summary>
    private static long Sec(long time) => time > 9_999_999_999 ? time / 1000 : time;

    private static long IntervalSeconds(IReadOnlyList<CandleDto> candles)
    {
        // With fewer than two candles, or a last pair whose times do not increase, the interval
        // falls back to 60 seconds.
        if (candles.Count < 2) return 60;
        var tf = Sec(candles[^1].Time) - Sec(candles[^2].Time);
        return tf > 0 ? tf : 60;
    }
}
