using System.Text.Json;
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// One simulated trade: recorded prices, PnL, costs, step audit data, and derived display helpers.
/// Sequence and the running balances are settable; everything else is set once.
/// </summary>
public sealed class BacktestTrade
{
    /// <summary>True if the trade had a partial exit (50% close at mid-score SL move).</summary>
    public bool? ScaledOut { get; init; }
    /// <summary>Exact quantity closed at scale-out (null if no scale-out).</summary>
    public decimal? ScaleOutQuantity { get; init; }
    /// <summary>Original position quantity at entry (for verification scale-out = OriginalQty - ScaleOutQty).</summary>
    public decimal? OriginalQuantity { get; init; }
    /// <summary>Original stop loss at entry time (before SL movement at score 3).</summary>
    public decimal? OriginalStopLoss { get; init; }
    /// <summary>Exact actual fill price at scale-out (TP price, not close price).</summary>
    public decimal? ScaleOutPrice { get; init; }
    /// <summary>Exact Unix timestamp (ms) when the scale-out occurred.</summary>
    public long? ScaleOutAtUnix { get; init; }
    /// <summary>Realized PnL from the scaled-out quantity.</summary>
    public decimal? ScaleOutRealizedPnl { get; init; }
    /// <summary>
    /// Price the entry aimed for, kept beside EntryPrice so the fill difference can be audited.
    /// </summary>
    public decimal? IntendedEntryPrice { get; init; }
    /// <summary>Running balance snapshot at the moment this entry was committed.</summary>
    public decimal? EquityAtEntry { get; init; }
    /// <summary>Open bar timestamp of the entry candle (ms). Used to recompute prevAtr deterministically.</summary>
    public long? EntryCandleTimeUnix { get; init; }
    /// <summary>ATR(14) / Nominal entry pct at the entry candle.</summary>
    public decimal? Atr14PctAtEntry { get; init; }
    /// <summary>
    /// True ONLY when the limit order at CE actually filled before the
    /// 3-candle timeout. false is the maker-timeout miss case where the trade fell back
    /// to the MSS-gap stop as a market entry.
    /// </summary>
    public bool? WasMakerEntry { get; init; }
    /// <summary>
    /// Live parity – Close price of the candle immediately preceding the entry candle.
    /// Used by the Step 7 fastmaths-formula freshness check (LONG: prevClose &lt; CE and
    /// lastClose &gt; CE; SHORT mirrored). Recorded in the trade log but NOT persisted
    /// to <c>BacktestPersistenceService</c> SQL — the regression bundle does not depend
    /// on this field, so no schema bump is needed.
    /// </summary>
    public decimal? PrevCandleClose { get; init; }
    /// <summary>Entry-leg fee charged for this trade. Null on trades recorded before this field was wired in.</summary>
    public decimal? EntryFeeCharged { get; init; }
    /// <summary>Exit-leg fee charged for this trade. Null on trades recorded before this field was wired in.</summary>
    public decimal? ExitFeeCharged { get; init; }
    /// <summary>Slippage cost charged at the exit fill. Null on trades recorded before this field was wired in.</summary>
    public decimal? ExitSlippageCost { get; init; }
    /// <summary>
    /// Timestamps for when MAE and MFE were reached; null when not recorded.
    /// </summary>
    public long? MaeAtUnix { get; init; }
    public long? MfeAtUnix { get; init; }
    /// <summary>
    /// Stored only for older records; the EMA200 gate itself is marked obsolete in the parameters.
    /// </summary>
    public bool? Step0Ema200Confirmed { get; init; }
    public string? Step0Ema200Description { get; init; }

    public TradingSetupType SetupType { get; init; }

    public SetupDirection Direction { get; init; }

    /// <summary>
    /// JSON snapshot of the ZigZag state at the time this trade was opened.
    /// Null when the backtest ran with ZigZag disabled (default).
    /// </summary>
    public string? ZigZagSnapshotJson { get; init; }

    public decimal EntryPrice { get; init; }

    public decimal ExitPrice { get; init; }

    public decimal StopLoss { get; init; }

