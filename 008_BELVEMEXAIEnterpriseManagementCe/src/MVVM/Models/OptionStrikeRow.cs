/*
 * Turns raw option quotes into ladder cell text and keeps the related view state. Numeric
 * formatters pick a precision according to magnitude. Each side of a strike row is an immutable
 * quote, and its text properties replace absent or non-positive values with a dash. Intent
 * extensions map a chain action to call or put, to buy or sell, and to the matching quote side.
 * Expiry chips work out days-to-expiry when constructed and can recount later, raising change
 * notifications only when the count actually moves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

public static class OptionNumberFormat
{
    /// <summary>
    /// Values of 100 and above get two decimals, and values from 1 up get three. Anything below 1,
    /// including every negative, goes through significant-digit formatting with four digits.
    /// </summary>
    public static string Premium(decimal v)
    {
        if (v >= 100) return v.ToString("N2", CultureInfo.InvariantCulture);
        if (v >= 1) return v.ToString("N3", CultureInfo.InvariantCulture);
        return Significant(v, 4);
    }

    /// <summary>Small values keep their significant digits instead of rounding to zero.</summary>
    public static string Small(decimal v)
    {
        // Zero prints as "0.00" to match the two-decimal Greek width. Values with magnitude 0.01
        // or more use two decimals. Smaller values keep three significant digits, so 0.000456
        // prints as "0.000456".
        if (v == 0) return "0.00";
        if (Math.Abs(v) >= 0.01m) return Greek(v);
        return Significant(v, 3);
    }

    // Significant digits with a hard cap of eight fractional places.
    private static string Significant(decimal v, int significantDigits)
    {
        // At or above 1, decimals are the digits left after the integer part. For example, 12.3456
        // has 2 integer digits, so it keeps 2 decimals and prints as "12.35".
        if (v == 0) return "0";
        var magnitude = Math.Abs(v);
        int decimals;
        if (magnitude >= 1)
        {
            var intDigits = (int)Math.Floor(Math.Log10((double)magnitude)) + 1;
            decimals = Math.Clamp(significantDigits - intDigits, 0, 8);
        }
        else
        {
            // The loop counts how many times the value is multiplied by ten before it reaches 1.
            // For 0.00123 that is 3, so 3+4-1 gives 6 decimals, which prints as "0.00123" after
            // trimming. The loop stops at 8, so a tiny positive value prints as "0".
            var leading = 0;
            for (var x = magnitude; x < 1 && leading < 8; x *= 10) leading++;
            decimals = Math.Clamp(leading + significantDigits - 1, 0, 8);
        }
        return Trim(v, decimals);
    }

    /// <summary>
    /// Trailing zeros are removed first, then a dangling point. "5.000" becomes "5". The "0"
    /// fallback covers a string trimmed down to nothing.
    /// </summary>
    private static string Trim(decimal v, int decimals)
    {
        var s = v.ToString("0." + new string('0', decimals), CultureInfo.InvariantCulture)
            .TrimEnd('0').TrimEnd('.');
        return s.Length > 0 ? s : "0";
    }

    public static string Strike(decimal v) => OptionSymbol.FormatStrike(v);

    public static string Whole(decimal v) => Math.Round(v, 0, MidpointRounding.AwayFromZero).ToString("N0", CultureInfo.InvariantCulture);

    public static string Greek(decimal v) => v.ToString("0.00;-0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The input is a 0–1 fraction, so 0.425 prints as "42.5%".
    /// </summary>
    public static string Percent(decimal fraction01) => (fraction01 * 100m).ToString("N1", CultureInfo.InvariantCulture) + "%";
}

public sealed class OptionQuote
{
    /// <summary>
    /// A shared sentinel with Exists set to false. Every text property on it renders as a dash or
    /// an empty string.
    /// </summary>
    public static readonly OptionQuote Empty = new() { Exists = false };
    public bool Exists { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public decimal Mark { get; init; }
    public decimal MarkIv { get; init; }
    public decimal Delta { get; init; }
    public decimal Gamma { get; init; }
    public decimal Vega { get; init; }
    public decimal Theta { get; init; }
    public decimal Bid { get; init; }
    public decimal Ask { get; init; }
    public decimal OpenInterest { get; init; }
    public decimal Volume24h { get; init; }
    /// <summary>Provider omitted this field — show neutral absence instead of zero.</summary>
    public bool GreeksUnknown { get; init; }
    public bool OpenInterestUnknown { get; init; }
    public bool VolumeUnknown { get; init; }
    public DateTime? SourceTimeUtc { get; init; }
    public Func<decimal, string> PriceFormat { get; init; }

    private string Price(decimal v) => PriceFormat is { } format ? format(v) : OptionNumberFormat.Premium(v);
    /// <summary>
    /// Prices of zero or below are treated as absent, and the optional PriceFormat overrides the
    /// default premium formatting.
    /// </summary>
    public string MarkText => !Exists || Mark <= 0 ? "—" : Price(Mark);
    public string BidText => !Exists || Bid <= 0 ? "—" : Price(Bid);
    public string AskText => !Exists || Ask <= 0 ? "—" : Price(Ask);
    public string IvText => !Exists || MarkIv <= 0 ? "—" : OptionNumberFormat.Percent(MarkIv);
    /// <summary>
    /// Greeks are hidden only when flagged unknown, so a real zero Greek still prints as "0.00".
    /// Vega uses its own format with up to two optional decimals.
    /// </summary>
    public string DeltaText => !Exists || GreeksUnknown ? "—" : OptionNumberFormat.Greek(Delta);
    public string GammaText => !Exists || GreeksUnknown ? "—" : OptionNumberFormat.Small(Gamma);
    public string VegaText => !Exists || GreeksUnknown ? "—" : Vega.ToString("0.##;-0.##", CultureInfo.InvariantCulture);
    public string ThetaText => !Exists || GreeksUnknown ? "—" : OptionNumberFormat.Greek(Theta);
    /// <summary>Spread percentage relative to mid; zero when either side is absent.</summary>
    public decimal SpreadPercent
    {
        get
        {
            // A missing side or a crossed book (ask below bid) reports 0. Bid 98 and ask 102 give
            // a mid of 100 and a spread of 4%.
            if (Bid <= 0 || Ask <= 0 || Ask < Bid) return 0m;
            var mid = (Ask + Bid) / 2m;
            return (Ask - Bid) / mid * 100m;
        }
    }

    /// <summary>Compact secondary line under a ladder cell showing depth and cost-of-entry.</summary>
    public string LiquidityText
    {
        get
        {
            if (!Exists) return string.Empty;
            var parts = new List<string>();
            // Unknown open interest is labelled explicitly. Known zero values, and volumes that
            // are unknown or zero, are simply left out.
            if (OpenInterestUnknown) parts.Add("OI: نامعلوم");
            else if (OpenInterest > 0) parts.Add("OI: " + Compact(OpenInterest));
            if (!VolumeUnknown && Volume24h > 0) parts.Add("حجم ۲۴س: " + Compact(Volume24h));
            if (SpreadPercent > 0) parts.Add($"اسپرد: {SpreadPercent:N1}%");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// 2,400,000 becomes "2.4M" and 15,300 becomes "15.3K". Values below 1,000 keep at most one
    /// decimal.
    /// </summary>
    private static string Compact(decimal v)
        => v >= 1_000_000m ? $"{v / 1_000_000m:N1}M" : v >= 1_000m ? $"{v / 1_000m:N1}K" : v.ToString("0.#", CultureInfo.InvariantCulture);
}

public sealed class OptionStrikeRow
{
    public decimal Strike { get; init; }
    /// <summary>
    /// Both sides default to the Empty sentinel, so a strike with only a call or only a put still
    /// binds without null checks.
    /// </summary>
    public OptionQuote Call { get; init; } = OptionQuote.Empty;
    public OptionQuote Put { get; init; } = OptionQuote.Empty;
    public bool IsCallItm { get; init; }
    public bool IsPutItm { get; init; }
    public bool IsAtm { get; init; }
    public Func<decimal, string> StrikeFormat { get; init; }
    public string StrikeText => StrikeFormat is { } format ? format(Strike) : OptionNumberFormat.Strike(Strike);
}

public static class OptionChainIntentRules
{
    /// <summary>
    /// Returns null for any intent that is not one of the six call or put values, meaning the side
    /// is unspecified.
    /// </summary>
    public static bool? WantsCall(this OptionChainIntent intent) => intent is OptionChainIntent.CallSelect or OptionChainIntent.CallBuy or OptionChainIntent.CallSell
        ? true : intent is OptionChainIntent.PutSelect or OptionChainIntent.PutBuy or OptionChainIntent.PutSell ? false : null;

    public static bool? WantsBuy(this OptionChainIntent intent) => intent is OptionChainIntent.CallBuy or OptionChainIntent.PutBuy
        ? true : intent is OptionChainIntent.CallSell or OptionChainIntent.PutSell ? false : null;

    /// <summary>
    /// A buy is priced at the ask and a sell at the bid. Intents with no buy or sell direction
    /// yield zero.
    /// </summary>
    public static decimal PriceFor(this OptionChainIntent intent, OptionQuote quote)
        => intent.WantsBuy() is { } buy ? buy ? quote.Ask : quote.Bid : decimal.Zero;
}

/// <summary>One clickable date on the expiry rail.</summary>
public sealed class OptionExpiryChip : System.ComponentModel.INotifyPropertyChanged
{
    private bool _isSelected;
    private readonly Func<DateOnly, int> _daysToExpiry;
    private readonly string _dateText;

    public DateOnly Date { get; init; }
    public string Label { get; private set; } = string.Empty;
    public int DaysToExpiry { get; private set; }
    /// <summary>
    /// Raises PropertyChanged only when the value actually changes, so setting the same value again
    /// does not re-notify bindings.
    /// </summary>
    public bool IsSelected { get => _isSelected; set { if (_isSelected == value) return; _isSelected = value; PropertyChanged?.Invoke(this, new(nameof(IsSelected))); } }

    /// <param name="daysToExpiry">The active product's calendar; without it days are counted
    /// against today's UTC date.</param>
    /// <param name="dateLabel">A provider's date presentation (e.g. Jalali) without the
    /// module owning any calendar.</param>
    public OptionExpiryChip(DateOnly date, Func<DateOnly, int> daysToExpiry = null, Func<DateOnly, string> dateLabel = null)
    {
        Date = date;
        _daysToExpiry = daysToExpiry;
        // The date text is fixed at construction. Only the day count and label change later. The
        // default text is day, abbreviated month and two-digit year, in upper case.
        _dateText = dateLabel is not null
            ? dateLabel(date)
            : date.ToString("dMMMyy", System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant();
        SetDays(CountDays());
    }

    /// <summary>Re-counts against today without rebuilding. Returns true when the displayed DTE changed.</summary>
    public bool RefreshDays()
    {
        var days = CountDays();
        // Returns false without raising events when the count is unchanged, so periodic refreshes
        // stay quiet.
        if (days == DaysToExpiry) return false;
        SetDays(days);
        PropertyChanged?.Invoke(this, new(nameof(DaysToExpiry)));
        PropertyChanged?.Invoke(this, new(nameof(Label)));
        return true;
    }

    /// <summary>
    /// Without a calendar delegate, the count is plain calendar days from today's UTC date. An
    /// expiry ten days ahead gives 10.
    /// </summary>
    private int CountDays() => _daysToExpiry is null
        ? Date.DayNumber - DateOnly.FromDateTime(DateTime.UtcNow).DayNumber
        : _daysToExpiry(Date);

    private void SetDays(int dte)
    {
        DaysToExpiry = dte;
        // On or after expiry (a count of zero or less), only the date is shown. Otherwise the day
        // count is appended after " · ".
        Label = dte <= 0 ? _dateText : $"{_dateText} · {dte} روز";
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
}
