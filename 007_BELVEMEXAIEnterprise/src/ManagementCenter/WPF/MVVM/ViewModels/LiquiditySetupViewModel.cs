/*
 * Drives a liquidity-reversal setup panel: EvaluateLiquiditySetup takes the host chart's closed
 * candles, gathers higher-timeframe LMG levels and order blocks as external liquidity, runs
 * LiquidityReversalSetupEngine.Evaluate and maps the result onto bindable text, brushes, stage
 * rows and fact lines in PublishLiquiditySetup. When the engine reports Alert, a lower-timeframe
 * candle fetch runs without being awaited, caches its candles with their symbol, interval and
 * alert time, and then re-evaluates so the engine can use them. User options live in an immutable
 * preferences record that is loaded lazily from a JSON settings file, replaced on each change,
 * written back and followed by a fresh evaluation.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows.Input;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public sealed class LiquiditySetupViewModel : ViewModelBase
{
    /// <summary>
    /// Source of chart candles, symbol, interval, session settings, external levels, the candle
    /// fetcher and the log and status outputs; every evaluation reads it afresh.
    /// </summary>
    private readonly ILiquiditySetupHost _host;

    public LiquiditySetupViewModel(ILiquiditySetupHost host)
    {
        _host = host ?? throw new ArgumentNullException(nameof(host));
    }

    /// <summary>
    /// Null until the first read of Prefs, which loads it from disk; afterwards it is only replaced
    /// through UpdateLiquiditySetupPrefs.
    /// </summary>
    private LiquiditySetupPreferences? _liquiditySetupPrefs;
    /// <summary>
    /// State from the previous publish with a result, used to log and show status only when Alert
    /// or Signal is first entered; a publish without a result leaves it unchanged.
    /// </summary>
    private LiquidityReversalState? _liquiditySetupLastState;
    /// <summary>
    /// Closed lower-timeframe candles from the last successful fetch; they are used only while the
    /// cached interval and symbol still match the current ones.
    /// </summary>
    private IReadOnlyList<BELVEMEX.AI.Enterprise.Library.Models.CandleDto>? _liquiditySetupLowerCandles;
    /// <summary>
    /// Key of the last fetch that was started, compared in RefreshSetupLowerCandlesAsync to skip
    /// repeats; it stays set even when that fetch fails.
    /// </summary>
    private (string? Symbol, long Key) _liquiditySetupLowerFetchedFor;
    private KlineInterval? _liquiditySetupLowerInterval;
    private string? _liquiditySetupLowerSymbol;
    /// <summary>
    /// Alert time the cached lower candles were fetched for; if the engine reports a different
    /// alert, the evaluation is redone without them.
    /// </summary>
    private long _liquiditySetupLowerAlert;
    /// <summary>
    /// True while a lower-timeframe fetch is in flight; cleared in a finally block so a failed
    /// fetch does not block later ones.
    /// </summary>
    private bool _liquiditySetupFetching;
    private ICommand? _evaluateLiquiditySetupCommand;

    private static string LiquiditySetupPreferencesPath => AnalysisSettingsFolder.PathOf("liquidity-setup-settings.json");
    private string _liquiditySetupSummary = "منتظرِ داده";
    private string _liquiditySetupSignalText = string.Empty;
    private string _liquiditySetupBadgeBrush = "#FF607D8B";
    private string _liquiditySetupTintBrush = "#FFF1F4F6";
    private string _liquiditySetupStateTitle = "منتظرِ داده";
    private string _liquiditySetupDirectionText = string.Empty;
    private string _liquiditySetupDirectionBrush = "#FF607D8B";
    private string _liquiditySetupProgressText = string.Empty;
    private string _liquiditySetupActionText = string.Empty;

    public ObservableCollection<LiquiditySetupStageRow> LiquiditySetupStages { get; } = new();
    public ObservableCollection<string> LiquiditySetupFacts { get; } = new();

    public IReadOnlyList<string> LiquiditySetupModes { get; } =
        ["CISD", "MSS ساده", "MSS سقف و کف"];

    public IReadOnlyList<string> LiquiditySetupLowerTimeframes { get; } =
        ["همان تایم\u200Cفریمِ چارت", "۵ دقیقه", "۱۵ دقیقه"];

    /// <summary>
    /// Lazy load: the first access reads the settings file, and later accesses return the cached
    /// record.
    /// </summary>
    private LiquiditySetupViewModel.LiquiditySetupPreferences Prefs => _liquiditySetupPrefs ??= LoadLiquiditySetupPreferences();

    public int LiquiditySetupModeIndex
    {
        get => Prefs.ModeIndex;
        // The index is clamped to the three entries of LiquiditySetupModes and later cast straight
        // to StructureShiftMode, so the list order and the enum's numeric order must agree.
        set => UpdateLiquiditySetupPrefs(Prefs with { ModeIndex = Math.Clamp(value, 0, 2) });
    }

    public bool LiquiditySetupUsePremiumDiscount
    {
        get => Prefs.UsePremiumDiscount;
        set => UpdateLiquiditySetupPrefs(Prefs with { UsePremiumDiscount = value });
    }

    public bool LiquiditySetupUseKillZone
    {
        get => Prefs.UseKillZone;
        set => UpdateLiquiditySetupPrefs(Prefs with { UseKillZone = value });
    }

    public int LiquiditySetupLowerTimeframeIndex
    {
        get => Prefs.LowerTimeframeIndex;
        // Index 0 means no lower timeframe, 1 is five minutes and 2 is fifteen minutes, as mapped
        // in LowerSetupInterval; values outside 0 to 2 are clamped.
        set => UpdateLiquiditySetupPrefs(Prefs with { LowerTimeframeIndex = Math.Clamp(value, 0, 2) });
    }

    public string LiquiditySetupSummary
    {
        get => _liquiditySetupSummary;
        private set => SetProperty(ref _liquiditySetupSummary, value);
    }

    public string LiquiditySetupSignalText
    {
        get => _liquiditySetupSignalText;
        private set
        {
            // The companion Has flag is raised only when the text really changed, so bindings on
            // visibility follow the text.
            if (SetProperty(ref _liquiditySetupSignalText, value))
            {
                OnPropertyChanged(nameof(HasLiquiditySetupSignalText));
            }
        }
    }

    public bool HasLiquiditySetupSignalText => !string.IsNullOrEmpty(_liquiditySetupSignalText);

    public string LiquiditySetupActionText
    {
        get => _liquiditySetupActionText;
        private set
        {
            if (SetProperty(ref _liquiditySetupActionText, value))
            {
                OnPropertyChanged(nameof(HasLiquiditySetupActionText));
            }
        }
    }

    public bool HasLiquiditySetupActionText => !string.IsNullOrEmpty(_liquiditySetupActionText);
    public string LiquiditySetupBadgeBrush
    {
        // The stored value is kept unadapted; each read passes it through AppTheme.Adapt for the
        // foreground role, so theme changes apply on the next read.
        get => AppTheme.Adapt(_liquiditySetupBadgeBrush, ThemeRole.Foreground);
        private set => SetProperty(ref _liquiditySetupBadgeBrush, value);
    }

    public string LiquiditySetupTintBrush
    {
        // Same as the badge brush, but adapted for the background role.
        get => AppTheme.Adapt(_liquiditySetupTintBrush, ThemeRole.Background);
        private set => SetProperty(ref _liquiditySetupTintBrush, value);
    }

    public string LiquiditySetupStateTitle
    {
        get => _liquiditySetupStateTitle;
        private set => SetProperty(ref _liquiditySetupStateTitle, value);
    }

    public string LiquiditySetupDirectionText
    {
        get => _liquiditySetupDirectionText;
        private set
        {
            if (SetProperty(ref _liquiditySetupDirectionText, value))
            {
                OnPropertyChanged(nameof(HasLiquiditySetupDirection));
            }
        }
    }

    public bool HasLiquiditySetupDirection => !string.IsNullOrEmpty(_liquiditySetupDirectionText);

    public string LiquiditySetupDirectionBrush
    {
        get => _liquiditySetupDirectionBrush;
        private set => SetProperty(ref _liquiditySetupDirectionBrush, value);
    }

    private string _liquiditySetupDirectionHint = string.Empty;

    public string LiquiditySetupDirectionHint
    {
        get => _liquiditySetupDirectionHint;
        private set => SetProperty(ref _liquiditySetupDirectionHint, value);
    }

    public string LiquiditySetupProgressText
    {
        get => _liquiditySetupProgressText;
        private set => SetProperty(ref _liquiditySetupProgressText, value);
    }

    /// <summary>
    /// Derived from the collection, so it is raised by hand in PublishLiquiditySetup after the rows
    /// are rebuilt.
    /// </summary>
    public bool HasLiquiditySetupStages => LiquiditySetupStages.Count > 0;

    public ICommand EvaluateLiquiditySetupCommand => _evaluateLiquiditySetupCommand
        ??= new RelayCommand(_ => EvaluateLiquiditySetup());

    /// <summary>
    /// Runs on demand, from preference changes and after each lower-timeframe fetch; any exception
    /// is logged rather than thrown, so a failed evaluation leaves the previous display in place.
    /// </summary>
    public void EvaluateLiquiditySetup()
    {
        try
        {
            // Chart timeframe in seconds, for example 900 for fifteen minutes; it drives both the
            // open-candle check and which external levels count as higher timeframe.
            var tf = (long)_host.ChartInterval.ToTimeSpan().TotalSeconds;
            var candles = ClosedCandlesForSetup(tf);
            // Fewer than 15 closed candles publishes a message with no result, which clears all
            // stages and facts.
            if (candles.Count < 15)
            {
                PublishLiquiditySetup(null, "دادهٔ کافی برای ستاپ نیست");
                return;
            }

            var settings = CurrentLiquiditySetupSettings();
            var lower = LowerSetupInterval();
            var external = CollectSetupExternalLevels(tf);
            // Cached lower candles are passed only when the chosen lower interval and the current
            // symbol both match the cache; otherwise the engine runs without lower-timeframe data.
            var lowerCandles = lower is not null && lower == _liquiditySetupLowerInterval && _host.Symbol == _liquiditySetupLowerSymbol ? _liquiditySetupLowerCandles : null;
            var result = LiquidityReversalSetupEngine.Evaluate(new LiquidityReversalInputs
            {
                Candles = candles,
                ExternalLevels = external,
                LowerTimeframeCandles = lowerCandles,
            }, settings);
            // The cache belongs to one alert; if this evaluation yields a different alert time,
            // the result is recomputed without lower candles so candles fetched for an older alert
            // cannot confirm a new one.
            if (lowerCandles is not null && result.AlertTime != _liquiditySetupLowerAlert)
            {
                result = LiquidityReversalSetupEngine.Evaluate(new LiquidityReversalInputs
                {
                    Candles = candles,
                    ExternalLevels = external,
                    LowerTimeframeCandles = null,
                }, settings);
            }
            PublishLiquiditySetup(result, null);
            // The lower timeframe fetch starts only once the engine reports Alert with an
            // alert time; the fetch runs without being awaited and re-evaluates when it finishes.
            if (result.State == LiquidityReversalState.Alert && lower is { } li
                && result.AlertTime is { } at)
            {
                _ = RefreshSetupLowerCandlesAsync(li, at);
            }
        }
        catch (Exception ex)
        {
            _host.Log($"خطا در ستاپِ نقدینگی: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds fresh engine settings on every call, taking swing pivot legs and deviation from
    /// SwingStrengthService and kill zones from the host's session settings.
    /// </summary>
    public LiquidityReversalSettings CurrentLiquiditySetupSettings() => new()
    {
        PivotLegs = SwingStrengthService.Current,
        DeviationPercent = SwingStrengthService.DeviationPercent,
        ShiftMode = (StructureShiftMode)LiquiditySetupModeIndex,
        UsePremiumDiscount = LiquiditySetupUsePremiumDiscount,
        UseKillZone = LiquiditySetupUseKillZone,
        KillZones = _host.SessionSettings.EnabledKillZones().ToArray(),
        KillZoneWindows = _host.SessionSettings.ToKillZoneWindows(),
    };

    public KlineInterval CurrentSetupInterval => _host.ChartInterval;

    /// <summary>
    /// Returns the host candles without the last one when it is still forming. Times above
    /// 9,999,999,999 are treated as milliseconds, so 1,700,000,000,000 becomes 1,700,000,000
    /// seconds. Example with tf 3600: a last candle opened at 1000 with now at 4000 gives 4600 &gt;
    /// 4000, so it is dropped.
    /// </summary>
    private IReadOnlyList<BELVEMEX.AI.Enterprise.Library.Models.CandleDto> ClosedCandlesForSetup(long tf)
    {
        var candles = _host.ChartCandles;
        if (candles.Count == 0)
        {
            // An empty list is returned as is; the caller's 15-candle check then rejects it.
            return candles;
        }

        var last = candles[^1];
        var lastSecs = last.Time > 9_999_999_999L ? last.Time / 1000L : last.Time;
        return lastSecs + tf > DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            ? candles.Take(candles.Count - 1).ToList()
            : candles;
    }

    private KlineInterval? LowerSetupInterval() => LiquiditySetupLowerTimeframeIndex switch
    {
        1 => KlineInterval.FiveMinutes,
        2 => KlineInterval.FifteenMinutes,
        _ => null,
    };

    /// <summary>
    /// Collects only levels from timeframes longer than the chart and younger than that timeframe's
    /// lookback window, so a 1H level on a 15-minute chart counts while a 1H level on a 4H chart
    /// does not.
    /// </summary>
    private List<LiquidityLevel> CollectSetupExternalLevels(long chartTf)
    {
        var levels = new List<LiquidityLevel>();
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // A null LmgLevels list is treated as empty.
        foreach (var level in _host.LmgLevels ?? Array.Empty<LiquidityLevelProjectionV1>())
        {
            // Only active levels with horizontal geometry are used, since the level needs one
            // fixed price.
            if (level.Status != LiquidityLevelStatusV1.Active || level.Geometry is not HorizontalLiquidityGeometryV1 hg)
            {
                continue;
            }

            // An unknown timeframe string maps to 0 seconds, which the next check always skips; a
            // timeframe without a lookback window is skipped too.
            var tfSeconds = LmgTimeframeSeconds(level.SourceTimeframe);
            if (tfSeconds <= chartTf
                || SetupLookbackSeconds(tfSeconds) is not { } window
                || now - level.PivotTimeUtc.ToUnixTimeSeconds() > window)
            {
                continue;
            }

            var label = "LMG " + level.SourceTimeframe;
            // LMG levels carry a single price, so the upper bound is null.
            levels.Add(new LiquidityLevel(LiquidityLevelKind.LmgSupportResistanceLevel, hg.Price, null, label, level.SourceTimeframe));
        }

        foreach (var (interval, obs) in _host.HigherTimeframeOrderBlocks)
        {
            // Order-block groups use the same rule as LMG levels: the interval must be longer than
            // the chart and have a lookback window.
            var secs = (long)interval.ToTimeSpan().TotalSeconds;
            if (secs <= chartTf || SetupLookbackSeconds(secs) is not { } window)
            {
                continue;
            }

            foreach (var ob in obs)
            {
                // Mitigated order blocks no longer count as liquidity and are skipped.
                if (ob.IsMitigated)
                {
                    continue;
                }

                // Start times in milliseconds are scaled to seconds with the same threshold used
                // for candles.
                var t = ob.StartTime > 9_999_999_999L ? ob.StartTime / 1000L : ob.StartTime;
                if (now - t > window)
                {
                    continue;
                }

                // Order blocks become zones spanning bottom to top price, labelled with their
                // short timeframe.
                levels.Add(new LiquidityLevel(
                    LiquidityLevelKind.OrderBlock,
                    ob.BottomPrice,
                    ob.TopPrice,
                    "اردر بلاکِ " + ShortTf(interval),
                    ShortTf(interval)));
            }
        }

        return levels;
    }

    /// <summary>
    /// Invariant culture with up to five decimals and grouping: 12345.678900 formats as
    /// 12,345.6789.
    /// </summary>
    private static string FormatSetupPrice(decimal price) =>
        price.ToString("#,0.#####", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Shifts each ASCII digit onto the Extended Arabic-Indic digits starting at U+06F0, so 12
    /// becomes ۱۲; it expects a non-negative value, which holds for the counts passed here.
    /// </summary>
    private static string ToPersianDigits(int value) =>
        string.Concat(value.ToString(System.Globalization.CultureInfo.InvariantCulture)
            .Select(c => (char)('۰' + (c - '0'))));

    /// <summary>
    /// Examples: 15 minutes gives 15m, 4 hours gives 4H, 1 day gives 1D, 7 days gives 1W and 28
    /// days or more gives 1M.
    /// </summary>
    private static string ShortTf(KlineInterval interval)
    {
        var ts = interval.ToTimeSpan();
        return ts.TotalHours < 1 ? $"{ts.TotalMinutes:0}m"
            : ts.TotalDays < 1 ? $"{ts.TotalHours:0}H"
            : ts.TotalDays < 7 ? $"{ts.TotalDays:0}D" : ts.TotalDays < 28 ? "1W" : "1M";
    }

    /// <summary>
    /// Maps a source timeframe to how far back its levels stay relevant, for example 3600 seconds
    /// to 21 days; any other timeframe returns null, which makes callers skip it.
    /// </summary>
    internal static long? SetupLookbackSeconds(long timeframeSeconds) => timeframeSeconds switch
    {
        900L => 4L * 86400,
        3600L => 21L * 86400,
        14400L => 91L * 86400,
        86400L => 365L * 86400,
        _ => null,
    };

    /// <summary>
    /// Turns LMG timeframe labels into seconds; unrecognised labels give 0.
    /// </summary>
    private static long LmgTimeframeSeconds(string timeframe) => timeframe switch
    {
        "1H" => 3600L,
        "4H" => 14400L,
        "1D" => 86400L,
        "1W" => 604800L,
        _ => 0L,
    };

    private async Task RefreshSetupLowerCandlesAsync(KlineInterval interval, long alertTime)
    {
        // The fetch key pairs the symbol with the alert time mixed with the current minute, so the
        // same alert is fetched again at most once per wall-clock minute; the busy flag also stops
        // a second fetch while one is in flight.
        var fetchKey = (_host.Symbol, alertTime ^ DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60L);
        if (_liquiditySetupFetching
            || fetchKey == _liquiditySetupLowerFetchedFor)
        {
            return;
        }

        _liquiditySetupFetching = true;
        // The key is recorded before the await, so a second call during the fetch with the same
        // key is rejected even after the busy flag clears.
        _liquiditySetupLowerFetchedFor = fetchKey;
        try
        {
            DateTime start;
            IReadOnlyList<BELVEMEX.AI.Enterprise.Library.Models.CandleDto> fetched;
            try
            {
                start = DateTimeOffset.FromUnixTimeSeconds(alertTime).UtcDateTime;
                fetched = await _host.Fetcher.GetHistoricalDataAsync(fetchKey.Symbol, interval, start, DateTime.UtcNow);
                var tf = (long)interval.ToTimeSpan().TotalSeconds;
                var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // A candle is kept only if its open time plus the interval lies at or before now,
                // so the still-forming lower candle is left out.
                _liquiditySetupLowerCandles = fetched
                    .Where(c => (c.Time > 9_999_999_999L ? c.Time / 1000L : c.Time) + tf <= now)
                    .ToList();
                // Interval, symbol and alert time are set together after the candles, so the cache
                // matches as one set when the re-evaluation reads it.
                _liquiditySetupLowerInterval = interval;
                _liquiditySetupLowerSymbol = fetchKey.Symbol;
                _liquiditySetupLowerAlert = alertTime;
                // Re-evaluates with the new lower candles; if the state is still Alert
                // this calls back here, but the busy flag is still set, so no nested fetch starts.
                EvaluateLiquiditySetup();
            }
            catch (Exception ex)
            {
                // On failure the cache is left as it was and only a log line is written; the
                // fetched-for key stays set, so the same key is not retried.
                _host.Log($"ستاپِ نقدینگی: کندل\u200Cهای {ShortTf(interval)} گرفته نشد — {ex.Message}");
            }
        }
        finally
        {
            _liquiditySetupFetching = false;
        }
    }

    private void PublishLiquiditySetup(LiquidityReversalResult? result, string? message)
    {
        // Both collections are cleared first, so every publish rebuilds the rows from scratch.
        LiquiditySetupStages.Clear();
        LiquiditySetupFacts.Clear();
        if (result is null)
        {
            // With no result the message fills both summary and title, and every other text and
            // brush returns to its waiting default.
            LiquiditySetupSummary = message ?? string.Empty;
            LiquiditySetupStateTitle = message ?? string.Empty;
            LiquiditySetupSignalText = string.Empty;
            LiquiditySetupActionText = string.Empty;
            LiquiditySetupDirectionText = string.Empty;
            LiquiditySetupDirectionHint = string.Empty;
            LiquiditySetupProgressText = string.Empty;
            LiquiditySetupBadgeBrush = "#FF607D8B";
            LiquiditySetupTintBrush = "#FFF1F4F6";
            OnPropertyChanged(nameof(HasLiquiditySetupStages));
            return;
        }

        // The first stage that is Waiting or Failed is marked "now"; other non-confirmed,
        // non-off stages show as "wait".
        var current = result.Stages.FirstOrDefault(static s => s.Status is SetupStageStatus.Waiting or SetupStageStatus.Failed);
        for (var i = 0; i < result.Stages.Count; i++)
        {
            var stage = result.Stages[i];
            var key = stage.Status switch
            {
                SetupStageStatus.Confirmed => "done",
                SetupStageStatus.Failed => "fail",
                SetupStageStatus.Off => "off",
                _ => ReferenceEquals(stage, current) ? "now" : "wait",
            };
            // The last row is flagged so the view can treat the end of the stage list differently.
            LiquiditySetupStages.Add(new LiquiditySetupStageRow(
                stage.Number,
                stage.Title,
                key,
                stage.Detail,
                i == result.Stages.Count - 1));
        }
        OnPropertyChanged(nameof(HasLiquiditySetupStages));

        // Progress ignores stages that are off: 3 confirmed of 5 stages with 1 off reads "3 of 4".
        var total = result.Stages.Count(static s => s.Status != SetupStageStatus.Off);
        var passed = result.Stages.Count(static s => s.Status == SetupStageStatus.Confirmed);
        LiquiditySetupProgressText = $"{ToPersianDigits(passed)} از {ToPersianDigits(total)} مرحله";

        // Direction None counts as buy for the wording of the title and hint.
        var isSell = result.Direction == SetupDirection.Sell;
        var who = isSell ? "فروش" : "خرید";
        LiquiditySetupStateTitle = result.State switch
        {
            LiquidityReversalState.Signal => "سیگنالِ " + who,
            LiquidityReversalState.Alert => "آمادهٔ " + who + " — منتظرِ تأییدِ نهایی",
            LiquidityReversalState.WaitingForReturn => "منتظرِ بازگشت به FVG",
            LiquidityReversalState.WaitingForStructureShift => "منتظرِ تغییرِ ساختار",
            LiquidityReversalState.WaitingForLiquidity => "منتظرِ برخورد به سطحِ نقدینگی",
            LiquidityReversalState.NoTrend => "روند مشخص نیست",
            _ => "دادهٔ کافی نیست",
        };
        // Signal colours depend on direction; Alert has its own pair; all three waiting states
        // share one pair; everything else falls back to the default pair also used when there is
        // no result.
        var (badgeBrush, tintBrush) = result.State switch
        {
            LiquidityReversalState.Signal when isSell => ("#FFC62828", "#FFFFEBEE"),
            LiquidityReversalState.Signal => ("#FF2E7D32", "#FFE8F5E9"),
            LiquidityReversalState.Alert => ("#FFEF6C00", "#FFFFF3E0"),
            LiquidityReversalState.WaitingForReturn
                or LiquidityReversalState.WaitingForStructureShift
                or LiquidityReversalState.WaitingForLiquidity => ("#FF5E35B1", "#FFF3EFFB"),
            _ => ("#FF607D8B", "#FFF1F4F6"),
        };
        LiquiditySetupBadgeBrush = badgeBrush;
        LiquiditySetupTintBrush = tintBrush;
        // Only Alert and Signal show an arrow and a coloured direction; earlier states
        // show a grey "setup" label.
        var isArmed = result.State is LiquidityReversalState.Alert or LiquidityReversalState.Signal;
        LiquiditySetupDirectionText = result.Direction switch
        {
            SetupDirection.Sell when isArmed => "▼ فروش",
            SetupDirection.Buy when isArmed => "▲ خرید",
            SetupDirection.Sell => "ستاپ فروش",
            SetupDirection.Buy => "ستاپ خرید",
            _ => string.Empty,
        };
        // Before Alert the direction uses a neutral brush; from Alert on, sell and buy get their
        // own brushes.
        LiquiditySetupDirectionBrush = !isArmed ? "#FF90A4AE" : isSell ? "#FFC62828" : "#FF2E7D32";
        LiquiditySetupDirectionHint = isArmed
            ? "آمادهٔ " + who + ": قیمت به نقدینگی خورد، برگشت و به FVG رسید."
            : "این ستاپ خلاف روند است: بعد از برخورد قیمت به نقدینگی و برگشت، " + who + " پیشنهاد می\u200Cشود. هنوز سیگنال نیست.";

        // Fact lines are added only for values the engine provided, so the list can be empty.
        if (result.Trend != MarketTrend.None)
        {
            LiquiditySetupFacts.Add(result.Trend == MarketTrend.Bull ? "روند فعلی: صعودی" : "روند فعلی: نزولی");
        }

        if (result.TouchedLevel is { } touched)
        {
            LiquiditySetupFacts.Add($"{touched.Label} · {FormatSetupPrice(touched.Price)}");
        }

        // The FVG fact needs both bounds; one bound alone adds nothing.
        if (result.FvgBottom is { } fb && result.FvgTop is { } ft)
        {
            LiquiditySetupFacts.Add("FVG " + FormatSetupPrice(fb) + "–" + FormatSetupPrice(ft));
        }

        if (result.SuggestedStopLoss is { } sl)
        {
            LiquiditySetupFacts.Add("حدِ ضرر " + FormatSetupPrice(sl));
        }

        // Action text appears only for a Signal that carries an entry price.
        LiquiditySetupActionText = result.State == LiquidityReversalState.Signal && result.SignalPrice is { } sp
            ? "ورود حدودِ " + FormatSetupPrice(sp) + " · حدِ ضرر آن\u200Cسوی FVG · حدِ سود دستی"
            : string.Empty;
        LiquiditySetupSummary = result.Summary;
        // Only Signal and Alert produce signal text; in the Signal line a missing price or stop
        // formats as empty text.
        LiquiditySetupSignalText = result.State switch
        {
            LiquidityReversalState.Signal => $"{(result.Direction == SetupDirection.Sell ? "🔻 فروش" : "🔺 خرید")} {_host.Symbol} @ {result.SignalPrice:0.#####} — حدِ ضررِ پیشنهادی {result.SuggestedStopLoss:0.#####} (آن\u200Cسوی FVG)؛ حدِ سود دستی",
            LiquidityReversalState.Alert => $"⚠ {_host.Symbol} آمادهٔ {(result.Direction == SetupDirection.Sell ? "فروش" : "خرید")} — منتظرِ تأییدِ نهایی",
            _ => string.Empty,
        };
        // Log and status are raised only on entering Alert or Signal, not on every
        // re-evaluation in the same state.
        if (_liquiditySetupLastState != result.State
            && result.State is LiquidityReversalState.Alert or LiquidityReversalState.Signal)
        {
            _host.Log("ستاپِ نقدینگی: " + LiquiditySetupSignalText);
            _host.ShowStatus(LiquiditySetupSignalText);
        }
        // Stored after the check above, so repeated evaluations in the same state stay silent
        // until the state changes.
        _liquiditySetupLastState = result.State;
    }

    /// <summary>
    /// Setting an unchanged value returns early with no write or evaluation; otherwise all four
    /// option properties are raised, the file is written and the setup is re-evaluated.
    /// </summary>
    private void UpdateLiquiditySetupPrefs(LiquiditySetupViewModel.LiquiditySetupPreferences prefs)
    {
        // Record value equality compares all four fields, so a setter that yields the same record
        // does nothing.
        if (prefs == Prefs)
        {
            return;
        }
        _liquiditySetupPrefs = prefs;
        OnPropertyChanged(nameof(LiquiditySetupModeIndex));
        OnPropertyChanged(nameof(LiquiditySetupUsePremiumDiscount));
        OnPropertyChanged(nameof(LiquiditySetupUseKillZone));
        OnPropertyChanged(nameof(LiquiditySetupLowerTimeframeIndex));
        // A failed write is only logged; the new preferences stay in memory and are used anyway.
        if (!SettingsFile.Write(LiquiditySetupPreferencesPath, prefs, new JsonSerializerOptions()))
        {
            _host.Log("ستاپِ نقدینگی: تنظیمات ذخیره نشد");
        }

        EvaluateLiquiditySetup();
    }

    private static LiquiditySetupViewModel.LiquiditySetupPreferences LoadLiquiditySetupPreferences()
    {
        // Defaults: first mode, premium/discount and kill-zone filters off, and lower timeframe
        // index 1, which is five minutes.
        var defaults = new LiquiditySetupViewModel.LiquiditySetupPreferences(0, false, false, 1);
        try
        {
            // A missing or null file and any exception while reading all fall back to the
            // defaults.
            return SettingsFile.Read<LiquiditySetupViewModel.LiquiditySetupPreferences>(LiquiditySetupPreferencesPath) ?? defaults;
        }
        catch
        {
            return defaults;
        }
    }

    /// <summary>
    /// Positional record persisted as JSON; its value equality lets UpdateLiquiditySetupPrefs skip
    /// unchanged settings.
    /// </summary>
    private sealed record LiquiditySetupPreferences(
        int ModeIndex,
        bool UsePremiumDiscount,
        bool UseKillZone,
        int LowerTimeframeIndex);
}
