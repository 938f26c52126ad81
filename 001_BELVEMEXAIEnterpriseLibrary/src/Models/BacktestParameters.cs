using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Services;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Run settings for one backtest. Most members are init-only; EnabledKillZones and KillZoneWindows
/// are settable after construction.
/// </summary>
public sealed class BacktestParameters
{
    /// <summary>
    /// No default is set, so this stays null unless the caller supplies it.
    /// </summary>
    public string Venue { get; init; }

    public string Product { get; init; }

    public string Environment { get; init; }

    public string Symbol { get; init; } = "BTCUSDT";

    public KlineInterval Timeframe { get; init; } = KlineInterval.OneHour;

    /// <summary>
    /// TP/SL-scan timeframe (manifest §6 mechanism (D), "سوئیچ ControlTF"). When
    /// <see cref="EnableTpSlTf"/> is true and this is set, the TP/SL candle resolver
    /// swaps its scanning source from <c>Timeframe</c> (InpTF) to this value while
    /// structural presence (D3 path-between-MSS-and-entry) and ATR checks still use
    /// the execution TF's KZ-contextual ceiling. When false, TP/SL scans the execution
    /// TF candle-by-candle (default behavior, byte-unchanged).
    /// </summary>
    public KlineInterval? TpSlTf { get; init; }

    public bool EnableTpSlTf { get; init; }

    /// <summary>Backward-compat alias — earlier saved BacktestParameters bundles may carry
    /// this property name. Deserialization reads <c>StructureTimeframe</c> into <see cref="TpSlTf"/>.</summary>
    [Obsolete("Use TpSlTf. Kept for stored-params backward compat.")]
    public KlineInterval? StructureTimeframe { get => TpSlTf; init => TpSlTf = value; }

    /// <summary>
    /// Falls back to the execution Timeframe unless the switch is on and a TpSlTf value exists, so
    /// callers can always read a concrete interval.
    /// </summary>
    public KlineInterval EffectiveTpSlTf
        => EnableTpSlTf && TpSlTf is { } tf ? tf : Timeframe;

    [Obsolete("Use EffectiveTpSlTf.")]
    public KlineInterval EffectiveStructureTimeframe => EffectiveTpSlTf;

    /// <summary>
    /// False when TpSlTf equals Timeframe, even if the switch is on, because scanning the same
    /// interval changes nothing.
    /// </summary>
    public bool IsTpSlTfActive
        => EnableTpSlTf && TpSlTf is { } tf && tf != Timeframe;

    [Obsolete("Use IsTpSlTfActive.")]
    public bool IsMultiTimeframeEnabled => IsTpSlTfActive;

    /// <summary>
    /// Inclusive start timestamp (UTC) of the backtest period. The ctrader provider
    /// pages from this boundary forward; defaults to a 1-year lookback when unset.
    /// </summary>
    public DateTime StartDateUtc { get; init; }

    /// <summary>
    /// Inclusive end timestamp (UTC) of the backtest period. Defaults to "now" when unset.
    /// </summary>
    public DateTime EndDateUtc { get; init; }

    /// <summary>
    /// No default is set, so this is null unless the caller supplies a set.
    /// </summary>
    public HashSet<TradingSetupType> EnabledSetups { get; init; }

    public IctPhaseFlags EnabledIctPhases { get; init; } = IctPhaseFlags.All;

    /// <summary>
    /// "Structure Break" step. When true, MSS requires a genuine structure break — a
    /// wick or body close that crosses the most recent confirmed swing in the trade
    /// direction, donchian-style. When false (ICT default), keep the looser "delivery
    /// candle anywhere in impulse" allowance. Off by default so existing parameter sets
    /// and walk-forward results stay reproducible.
    /// </summary>
    public bool UseStructureBreakMss { get; init; }

    public decimal IctFvgOverlapBufferPct { get; init; }

    public TrendDetectionMode TrendMode { get; init; }

    public decimal MinTrendStrengthRatio { get; init; }

    public bool IctMssEntryMode { get; init; }

    /// <summary>
    /// MSS body-size qualifier: |MSS body| must be > this × avg body of recent candles.
    /// The window is wide enough to drown out a pre-shock calm spell so that a
    /// liquidation/impulse candle still qualifies as the breakout candle it really is —
    /// classic TA range-breakout signals work this way (e.g., a long bar next to a
    /// consolidation cluster). The same window drives the pre-MSS swing-walkback
    /// exhaustion check, with a tighter inner threshold
    /// (lowN = <c>IctMssAvgBodyLowWindow</c>, high = <c>MssMinBodyMultiplier × IctMssAvgBodyHighMultiplier</c>).
    /// </summary>
    public decimal IctMssMinBodyMultiplier { get; init; } = 1.0m;