    public decimal TakeProfit1 { get; init; }

    /// <summary>
    /// Nullable because TP2 is not always computed; see Tp2Source.
    /// </summary>
    public decimal? TakeProfit2 { get; init; }

    /// <summary>
    /// Entry and exit times are Unix milliseconds; EntryTimeUtc and ExitTimeUtc decode them.
    /// </summary>
    public long EntryTimeUnix { get; init; }

    public long ExitTimeUnix { get; init; }

    public int EntryCandleIndex { get; init; }

    public int ExitCandleIndex { get; init; }

    /// <summary>
    /// Drives IsWin, IsLoss, IsBreakEven and IsExpired below.
    /// </summary>
    public SignalTheoreticalResult Result { get; init; }

    public decimal RiskRewardRatio { get; init; }

    public decimal GrossPnl { get; init; }

    public decimal NetPnl { get; init; }

    public decimal NetPnlPercent { get; init; }

    public decimal TradeCost { get; init; }

    public decimal SlippageCost { get; init; }

    public decimal FundingCost { get; init; }

    /// <summary>
    /// Fee rates actually used, which may be the maker rate rather than the configured taker rates.
    /// </summary>
    public decimal AppliedEntryFeeRate { get; init; }

    public decimal AppliedExitFeeRate { get; init; }

    /// <summary>
    /// MAE and MFE are price distances, not percentages; the label and tooltip helpers divide them
    /// by SL and TP distance and by entry price.
    /// </summary>
    public decimal MaxAdverseExcursion { get; init; }

    public decimal MaxFavorableExcursion { get; init; }

    public decimal Quantity { get; init; }

    // ── Live-trading calculator helpers (Step 8/9) ──────────────────────
    //
    // The simulation NEVER calls these — every recorded number above is the source of
    // truth for the historical trades. These are pure derived properties used by the
    // trade log title-bar recalc and (eventually) the Live executor's Step 8 / Step 9
    // pre-execution re-validation and post-entry recap. They consume the instant-
    // recorded data captured at trade open and combine it with current market state
    // (last fill price, current SL, recomputed TPs) to answer the user's questions:
    //   • "why did I only open X instead of Y?"  — show EntryNotionalUsdt + EntryMarginUsdt
    //   • "what did I get back?"                  — show MarginReturnedUsdt + CapitalReturnedUsdt
    //   • "what changed since my plan?"            — recompute against current SL/TP

    /// <summary>
    /// Total USDT exposure at entry: <c>EntryPrice × Quantity</c>. This is the number
    /// the user reads as "my position is worth $X on the exchange" — what they pay
    /// out of their balance to BUY (or short) the contracts. Use this to ask "why
    /// did my position cost more than I expected?" The simulation never overwrites
    /// this; live Step 9 uses it to confirm an order's actual notional matches the
    /// intended exposure.
    /// </summary>
    public decimal EntryNotionalUsdt => EntryPrice * Quantity;

    /// <summary>
    /// Margin reserved at entry: <c>EntryNotionalUsdt / Leverage</c>. With Leverage=1
    /// this is identical to <see cref="EntryNotionalUsdt"/>; with Leverage=5 a $5,000
    /// position locks only $1,000 margin. Use this to answer "how much money was
    /// actually deducted from my wallet to open this trade?" — NOT the same as
    /// notional. Live Step 8.3 (margin re-validation) compares this against current
    /// wallet × MarginPercentage to decide whether to SKIP the trade.
    /// </summary>
    public decimal EntryMarginUsdt
        => Leverage > 0 ? EntryNotionalUsdt / Leverage : EntryNotionalUsdt;

    /// <summary>
    /// Total USDT released back to the wallet at close: locked margin + realized PnL.
    /// <c>EntryMarginUsdt + NetPnl</c>. WIN math: margin + profit. LOSS math:
    /// margin − |loss|. Use this to answer "did I get my margin back plus or minus
    /// profit?". Live Step 9.2 fill recap uses this same number against actual fills
    /// to validate the wallet refund direction.
    /// </summary>
    public decimal MarginReturnedUsdt => EntryMarginUsdt + NetPnl;

