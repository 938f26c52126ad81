/*
 * Rewrites display text for option screens through an ordered pipeline. Translate returns early on
 * an exact match in Whole. Otherwise it rewrites catalog strategy names, then the Entries pairs,
 * and, only while ASCII letters remain, runs regex passes for strike counts, ATM strikes, route
 * suffixes, expiry codes, month-day dates and single tokens. The rate-clause and list-header
 * rewrites run on every non-empty text that misses Whole. All tables and regexes are static, built
 * once at type initialization and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;
namespace App.Core;

internal static partial class OptionTextLocalizer
{
    public const string LadderLegend = "زنجیرهٔ آپشن (سایه = در سود · کهربایی = نزدیک\u200Cترین به پول · خط آبی = قیمت پایه)";

    public const string LabLadderLegend = "زنجیرهٔ آپشن (سایه = در سود · کهربایی = ATM · خط فیروزه\u200Cای = قیمت پایه)";

    /// <summary>
    /// ReplaceEntries replaces each occurrence of a pair's first string with its second, pair by
    /// pair in list order, so an earlier pair's output can be matched by a later pair. Static
    /// fields initialize in textual order, and Names below calls ReplaceEntries while it is built,
    /// so this list must stay above Names or it would still be null then.
    /// </summary>
    public static readonly IReadOnlyList<(string Persian, string English)> Entries =
    [
        (StringTable.StringEntry136(), StringTable.StringEntry137()),
        (StringTable.StringEntry138(), StringTable.StringEntry137()),
        (StringTable.StringEntry139(), StringTable.StringEntry140()),
        (StringTable.StringEntry141(), StringTable.StringEntry140()),
        (StringTable.StringEntry142(), StringTable.StringEntry143()),
        (StringTable.StringEntry144(), StringTable.StringEntry145()),
        (StringTable.StringEntry146(), StringTable.StringEntry147()),
        (StringTable.StringEntry148(), StringTable.StringEntry149()),
        (StringTable.StringEntry150(), StringTable.StringEntry151()),
        (StringTable.StringEntry152(), StringTable.StringEntry153()),
        (StringTable.StringEntry154(), StringTable.StringEntry155()),
        (StringTable.StringEntry156(), StringTable.StringEntry157()),
        (StringTable.StringEntry158(), StringTable.StringEntry159()),
        (StringTable.StringEntry160(), StringTable.StringEntry161()),
        (StringTable.StringEntry162(), StringTable.StringEntry163()),
        (StringTable.StringEntry164(), StringTable.StringEntry165()),
        (StringTable.StringEntry166(), StringTable.StringEntry167()),
        (StringTable.StringEntry168(), StringTable.StringEntry169()),
        (StringTable.StringEntry170(), StringTable.StringEntry171()),
        (StringTable.StringEntry172(), StringTable.StringEntry173()),
        (StringTable.StringEntry174(), StringTable.StringEntry175()),
        (StringTable.StringEntry043(), StringTable.StringEntry176()),
        (StringTable.StringEntry177(), StringTable.StringEntry176()),
        (StringTable.StringEntry178(), StringTable.StringEntry176()),
        (StringTable.StringEntry179(), StringTable.StringEntry099()),
        (StringTable.StringEntry180(), StringTable.StringEntry101()),
        (StringTable.StringEntry181(), StringTable.StringEntry103()),
        (StringTable.StringEntry182(), StringTable.StringEntry103()),
        (StringTable.StringEntry183(), StringTable.StringEntry184()),
        (StringTable.StringEntry185(), StringTable.StringEntry105()),
        (StringTable.StringEntry186(), StringTable.StringEntry187()),
        (StringTable.StringEntry188(), StringTable.StringEntry189()),
        (StringTable.StringEntry190(), StringTable.StringEntry189()),
        (StringTable.StringEntry191(), StringTable.StringEntry192()),
        (StringTable.StringEntry193(), StringTable.StringEntry194()),
        (StringTable.StringEntry195(), StringTable.StringEntry196()),
        (StringTable.StringEntry197(), StringTable.StringEntry198()),
        (StringTable.StringEntry199(), StringTable.StringEntry200()),
        (StringTable.StringEntry201(), StringTable.StringEntry202()),
        (StringTable.StringEntry203(), StringTable.StringEntry204()),
        (StringTable.StringEntry205(), StringTable.StringEntry206()),
        (StringTable.StringEntry207(), StringTable.StringEntry208()),
        (StringTable.StringEntry209(), StringTable.StringEntry210()),
        (StringTable.StringEntry211(), StringTable.StringEntry212()),
        (StringTable.StringEntry213(), StringTable.StringEntry159()),
        (StringTable.StringEntry214(), StringTable.StringEntry171()),
        (StringTable.StringEntry215(), StringTable.StringEntry216()),
        (StringTable.StringEntry217(), StringTable.StringEntry218())
    ];

    /// <summary>
    /// Whole-text lookups, compared ordinally, that short-circuit Translate. A key mapped to
    /// itself, as in the last entry, returns that exact text untouched by any later rewrite.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Whole =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.StringEntry219()] = StringTable.StringEntry220(),
            [StringTable.StringEntry221()] = StringTable.StringEntry127(),
            [StringTable.StringEntry222()] = StringTable.StringEntry223(),
            [StringTable.StringEntry224()] = StringTable.StringEntry225(),
            [StringTable.StringEntry226()] = StringTable.StringEntry227(),
            [StringTable.StringEntry228()] = StringTable.StringEntry229(),
            [StringTable.StringEntry229()] = StringTable.StringEntry229(),
        };

    private static readonly IReadOnlyList<(string From, string To)> Names = StrategyNames();

    private static readonly Regex LatinToken = LatinTokenRegex();

    private static readonly Regex ExpiryCode = ExpiryCodeRegex();

    private static readonly Regex MonthDay = MonthDayRegex();

    private static readonly Regex ListHeader = ListHeaderRegex();

    /// <summary>
    /// FormatJalaliDate treats position i as month i + 1, so reordering shifts every parsed date.
    /// </summary>
    private static readonly string[] Months =
    [
        StringTable.StringEntry230(), StringTable.StringEntry231(), StringTable.StringEntry232(), StringTable.StringEntry233(), StringTable.StringEntry234(), StringTable.StringEntry235(),

        StringTable.StringEntry236(), StringTable.StringEntry237(), StringTable.StringEntry238(), StringTable.StringEntry239(), StringTable.StringEntry240(), StringTable.StringEntry241()
    ];

    private static readonly Regex StrikeCount = StrikeCountRegex();

    private static readonly Regex AtmStrike = AtmStrikeRegex();

    private static readonly Regex Route = RouteRegex();

    private static readonly Regex RateClause = RateClauseRegex();

    public static string Translate(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text ?? string.Empty;
        }
        if (Whole.TryGetValue(text, out var mirrored))
        {
            return mirrored;
        }
        // Names is applied in stored order: every prefixed name is removed first, then each bare
        // name is rewritten longest first, so a name that contains a shorter one is consumed
        // whole.
        var value = text;
        foreach (var name in Names)
        {
            if (value.Contains(name.From, StringComparison.Ordinal))
            {
                value = value.Replace(name.From, name.To, StringComparison.Ordinal);
            }
        }
        value = ReplaceEntries(value);
        // Order matters here: StrikeCount and AtmStrike must run before LatinToken, which would
        // otherwise rewrite the bare strike or ATM word and leave those patterns unmatchable.
        if (ContainsAsciiLetter(value))
        {
            value = StrikeCount.Replace(value, StringTable.StringEntry129());
            value = AtmStrike.Replace(value, StringTable.StringEntry130());
            value = Route.Replace(value, string.Empty);
            // The two-digit year group becomes 2000 plus its value, so 25 gives 2025.
            value = ExpiryCode.Replace(value, match => FormatJalaliDate(match, year: 2000 + int.Parse(match.Groups[StringTable.StringEntry014()].Value, CultureInfo.InvariantCulture)));
            value = MonthDay.Replace(value, match => FormatJalaliDate(match, year: null));
            // The token is upper-cased only for comparison. A token with no mapping is kept
            // exactly as matched, in its original case.
            value = LatinToken.Replace(value, match =>
                match.Value.ToUpperInvariant() switch
                {
                    var token when token == StringTable.StringEntry222() => StringTable.StringEntry223(),
                    var token when token == StringTable.StringEntry224() => StringTable.StringEntry225(),
                    var token when token == StringTable.MM() => StringTable.mI(),
                    var token when token == StringTable.mg() => StringTable.fh(),
                    var token when token == StringTable.mH() => StringTable.StringEntry206(),
                    var token when token == StringTable.mh() => StringTable.StringEntry196(),
                    _ => match.Value
                });
        }
        // These two rewrites run whether or not ASCII letters were found.
        value = RateClause.Replace(value, StringTable.StringEntry131());
        return ListHeader.Replace(value, StringTable.StringEntry132());
    }

    /// <summary>
    /// The lookbehind stops the figure from starting inside a word or a longer number, so only a
    /// whole number directly before " · ATM" is replaced.
    /// </summary>
    [GeneratedRegex("(?<![\\p{L}\\d,.])(?<strike>\\d[\\d,.]*) · ATM\\b", RegexOptions.CultureInvariant)]
    private static partial Regex AtmStrikeRegex();

    [GeneratedRegex("\\b(\\d+) strike\\b", RegexOptions.CultureInvariant)]
    private static partial Regex StrikeCountRegex();

    [GeneratedRegex(" · مسیر: [A-Za-z,]+", RegexOptions.CultureInvariant)]
    private static partial Regex RouteRegex();

    /// <summary>
    /// Matches the full fixed clause, with the percentage figure in group 1 and any digits and
    /// slashes after it.
    /// </summary>
    [GeneratedRegex("نوسان ضمنی و یونانی\u200Cها محاسبه\u200Cشده \\(بلک\u200Cشولز، نرخ بدون ریسک ([\\d.]+)% از [\\d/]+\\)", RegexOptions.CultureInvariant)]
    private static partial Regex RateClauseRegex();

    /// <summary>
    /// Only A–Z and a–z count, not digits or other scripts.
    /// </summary>
    private static bool ContainsAsciiLetter(string value)
    {
        foreach (var character in value)
        {
            if (character is >= 'a' and <= 'z' or >= 'A' and <= 'Z')
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the matched text unchanged when the month is unknown, the day is unparsable or out
    /// of range, or no year resolves; a null year means the year is inferred.
    /// </summary>
    private static string FormatJalaliDate(Match match, int? year)
    {
        var dayText = match.Groups[StringTable.StringEntry012()].Value;
        // IndexOf gives -1 for an unknown month, so month 0 signals the failure.
        var month = Array.IndexOf(Months, match.Groups[StringTable.StringEntry013()].Value.ToUpperInvariant()) + 1;
        if (month == 0 || !int.TryParse(dayText, NumberStyles.None, CultureInfo.InvariantCulture, out var day))
        {
            return match.Value;
        }

        var today = DateOnly.FromDateTime(DateTime.Today);
        // Of last, this and next year, only years where the day exists in that month survive, and
        // the one whose date is nearest today wins. If today is late December, "Jan 3" resolves to
        // next year, about two weeks ahead, not to this year, almost a year back. For February 29
        // only a leap year survives, and FirstOrDefault gives 0 when no year fits.
        var resolved = year ?? new[]
            {
                today.Year - 1, today.Year, today.Year + 1
            }.Where(candidate => day >= 1 && day <= DateTime.DaysInMonth(candidate, month)).OrderBy(candidate => Math.Abs(new DateOnly(candidate, month, day).DayNumber - today.DayNumber)).FirstOrDefault();
        // The range check repeats because an explicit expiry year skipped the filter above, so
        // 31FEB25 stays as written, since February 2025 has 28 days.
        return resolved is 0 || day < 1 || day > DateTime.DaysInMonth(resolved, month)
            ? match.Value
            : TsetmcJalali.Format(new DateOnly(resolved, month, day));
    }

    /// <summary>
    /// Sorts catalog and lab definitions by English name length, longest first. It emits a removal
    /// pair for each name with the StringTable.Ma() prefix, then a pair rewriting each bare name to
    /// its Persian name, already passed through ReplaceEntries. Putting the removals first lets the
    /// prefixed form vanish before the bare name inside it is rewritten.
    /// </summary>
    private static IReadOnlyList<(string From, string To)> StrategyNames()
    {
        var definitions = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(OptionStrategyCatalog.All.Concat(OptionStrategyCatalog.LabExtras), d => d.EnglishName.Length));
        var mirrors = System.Linq.Enumerable.Select(definitions, d => (StringTable.Ma() + d.EnglishName, string.Empty));
        var translations = System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderByDescending(definitions, d => d.EnglishName.Length), (definition) => (definition.EnglishName, ReplaceEntries(definition.PersianName)));
        return mirrors.Concat(translations).ToList();
    }

    private static string ReplaceEntries(string value)
    {
        foreach (var entry in Entries)
        {
            if (value.Contains(entry.Persian, StringComparison.Ordinal))
            {
                value = value.Replace(entry.Persian, entry.English, StringComparison.Ordinal);
            }
        }

        // Only when this marker is present are the two phrases rewritten, and only where neither
        // prefix word of the lookbehind directly precedes them.
        if (value.Contains(StringTable.StringEntry133(), StringComparison.Ordinal))
        {
            value = IronButterflyRegex().Replace(value, StringTable.StringEntry134());
            value = IronCondorRegex().Replace(value, StringTable.StringEntry135());
        }

        return value;
    }

    [GeneratedRegex("(?<!لانگ |شورت )آیرون باترفلای", RegexOptions.CultureInvariant)]
    private static partial Regex IronButterflyRegex();

    [GeneratedRegex("(?<!لانگ |شورت )آیرون کاندور", RegexOptions.CultureInvariant)]
    private static partial Regex IronCondorRegex();

    /// <summary>
    /// The word boundaries stop longer words such as CALLS from matching.
    /// </summary>
    [GeneratedRegex("\\b(CALL|PUT|ATM|IRR|IV|[Ss]trike)\\b", RegexOptions.CultureInvariant)]
    private static partial Regex LatinTokenRegex();

    [GeneratedRegex("\\b(?<day>\\d{1,2})(?<month>JAN|FEB|MAR|APR|MAY|JUN|JUL|AUG|SEP|OCT|NOV|DEC)(?<year>\\d{2})\\b", RegexOptions.CultureInvariant)]
    private static partial Regex ExpiryCodeRegex();

    /// <summary>
    /// Both alternatives reuse the day and month group names, so FormatJalaliDate reads "Jan 5" and
    /// "5 Jan" alike.
    /// </summary>
    [GeneratedRegex("\\b(?<month>Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) (?<day>\\d{1,2})\\b|\\b(?<day>\\d{1,2}) (?<month>Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec)\\b", RegexOptions.CultureInvariant)]
    private static partial Regex MonthDayRegex();

    /// <summary>
    /// Group 1 captures the item count.
    /// </summary>
    [GeneratedRegex("استراتژی\u200Cها \\((\\d+) مورد؛ برای بقیه پایین بروید\\)", RegexOptions.CultureInvariant)]
    private static partial Regex ListHeaderRegex();
}