    /// <summary>
    /// When true, a limit order is placed at CE and evaluated for up to
    /// <see cref="MakerEntryMaxWaitCandles"/> candles. If price doesn't reach CE within
    /// that window, the entry is cancelled (no trade). Entry and exit fees both use the
    /// maker fee rate; exit slippage is zero (limit fill = exact TP/SL price).
    /// </summary>
    public bool MakerEntryEnabled { get; init; }

    /// <summary>
    /// Maximum candles to wait for a maker limit entry at CE before cancelling.
    /// Only used when <see cref="MakerEntryEnabled"/> is true. Default 3.
    /// </summary>
    public int MakerEntryMaxWaitCandles { get; init; } = 3;

    /// <summary>
    /// Candles consumed before signals are evaluated.
    /// </summary>
    public int WarmupCandles { get; init; } = 50;

    /// <summary>
    /// When true, the master can consult the ZigZag watcher to decide whether
    /// the counting-rule trend should be flipped. When false, the watcher's events
    /// are recorded for analytics but never change the trend used to filter signals.
    /// </summary>
    public bool ZigZagConTfEnabled { get; init; }

    /// <summary>
    /// Minimum timeframe the ZigZag SwingStrengthSelector uses for its 5-checkpoint
    /// climb (low-TF → high-TF). Null = no floor (climb starts at M15, weakest).
    /// Setting to H1 means climb starts at H1 and stops at D1, etc.
    /// </summary>
    public KlineInterval? ZigZagConTimeframe { get; init; }

    /// <summary>
    /// ZigZag SwingStrength (legacy / non-advanced mode).
    /// </summary>
    public int SwingStrength { get; init; } = 5;

    /// <summary>
    /// Per-TF InpTF setting (legacy / non-advanced mode). The value specified for the
    /// current <c>Timeframe</c> drives <see cref="SwingStrength"/> at master init. Other
    /// entries are kept for save/restore so switching <c>Timeframe</c> doesn't lose
    /// your manual input.
    /// </summary>
    public IReadOnlyDictionary<KlineInterval, int> ZigZagInpTfStrength { get; init; }
        = ZigZagTrendService.DefaultStrengthByTimeframe;

    /// <summary>
    /// Per-TF override for ConTF strength (legacy / non-advanced mode). Each gauge is
    /// queried at its OWN configured value regardless of which TF is currently in InpTF.
    /// The master picks the lowest TF that confirms (i.e. has
    /// <c>IsConfirmed &amp;&amp; LatestMssSource is not null</c>).
    /// </summary>
    public IReadOnlyDictionary<KlineInterval, int> ZigZagConTfStrength { get; init; }
        = ZigZagTrendService.DefaultStrengthByTimeframe;

    /// <summary>
    /// Kill zones that open a signal window; trades opened outside the set are skipped
    /// at the entry site. <see cref="SkipKillZoneFilter"/> overrides this field for
    /// broader diagnostic windows.
    /// </summary>
    public HashSet<IctKillZoneType>? EnabledKillZones { get; set; }

    /// <summary>
    /// UTC boundaries for the built-in (drawn) kill zones (rule (a)). Editable from the
    /// Backtest panel; defaults match the standard ICT session windows. ICT Silver Bullet
    /// zones remain at their standardized YAML times (rule ICT_Scalping_Strategy).
    /// </summary>
    public KillZoneWindows KillZoneWindows { get; set; }

    /// <summary>
    /// Diagnostic toggle — when true, the Kill Zone gate at entry is skipped entirely so
    /// signals form regardless of session. Used to gather data outside Kill Zone windows
    /// (e.g., weekend / Asia session). NEVER enable this for a real ICT trading run.
    /// </summary>
    public bool SkipKillZoneFilter { get; init; }

    /// <summary>Obsolete: EMA200 trend gate removed per manifest (Counting/ZigZag drive trend only).</summary>
    [Obsolete("EMA200 filter removed per manifest; trend uses Counting/ZigZag only.")]
    public bool UseEma200TrendFilter { get; init; }