    /// <summary>
    /// Entry notional plus realized PnL: <c>EntryNotionalUsdt + NetPnl</c>. Used where
    /// the term "capital" matches the user-facing "my money" framing.
    /// </summary>
    public decimal CapitalReturnedUsdt => EntryNotionalUsdt + NetPnl;
    /// <summary>
    /// Settable after construction so balances and ordering can be filled in once the trade
    /// sequence is known.
    /// </summary>
    public int Sequence { get; set; }

    /// <summary>Account balance immediately before this trade.</summary>
    public decimal RunBalanceBefore { get; set; }

    /// <summary>Account balance immediately after this trade.</summary>
    public decimal RunBalanceAfter { get; set; }

    /// <summary>NetPnl as a percentage of account balance before this trade.</summary>
    public decimal NetPnlPercentEquity => RunBalanceBefore > 0
        ? (NetPnl / RunBalanceBefore) * 100m
        : 0m;

    // ── Trend visuals helper (derived, no storage) ────────────────────
    // Reads ZigZagSnapshotJson lazily to compute display strings for the trade log.
    public string TrendIcon
    {
        get
        {
            // Null or empty snapshot and any parse failure both render the neutral dash, so a
            // malformed row never breaks the trade log.
            if (string.IsNullOrEmpty(ZigZagSnapshotJson)) return "—";
            try
            {
                using var doc = JsonDocument.Parse(ZigZagSnapshotJson);
                if (doc.RootElement.TryGetProperty("Direction", out var dirEl))
                {
                    // Direction may be stored as a number or as an enum name; both forms map to 1
                    // Up, 2 Down, 0 Range.
                    int dirInt = ReadEnumIntFromJson(dirEl,
                        ("Up", 1), ("Down", 2), ("Range", 0));
                    return dirInt switch
                    {
                        1 => "▲", // Up
                        2 => "▼", // Down
                        _ => "—", // Range
                    };
                }
            }
            catch { /* silent fallback */ }
            return "—";
        }
    }

    /// <summary>
    /// Accepts numeric or named enum values; an unknown name or any other JSON kind yields 0, which
    /// callers show as Range.
    /// </summary>
    private static int ReadEnumIntFromJson(
        System.Text.Json.JsonElement el,
        params (string name, int value)[] mapping)
    {
        // GetInt32 throws when the number does not fit an int; callers catch that.
        if (el.ValueKind == System.Text.Json.JsonValueKind.Number) return el.GetInt32();
        if (el.ValueKind == System.Text.Json.JsonValueKind.String)
        {
            var s = el.GetString();
            foreach (var (name, val) in mapping)
                if (name == s) return val;
        }
        return 0;
    }

    /// <summary>
    /// Returns "?" for null strings, non-int numbers or other kinds so the summary line still
    /// builds.
    /// </summary>
    private static string ReadEnumStringFromJson(System.Text.Json.JsonElement el)
    {
        if (el.ValueKind == System.Text.Json.JsonValueKind.String)
            return el.GetString() ?? "?";
        if (el.ValueKind == System.Text.Json.JsonValueKind.Number)
        {
            // Reverse-lookup KlineInterval int → name
            try
            {
                var intVal = el.GetInt32();
                // An int with no matching KlineInterval member prints as the bare number, not "?".
                return ((KlineInterval)intVal).ToString();
            }
            catch { return "?"; }
        }
        return "?";
    }

