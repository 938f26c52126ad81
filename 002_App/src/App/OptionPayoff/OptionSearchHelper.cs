using System.Text;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;

namespace App.OptionPayoff;

/// <summary>
/// Matches what a user typed against a strategy or a help section.
/// </summary>
internal static class OptionSearchHelper
{
    /// <summary>
    /// Does this strategy match that search? Every word in the search has to be present,
    /// in any order, because someone searching "اهرم 10" means both of those together.
    /// </summary>
    /// <param name="definition">The strategy to test.</param>
    /// <param name="query">What the user typed.</param>
    public static bool ContainsAllTerms(OptionStrategyDefinition definition, string query)
    {
        var terms = SplitQueryTerms(query);
        // An empty or all-whitespace query has no terms, so every strategy matches.
        if (terms.Count is 0)
            return true;
        string text = BuildSearchText(definition);
        // Each term is a plain substring test, so "10" also matches inside "100". Term order does
        // not matter.
        return terms.All(text.Contains);
    }

    /// <summary>
    /// Does this help section match that search?
    /// </summary>
    /// <param name="template">The help section to test.</param>
    /// <param name="query">What the user typed.</param>
    public static bool ContainsAllTermsInFields(HelpSection template, string query)
    {
        System.ArgumentNullException.ThrowIfNull(template);
        var terms = SplitQueryTerms(query);
        if (terms.Count is 0)
            return true;
        // Null notes become empty. The strategy's own search text is appended, so a section is
        // also found by its strategy's names, family and outlook.
        string text = NormalizeSearchText(string.Join('\x20', template.Persian, template.English, template.Note ?? string.Empty, StrategyClassifier.GetCachedTag(template.Definition))) + StringTable.StringEntry034() + BuildSearchText(template.Definition);
        return terms.All(text.Contains);
    }

    /// <summary>
    /// Break the search down into its words.
    /// </summary>
    public static IReadOnlyList<string> SplitQueryTerms(string query)
    {
        // The query is normalized the same way as the text it is tested against. Whitespace is
        // already collapsed to single spaces, and RemoveEmptyEntries turns an empty string into
        // zero terms.
        return NormalizeSearchText(query).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// All the words a strategy can be found by, joined together.
    /// </summary>
    public static string BuildSearchText(OptionStrategyDefinition definition)
    {
        return NormalizeSearchText(string.Join('\x20', OptionTextLocalizer.Translate(definition.PersianName), definition.EnglishName, OptionTextLocalizer.Translate(definition.FamilyText), OptionTextLocalizer.Translate(definition.OutlookText)));
    }

    /// <summary>
    /// Folds the spelling differences between a keyboard and the sheets so a letter will find what
    /// was typed: "ي"/"ی", "ك"/"ک", Arabic-Indic and Persian digits, stray spaces and marks, and
    /// capitals. None of these change what is being searched for.
    /// </summary>
    public static string NormalizeSearchText(string? text) {
            // Null and empty both give an empty string, which yields no terms.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var normalized = new StringBuilder(text.Length);
            // Starting as true drops leading whitespace.
            bool previousWasSpace = true;
            foreach (char value in text)
            {
                // Digits map by offset from their zero, e.g. '۷' - '۰' = 7 → '7'. Zero-width
                // joiners, non-breaking spaces and direction marks become spaces, so they split
                // words.
                char current = value switch
                {
                    >= '۰' and <= '۹' => (char)('0' + (value - '۰')),
                    >= '٠' and <= '٩' => (char)('0' + (value - '٠')),
                    'ي' or 'ى' => 'ی',
                    'ك' => 'ک',
                    '\u200c' or '\u00a0' or '\u200d' or '\u200e' or '\u200f' => ' ',
                    _ => char.ToLowerInvariant(value)
                };
                // Any whitespace run, including tabs and newlines, collapses to one space.
                if (char.IsWhiteSpace(current))
                {
                    if (!previousWasSpace)
                        normalized.Append(' ');
                    previousWasSpace = true;
                    continue;
                }
                normalized.Append(current);
                previousWasSpace = false;
            }
            // Removes the single space left when the input ends in whitespace.
            return normalized.ToString().TrimEnd();
    }
}