    /// <summary>
    /// When true, an opposite-direction TZ+MSS+FVG+CE+Freshness signal that fires while
    /// an existing trade is still open closes the existing trade at the current
    /// candle's close (re-entry trail), instead of the new setup being skipped. The
    /// new trade then opens on the next iteration through the master flow. Default off
    /// preserves previous behaviour.
    /// </summary>
    public bool EnableSaveProfit { get; init; }

    /// <summary>
    /// When true, signals/pending setups expire at the current Kill Zone's end boundary
    /// instead of running until MaxSignalLifetimeCandles. So a BUY whose TZ+MSS+FVG+CE form
    /// at 09:57 London expires at 10:00 — even if the 10-candle lifetime would otherwise
    /// extend to 11:00. Manifest's "خروج از زمان TF Switch" rule.
    /// </summary>
    public bool ExpireAtKillZoneEnd { get; init; }

    /// <summary>
    /// SL-move adaptation and dynamic staged exit are two mutually-exclusive exit strategies
    /// selected via this enum. Pick <see cref="ExitStrategy.SlMove"/> to run the existing
    /// adaptation cascade (BE at PartialRR, Trail1 at Trail1RR, Trail2/3 from structural levels);
    /// pick <see cref="ExitStrategy.StagedExit"/> to close <c>StagedExitFraction</c> of the
    /// position at each staged target. <see cref="ExitStrategy.FixedTarget"/> disables all SL
    /// movement (Step 6) — Step 4 recording continues. <see cref="ExitStrategy.None"/> runs no
    /// Step 4 or Step 6; the trade rides purely to initial SL, final TP, or window-end mark.
    /// </summary>
    public ExitStrategy ExitMode { get; init; }

    /// <summary>
    /// This flag sits beside ExitMode; the shown code does not tie the two together.
    /// </summary>
    public bool EnableStagedExit { get; init; }

    /// <summary>
    /// First staged target expressed in multiples of the initial risk (R).
    /// </summary>
    public decimal StagedExitFirstTargetR { get; init; } = 2.0m;

    /// <summary>
    /// Fraction of the position closed at each staged target; 0.5 closes half.
    /// </summary>
    public decimal StagedExitFraction { get; init; } = 0.5m;

    /// <summary>
    /// Reference upper bound for the per-trade margin formula. Margin is computed
    /// as <c>min(MaxPositionNotionalUsd, equity × MaxMarginPercent/100) / Leverage</c>.
    /// Set to a large value (e.g. 1e15) to let the percent cap be the sole governor;
    /// set to a small value to add a secondary absolute cap.
    /// </summary>
    public decimal MaxPositionNotionalUsd { get; init; }

    /// <summary>
    /// When true, a candidate signal that would push total locked margin above
    /// <see cref="MaxMarginPercent"/> of <c>runningCapital</c> is rejected outright. The
    /// candle is consumed for cooldown but no trade row is appended. Stops the run from
    /// silently opening oversized positions when an account is thinned by losses.
    /// </summary>
    public bool ReduceOnMarginCap { get; init; }

    /// <summary>
    /// No default is set, so this is 0 unless configured.
    /// </summary>
    public int MaxOpenPositions { get; init; }

    public int MaxMssAgeCandles { get; init; }

    public decimal MinFvgWidthPercent { get; init; }

    public decimal InitialCapital { get; init; } = 10_000m;

    /// <summary>
    /// Per-trade margin ceiling, as a percentage of <c>runningCapital</c> (e.g. <c>33m</c> = 33%,
    /// <c>45.5m</c> = 45.5%). Applied non-strictly: the head trade always opens; subsequent
    /// trades are skipped when adding their margin would exceed this percent of runningCapital.
    /// </summary>
    public decimal MaxMarginPercent { get; init; } = 70.0m;

    /// <summary>
    /// Percentages, so 2.0 means 2% of equity.
    /// </summary>
    public decimal MaxRiskPerTradePercent { get; init; } = 2.0m;
    public decimal IctMaxRiskPercent { get; init; } = 3.0m;
    /// <summary>
    /// Default 1 means margin equals notional in the margin formula above.
    /// </summary>
    public int Leverage { get; init; } = 1;

    /// <summary>
    /// Used in place of risk-based sizing while UseFixedQuantity is true, which is the default.
    /// </summary>
    public decimal FixedQuantity { get; init; } = 0.01m;

    public bool UseFixedQuantity { get; init; } = true;

    /// <summary>
    /// Fractional rates, not percents: 0.00055 is 0.055% of notional per leg.
    /// </summary>
    public decimal EntryFeeRate { get; init; } = 0.00055m;

    public decimal ExitFeeRate { get; init; } = 0.00055m;