    public string TrendSummary
    {
        get
        {
            // The empty-snapshot message differs from a parse failure so the two cases stay
            // distinguishable in the log.
            if (string.IsNullOrEmpty(ZigZagSnapshotJson))
                return "روش شمارشی (master) — Layer 1 ZigZag غیرفعال.";
            try
            {
                using var doc = JsonDocument.Parse(ZigZagSnapshotJson);
                var root = doc.RootElement;
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("🧭 Layer 1 — ابزار زیگزاگ");
                if (root.TryGetProperty("InpTf", out var inp))
                {
                    // GetProperty throws when Direction, Timeframe or Strength is absent; the
                    // catch below turns that into the error text instead of a partial summary.
                    int dirInt = ReadEnumIntFromJson(inp.GetProperty("Direction"), ("Up", 1), ("Down", 2), ("Range", 0));
                    sb.AppendLine($"InpTF: {ReadEnumStringFromJson(inp.GetProperty("Timeframe"))} | قدرت = {inp.GetProperty("Strength").GetInt32()} | جهت = {DirToText(dirInt)}");
                    if (inp.TryGetProperty("Reasoning", out var r)) sb.AppendLine($" {r.GetString()}");
                }
                // An explicit JSON null ConTf is skipped as if absent.
                if (root.TryGetProperty("ConTf", out var con) && con.ValueKind != System.Text.Json.JsonValueKind.Null)
                {
                    int dirInt = ReadEnumIntFromJson(con.GetProperty("Direction"), ("Up", 1), ("Down", 2), ("Range", 0));
                    sb.AppendLine($"ConTF: {ReadEnumStringFromJson(con.GetProperty("Timeframe"))} | قدرت = {con.GetProperty("Strength").GetInt32()} | جهت = {DirToText(dirInt)}");
                    if (con.TryGetProperty("Reasoning", out var r)) sb.AppendLine($" {r.GetString()}");
                }
                if (root.TryGetProperty("Reasoning", out var masterR))
                    sb.AppendLine($"نتیجه: {masterR.GetString()}");
                return sb.ToString().TrimEnd();
            }
            catch (Exception ex)
            {
                // Shows the exception message in place of the summary rather than throwing from a
                // property getter.
                return "خطای parse snapshot: " + ex.Message;
            }
        }
    }

    private static string DirToText(int d) => d switch
    {
        1 => "صعودی ▲",
        2 => "نزولی ▼",
        _ => "Range —",
    };

    // ── MAE/MFE label & detail helpers (derived, no storage) ──────
    private decimal SlDistance => Math.Abs(EntryPrice - StopLoss);
    /// <summary>
    /// Measured against TP1, not TP2.
    /// </summary>
    private decimal TpDistance => Math.Abs(TakeProfit1 - EntryPrice);
    public string MaeMfeLabel
    {
        get
        {
            var slDist = SlDistance;
            var tpDist = TpDistance;
            // Ratios fall back to 0 when a distance is zero, so a trade with SL at entry never
            // divides by zero. Example: MAE 300 against SL distance 150 gives 2.0, which exceeds
            // 1.5.
            var maeRatio = slDist > 0 ? MaxAdverseExcursion / slDist : 0m;
            var mfeRatio = tpDist > 0 ? MaxFavorableExcursion / tpDist : 0m;

            // Order by MAE severity (most informative first):
            if (maeRatio > 1.5m)                          return "⚡ SL زیر فشار";
            // Checks run in order and the first match wins, so a trade with MAE over 1.5× SL is
            // labelled by MAE even if its MFE is also high.
            if (IsWin && mfeRatio > 1.5m)                  return "🎯 TP زود بسته";
            if (IsLoss && mfeRatio > 0.8m)                 return "😢 برگشت خورد";
            return "✅ عادی";
        }
    }

