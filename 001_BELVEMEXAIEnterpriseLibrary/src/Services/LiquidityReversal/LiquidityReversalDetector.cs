using System;
using System.Collections.Generic;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>
/// نتیجهٔ یک تحلیل کامل: وضعیت فعلی + نتیجهٔ هر مرحله.
/// </summary>
public sealed record LiquidityReversalResult
{
    /// <summary>وضعیت فعلی.</summary>
    public LiquidityReversalState State { get; init; } = LiquidityReversalState.WaitingForLiquidity;

    /// <summary>روند بازار.</summary>
    public MarketTrend Trend { get; init; } = MarketTrend.Unknown;

    /// <summary>جهت ستاپ.</summary>
    public SetupDirection? Direction { get; init; }

    /// <summary>
    /// Empty by default rather than null, so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<SetupStage> Stages { get; init; } = Array.Empty<SetupStage>();

    public IReadOnlyList<LiquidityLevel> Levels { get; init; } = Array.Empty<LiquidityLevel>();

    /// <summary>کدام سطح برخورد کرد.</summary>
    public LiquidityLevel? TouchedLevel { get; init; }

    /// <summary>
    /// Times are stored as long values; the unit is whatever the candle data uses, so keep
    /// TouchTime, DisplacementTime, AlertTime and SignalTime in the same unit.
    /// </summary>
    public long? TouchTime { get; init; }

    public long? DisplacementTime { get; init; }

    /// <summary>کرانِ بالا/پایینِ FVG.</summary>
    public decimal? FvgTop { get; init; }

    /// <summary>
    /// FvgBottom and FvgTop are either both set or both null.
    /// </summary>
    public decimal? FvgBottom { get; init; }

    public long? AlertTime { get; init; }

    /// <summary>
    /// Set only when the analysis reaches a signal; stays null in earlier states, together with
    /// SignalPrice and SuggestedStopLoss.
    /// </summary>
    public long? SignalTime { get; init; }

    public decimal? SignalPrice { get; init; }

    public decimal? SuggestedStopLoss { get; init; }

    /// <summary>گزارشِ مختصر برای نمایش.</summary>
    public string Summary { get; init; } = string.Empty;
}


/// <summary>
/// نتیجهٔ اسکن یک نماد برای نمایش در جدول.
/// </summary>
public sealed record LiquiditySetupScanResult
{
    /// <summary>
    /// Required so every table row can be matched to its symbol even when analysis fails.
    /// </summary>
    public required string Symbol { get; init; }

    /// <summary>
    /// Null when the scan produced no analysis, for example on error. Rank then gives 5 if Error is
    /// set and 4 if not, and StateText gives "خطا" or "—".
    /// </summary>
    public LiquidityReversalState? State { get; init; }

    /// <summary>
    /// Text, not SetupDirection, so the table can show "—" when no direction is known.
    /// </summary>
    public string Direction { get; init; } = "—";

    /// <summary>
    /// Note falls back to this only when Error is null, so a scan error always hides the summary.
    /// </summary>
    public string Summary { get; init; } = string.Empty;

    /// <summary>کرانِ پایینِ FVGِ سیگنال (در صورت وجود).</summary>
    public decimal? FvgBottom { get; init; }

    /// <summary>کرانِ بالای FVGِ سیگنال (در صورت وجود).</summary>
    public decimal? FvgTop { get; init; }

    /// <summary>حد ضررِ پیشنهادی (در صورت وجود).</summary>
    public decimal? SuggestedStopLoss { get; init; }

    /// <summary>قیمت سیگنال/ورود (در صورت وجود).</summary>
    public decimal? SignalPrice { get; init; }

    /// <summary>آخرین قیمت.</summary>
    public decimal? LastPrice { get; init; }

    /// <summary>خطا (در صورت وجود).</summary>
    public string? Error { get; init; }

    /// <summary>توضیحی یکتای نماد (اولویت با خطا).</summary>
    public string? Note => Error ?? Summary;

    /// <summary>
    /// شاخص رتبه برای مرتب‌سازی نمایش: کمتر = اهمیت/نزدیک‌ترِ بالاتر است.
    /// سیگنال &gt; هشدار &gt; منتظر بازگشت &gt; منتظر تغییر ساختار &gt; سایر وضعیت‌ها &gt; خطا.
    /// </summary>
    public int Rank => State switch
    {
        LiquidityReversalState.Signal => 0,
        LiquidityReversalState.Alert => 1,
        LiquidityReversalState.WaitingForReturn => 2,
        LiquidityReversalState.WaitingForStructureShift => 3,
        _ => Error is null ? 4 : 5,
    };

    /// <summary>عنوان فارسیِ کوتاهِ وضعیت برای نمایش.</summary>
    public string StateText => State switch
    {
        LiquidityReversalState.Signal => "سیگنال",
        LiquidityReversalState.Alert => "هشدار (آماده\u200Cباش)",
        LiquidityReversalState.WaitingForReturn => "منتظرِ بازگشت به FVG",
        LiquidityReversalState.WaitingForStructureShift => "منتظرِ تغییرِ ساختار",
        LiquidityReversalState.WaitingForLiquidity => "منتظرِ برخورد به سطح",
        LiquidityReversalState.NoTrend => "بدونِ روند",
        LiquidityReversalState.NotEnoughData => "دادهٔ کم",
        _ => Error is null ? "—" : "خطا",
    };
}