    public int MaxSignalLifetimeCandles { get; init; } = 100;

    /// <summary>Partial-take-profit multiple of the stop distance (e.g. 1.5 → 1.5 × SL distance from entry).</summary>
    public decimal Tp1Multiplier { get; init; } = 2.0m;

    /// <summary>
    /// Hard CAP on the TP distance as a multiple of SL distance (e.g. 4.0 → 4× SL).
    /// As of the manifest RR review, the engine no longer uses this for TP placement —
    /// TP2 placement now follows the manifest's "Range Ceiling → Dynamic Max" rule
    /// (`ComputeRangeCeilingDynamicTp`), with the Hammer SL as Theory A's divisor.
    /// Field is preserved so existing parameter sets and saved backtest bundles still
    /// deserialize cleanly; it has no effect on TP placement in the current code.
    /// </summary>
    public decimal TpMultiplier { get; init; } = 4.0m;

    /// <summary>
    /// Theory-A: when true, TP2 is capped at the structurally-nearest ZigZag swing extreme in
    /// the trade direction (Theory B), so the trade doesn't target a level past an
    /// already-visible swing. Setting false reverts to the manifest-faithful Dynamic Max TP
    /// path — fine for backtest comparison, not recommended for live ICT trading.
    /// </summary>
    public bool CapTpAtPreviousSwing { get; init; } = true;

    /// <summary>
    /// Minimum reward-to-risk ratio a setup must offer.
    /// </summary>
    public decimal MinAcceptableRR { get; init; } = 1.8m;

    public int MaxScanLookbackCandles { get; init; } = 300;

    /// <summary>
    /// Percent of equity.
    /// </summary>
    public decimal DailyLossLimitPercent { get; init; } = 5.0m;

    public bool HardDailyLossLimit { get; init; } = true;

    public bool SkipWeekends { get; init; } = true;

    public bool PessimisticTpSlConflict { get; init; } = true;

    public bool EnforceCooldown { get; init; } = true;

    /// <summary>
    /// Cooldown length in seconds; only applies while EnforceCooldown is true.
    /// </summary>
    public int CooldownSeconds { get; init; } = 300;

    public bool EnforceConsumedFvg { get; init; } = true;

    public bool EnableSingleDirectionPerSymbol { get; init; } = true;

    [Obsolete("TP/SL sanity is now hardcoded in all engines (data integrity).")]
    public bool EnableTpSlSanityValidation { get; init; } = true;

    [Obsolete("Post-slippage TP validation is now hardcoded in all engines.")]
    public bool EnablePostSlippageTpValidation { get; init; } = true;

    public decimal SignalFreshnessMaxPct { get; init; } = 1.5m;

    public decimal SlBufferPercent { get; init; } = 0.5m;

    public bool DelayEntryToNextCandle { get; init; } = true;

    /// <summary>
    /// When true, ICT (Range/MSS-Mix) entries — phases 7-8 firing through the trigger
    /// branch — wait for price to pierce the existing CE target (qualifying wick on a
    /// Buy, qualifying low on a Sell) rather than firing at the touch candle's open.
    /// Structure-Break entries (phases 4-5) are unaffected; they use their own
    /// manifest-faithful breakout-pierce trigger.
    /// Default <c>true</c> — restores ICT_Scalping_Strategy phase 7-8 ("price reaches CE")
    /// which was master-only before this flag was introduced (raw ReEntry fixture went
    /// 5 Buy / 0 Sell on master M5, 51279..76921). Set <c>false</c> to get the
    /// enter-on-first-touch behaviour SB uses; this variant was net-negative on
    /// master winning fixtures (was -$119.58 / BreakEven=2 on 51279..76921).
    /// </summary>
    public bool IctEnterOnTouchCe { get; init; } = true;

    /// <summary>
    /// SlippagePercent and ExitSlippagePercent are percentages, so 0.02 means 0.02% of price.
    /// </summary>
    public decimal SlippagePercent { get; init; } = 0.02m;

    public decimal ExitSlippagePercent { get; init; } = 0.01m;

    /// <summary>
    /// Paper-mode exit-fill slippage for TP/SL hits. When false, TP hits fill at EXACT
    /// <c>trade.TakeProfit</c> (and SL hits at <c>trade.StopLoss</c>) WITHOUT
    /// <c>ExitSlippagePercent</c> or any swing-side bump — cleanest paper results.
    /// The sanity check still applies: a TP above current close is redirected to the
    /// OPPOSITE side via <c>GuessExitPrice</c> so the trade never closes as a clean win.
    /// </summary>
    public bool EnablePaperExitSlippage { get; init; }