    public string MaeMfeTooltip
    {
        get
        {
            var slDist = SlDistance;
            var tpDist = TpDistance;
            var maeRatio = slDist > 0 ? MaxAdverseExcursion / slDist : 0m;
            var mfeRatio = tpDist > 0 ? MaxFavorableExcursion / tpDist : 0m;
            var maePct = EntryPrice > 0 ? MaxAdverseExcursion / EntryPrice * 100m : 0m;
            var mfePct = EntryPrice > 0 ? MaxFavorableExcursion / EntryPrice * 100m : 0m;
            var slPct = EntryPrice > 0 ? slDist / EntryPrice * 100m : 0m;
            var tpPct = EntryPrice > 0 ? tpDist / EntryPrice * 100m : 0m;
            var sb = new System.Text.StringBuilder();

            sb.AppendLine($"MAE: {maePct:F3}% (SL فاصله: {slPct:F3}% ← نسبت: {maeRatio:F1}x)");
            sb.AppendLine($"MFE: {mfePct:F3}% (TP فاصله: {tpPct:F3}% ← نسبت: {mfeRatio:F1}x)");
            sb.AppendLine();

            // Keep these thresholds and their order identical to MaeMfeLabel so the tooltip always
            // explains the label shown.
            if (maeRatio > 1.5m)
            {
                sb.AppendLine("⚡ SL زیر فشار: قیمت بیش از ۱.۵× فاصله SL برخلاف پوزیشن رفت.\n احتمال گپ، اسپایک، یا SL خیلی فشرده.");
            }
            else if (IsWin && mfeRatio > 1.5m)
            {
                sb.AppendLine("🎯 TP زود بسته شد: معامله برنده ولی قیمت بعد از TP خیلی بیشتر رفت.\n TP می\u200Cتوانست بزرگتر تنظیم شود.");
            }
            else if (IsLoss && mfeRatio > 0.8m)
            {
                sb.AppendLine("😢 برگشت خورد: معامله زیانده ولی ابتدا به اندازه TP سود داشت.\n قیمت پس از MFE برگشت و SL را زد.");
            }
            else
            {
                sb.AppendLine("✅ عادی: MAE و MFE در محدوده انتظار بودند.\n SL و TP درست تنظیم شده\u200Cاند.");
            }
            return sb.ToString().TrimEnd();
        }
    }
    public int DurationCandles { get; init; }

    /// <summary>
    /// Legacy `0..100` total of the Step 1-4 bonuses. Kept for backward compat
    /// with persisted bundles and so the GUI "Signal Score" column still renders.
    /// New code should use <see cref="SignalStrength"/> (0-7) and
    /// <see cref="CompositeScore"/> (0-100). Both are populated for new trades;
    /// old persisted bundles read these as 0.
    /// </summary>
    public int SignalStrength { get; init; }

    /// <summary>
    /// Continuous composite quality score 0-100. See <see cref="Services.CompositeSignalScorer"/>
    /// for the 4-axis algorithm. Live executor reads this for execution decisions
    /// (≥ 80 HighConviction / 65-79 Standard / 50-64 LimitOnly / &lt; 50 skip).
    /// </summary>
    public int CompositeScore { get; init; }

    /// <summary>
    /// Both TP1 and TP2 hits count as wins; breakeven and pending results are neither win nor loss.
    /// </summary>
    public bool IsWin => Result is SignalTheoreticalResult.HitTakeProfit or SignalTheoreticalResult.HitTakeProfit2;

    public bool IsLoss => Result == SignalTheoreticalResult.HitStopLoss;

    public bool IsBreakEven => Result == SignalTheoreticalResult.HitBreakEven;

    /// <summary>
    /// Pending = still open at end of data window; signal neither hit TP/SL nor BE.
    /// Mapped from <see cref="SignalTheoreticalResult.Pending"/>.
    /// </summary>
    public bool IsExpired => Result == SignalTheoreticalResult.Pending;

    public bool Step1TrendConfirmed { get; init; }

    public bool Step2KillZoneConfirmed { get; init; }
    public bool Step3SwingLevelConfirmed { get; init; }
    public bool Step4MssConfirmed { get; init; }
    public bool Step5GapConfirmed { get; init; }
    public bool Step6ReentryConfirmed { get; init; }
    public bool Step7SignalConfirmed { get; init; }

    // ── Step Proof Data (post-close audit trail) ──────────────────────────
    public decimal? MssLowPrice { get; init; }   // MSS candle low (Buy: below CE; also MTA below-CE check)
    public decimal? MssHighPrice { get; init; }  // MSS candle high (Sell)
    public decimal? FvgBottomPrice { get; init; }  // Gap candle low (Buy)
    public decimal? FvgTopPrice { get; init; }   // Gap candle high (Sell)
    public decimal? CePrice { get; init; }       // Reentry / CE point price

