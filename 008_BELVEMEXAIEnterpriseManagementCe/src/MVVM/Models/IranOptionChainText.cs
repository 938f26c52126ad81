/*
 * Builds the display strings and unit conversions for the Iran option chain. Contracts are parsed
 * from their exchange symbol. Greeks and prices are rescaled by 10 when the user switches from
 * Rial to Toman. A status line is assembled from the server's answer metadata. Every method here
 * is a pure function of its arguments, so the view can call any of them in any order.
 */
using System;
using System.Globalization;
using System.Linq;

using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// Pure text and projection helpers for the LITE Iran chain.
/// </summary>
public static class IranOptionChainText
{
    public static OptionSymbol ReadContract(OptionInstrumentDto contract)
    {
        // Returns null when the symbol does not parse, so callers must skip contracts that have no
        // ladder symbol.
        return TsetmcOptionSymbol.TryParse(contract.Symbol, out TsetmcOptionSymbol iran)
            ? iran.ToLadderSymbol(contract.BaseCoin)
            : null;
    }

    /// <summary>
    /// Rescales the price-denominated Greeks from Rial to Toman when the Rial display is off.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<OptionTickerDto> GreeksInUnit(
        System.Collections.Generic.IReadOnlyList<OptionTickerDto> tickers, bool showRial)
    {
        // With Rial display on, the same list instance is returned unchanged rather than copied.
        if (showRial)
            return tickers;
        // One Toman is 10 Rial. Vega and theta are money per unit, so 50 Rial becomes 5 Toman.
        // Gamma is per unit of underlying price, so 0.002 per Rial becomes 0.02 per Toman.
        return tickers.Select(t => t with
        {
            Vega = t.Vega / 10m,
            Theta = t.Theta / 10m,
            Gamma = t.Gamma * 10m,
        }).ToList();
    }

    public static string IvRankText(TsetmcIvRankInfo rank)
    {
        // A null rank yields an empty string. Other results begin with " · " so they can be
        // appended to an existing label. When no rank value exists, the server's reason is shown,
        // or a fixed fallback message if that is null.
        return rank == null
            ? string.Empty
            : rank.Rank is { } value
                ? $" · IV Rank: {value.ToString("0", CultureInfo.InvariantCulture)} از 100 ({rank.HistoryDays} روز تاریخچه)"
                : " · IV Rank: هنوز نه (" + (rank.Reason ?? "تاریخچه کافی نیست") + ")";
    }

    public static string DataLabel(TsetmcAnswerInfo answer, bool showRial)
    {
        // The first two parts are always present, including when no answer has arrived yet. Every
        // part is joined with " · ".
        var parts = new System.Collections.Generic.List<string> { "فقط نمایش، بدون سفارش", "قیمت\u200Cها به " + IranOptionPriceText.Unit(showRial) };
        if (answer == null) { parts.Add("در انتظار داده از سرور"); return string.Join(" · ", parts); }
        if (answer.ObservedAtUtc is { } observed)
        {
            var tehran = TehranMarketClock.ToTehran(observed);
            parts.Add($"زمان داده: {TsetmcJalali.Format(DateOnly.FromDateTime(tehran))} {tehran:HH\\:mm} تهران");
        }
        // Any freshness state not listed here falls to a generic unknown-state label instead of
        // throwing.
        parts.Add(answer.Freshness switch
        {
            TsetmcFreshnessState.Live => "زنده",
            TsetmcFreshnessState.Stale => "⚠ کهنه: داده تازه نرسیده",
            TsetmcFreshnessState.MarketClosed => "بازار بسته؛ آخرین قیمت\u200Cهای جلسه",
            _ => "وضعیت تازگی نامعلوم",
        });
        if (answer.LikelyHoliday) parts.Add("احتمالاً تعطیل رسمی");
        // Rate and date are shown only when pricing is valid and a rate exists; otherwise a single
        // failure notice replaces them. A rate of 0.235 prints as "23.5%".
        if (answer.PricingValid && answer.RiskFreeRate is { } rate)
        {
            var basis = answer.RateSetOn is { } on ? " از " + TsetmcJalali.Format(on) : string.Empty;
            parts.Add($"IV و یونانی\u200Cها محاسبه\u200Cشده (بلک\u200Cشولز، نرخ بدون ریسک {(rate * 100m).ToString("0.##", CultureInfo.InvariantCulture)}%{basis})");
            if (answer.DividendsExcluded) parts.Add("سود نقدی لحاظ نشده");
        }
        else parts.Add("IV محاسبه نشد: تنظیم نرخ روی سرور معتبر نیست");
        parts.Add("مسیر: " + answer.Route);
        return string.Join(" · ", parts);
    }
}

/// <summary>
/// Rial is the server canonical unit; the Toman toggle is display-only.
/// </summary>
public static class IranOptionPriceText
{
    public const string TomanUnit = "تومان", RialUnit = "ریال";

    /// <summary>
    /// Rial is rounded half away from zero to a whole number, so 12345.5 gives "12,346". Toman
    /// keeps one optional decimal, so 12345 Rial gives "1,234.5".
    /// </summary>
    public static string Format(decimal rial, bool showRial)
        => showRial
            ? decimal.Round(rial, MidpointRounding.AwayFromZero).ToString("#,##0", CultureInfo.InvariantCulture)
            : (rial / 10m).ToString("#,##0.#", CultureInfo.InvariantCulture);

    public static string Unit(bool showRial) => showRial ? RialUnit : TomanUnit;
}