    /// <summary>
    /// Minimum expected TP1 profit as a multiple of round-trip cost (entry + exit fees).
    /// Setups with TP1 profit below <c>cost × MinProfitabilityCostMultiple</c> are skipped.
    /// Set to 0 to disable the filter.
    /// </summary>
    public decimal MinProfitabilityCostMultiple { get; init; }

    /// <summary>
    /// Skip signals that fire during the 20:30-22:30 UTC window (degenerate liquidity /
    /// post-close-spread bars). Backtest engine filters detected signals before execution.
    /// Live uses real candles so no virtual-candle issue exists.
    /// </summary>
    public int? DeadHoursUtcStart { get; init; }
    /// <summary>
    /// Both ends are nullable UTC hour settings; no window is applied when they are unset.
    /// </summary>
    public int? DeadHoursUtcEnd   { get; init; }

    /// <summary>
    /// Percent charged per funding interval, e.g. 0.01% every 8 hours.
    /// </summary>
    public decimal FundingRatePercent { get; init; } = 0.01m;

    public int FundingIntervalHours { get; init; } = 8;

    /// <summary>
    /// Default <c>true</c>. Set <c>false</c> for the manifest's marketable-LIMIT entry model:
    /// every entry fills at <c>signal.CePrice</c> (overshoot bars are filtered by
    /// the Step 7 FreshnessFilter, not by hammer-style auto-promotion).
    /// </summary>
    public bool AutoDetectEntryOrderType { get; init; } = true;

    /// <summary>
    /// Fractional maker rate, 0.0002 = 0.02%, used in place of the entry and exit rates for maker
    /// entries.
    /// </summary>
    public decimal MakerFeeRate { get; init; } = 0.0002m;

    /// <summary>
    /// Ratio, not percent: 0.95 allows up to 95% utilization.
    /// </summary>
    public decimal MaxMarginUtilization { get; init; } = 0.95m;

    public bool CompoundEquityInPositionSizing { get; init; } = true;

    public decimal MinRiskPercent { get; init; } = 0.15m;

    /// <summary>
    /// ATR-based legacy fallback for the per-step nominal entry floor (manifest §6 Important
    /// Req — "No fixed point thresholds"). Manifest §2 specifies Nominal Entry at depth 0
    /// = `MSS + IcmStep × 0.2` (a fixed 20% step from MSS), but real-data simulation
    /// found this often produces a near-zero divisor for SL math on a clean fractal-high
    /// MSS, which spikes `PosSize` to multi-thousand contracts and blows the equity curve.
    /// When this flag is <c>true</c>, the simulation overrides the manifest's fixed-step
    /// path with `Nominal = MSS + min(IcmStep, ATR14 × AtrMinRiskFactor) × 0.2`,
    /// preventing the runaway-leverage edge case. Default <c>true</c> matches pre-existing
    /// behavior byte-for-byte so walk-forward fingerprints are reproducible.
    /// Set to <c>false</c> to follow the manifest's literal formula.
    /// </summary>
    public bool UseDynamicMinRisk { get; init; } = true;

    /// <summary>
    /// Multiplier on ATR14 in the dynamic nominal-entry floor; only read while UseDynamicMinRisk is
    /// true.
    /// </summary>
    public decimal AtrMinRiskFactor { get; init; } = 0.30m;

    /// <summary>
    /// Enables the stale-signal filter for promoted LIMIT entries.
    /// See <c>StaleSignalFilter</c>.
    /// </summary>
    public bool EnableStaleSignalFilter { get; init; } = true;

    /// <summary>
    /// Strict-timing buffer added to the CE price for the fresh-candle evaluation.
    /// Default <c>0.0005</c> = 0.05% per the blueprint.
    /// </summary>
    public decimal StaleSignalBuffer { get; init; } = 0.0005m;

    /// <summary>
    /// When <c>true</c>, per-trade margin is computed against the live
    /// cash balance (running capital + Σ realized NetPnl of closed trades) instead
    /// of <see cref="InitialCapital"/>. Mirrors a production engine calling
    /// <c>acc.EquityData.Balance</c> at signal time — losses compress margin on
    /// subsequent trades, profits compound. <c>Σ MarginUsdt(open) ≤ Balance</c>
    /// is asserted as a hard cap.
    /// </summary>
    public bool UseRealtimeEquity { get; init; } = true;
}