    /// <summary>
    /// Which rung THIS TRADE'S TP2 came from. null when TP2 was not computed (piercing
    /// structure, Step 1 / Step 3 didn't pass, Direct_Ict setup without manifest targets).
    /// Same vocabulary as <see cref="SignalResult.Tp2Source"/>:
    ///   "HighSwing" — Theory B post-entry swing or Theory A Dynamic Max (manifest Range Ceiling rule)
    ///   "Hammer"    — Step 3 nearest-HH/LL fallback from candidate swing pool.
    /// </summary>
    public string? Tp2Source { get; init; }

    /// <summary>
    /// UTC-anchored entry timestamp (matches <c>SignalRecordedAtUtc</c> in SignalResult,
    /// so the EA overlay lines through candle <c>EntryCandleIndex</c> agree with the live
    /// entry-event recording's <c>EntryTimeUtc</c>).
    /// </summary>
    public DateTime EntryTimeUtc => DateTimeOffset.FromUnixTimeMilliseconds(EntryTimeUnix).UtcDateTime;

    /// <summary>
    /// Trades with both Unix values at 0 decode to the Unix epoch.
    /// </summary>
    public DateTime ExitTimeUtc => DateTimeOffset.FromUnixTimeMilliseconds(ExitTimeUnix).UtcDateTime;

    // ── *Ny variants — render times in America/New_York (EST/EDT auto via .NET).
    // Computed by converting the existing UTC timestamp on read, so there's no
    // additional storage and old rows render correctly without backfill.
    public DateTime EntryTimeNy => ConvertToNy(EntryTimeUtc);
    public DateTime ExitTimeNy => ConvertToNy(ExitTimeUtc);

    /// <summary>
    /// Resolved once per process; null when neither zone id exists, in which case the Ny times
    /// equal UTC.
    /// </summary>
    private static readonly TimeZoneInfo? _nyTz = InitNyTimeZone();

    private static TimeZoneInfo? InitNyTimeZone()
    {
        // Tries the IANA id first, then the Windows id, so lookup succeeds on either platform's
        // zone database.
        try { return TimeZoneInfo.FindSystemTimeZoneById("America/New_York"); }
        catch
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"); }
            catch { return null; }
        }
    }

    private static DateTime ConvertToNy(DateTime utc)
    {
        if (_nyTz == null) return utc;
        // Forces Utc kind because ConvertTimeFromUtc rejects a Local-kind value.
        return TimeZoneInfo.ConvertTimeFromUtc(
            utc.Kind == DateTimeKind.Utc ? utc : DateTime.SpecifyKind(utc, DateTimeKind.Utc),
            _nyTz);
    }

    public string SignalFingerprint { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;
    public string Timeframe { get; init; } = string.Empty;
    /// <summary>
    /// Non-positive values make EntryMarginUsdt fall back to full notional instead of dividing by
    /// zero.
    /// </summary>
    public int Leverage { get; init; } = 1;

    public string Step1TrendDescription { get; init; } = string.Empty;

    public string Step2KillZoneDescription { get; init; } = string.Empty;

    /// <summary>
    /// Snapshot of <see cref="SignalResult.ActiveKillZone"/> at trade-open time:
    /// <c>"&lt;Type&gt;|&lt;startMinutes&gt;|&lt;endMinutes&gt;"</c> (UTC minutes of day) or
    /// <c>string.Empty</c> when the entry minute fell outside every active zone.
    /// Survives to <c>trades.csv</c> + <c>BacktestPersistenceService</c> so post-run
    /// per-zone stats can be reconstructed deterministically without re-running the
    /// signal detector. The trade itself is NEVER skipped at session end.
    /// </summary>
    public string ActiveKillZone { get; init; } = string.Empty;
    public string Step3SwingLevelDescription { get; init; } = string.Empty;
    public string Step4MssDescription { get; init; } = string.Empty;
    public string Step5GapDescription { get; init; } = string.Empty;
    public string Step6ReentryDescription { get; init; } = string.Empty;
    public string Step7SignalDescription { get; init; } = string.Empty;
}
