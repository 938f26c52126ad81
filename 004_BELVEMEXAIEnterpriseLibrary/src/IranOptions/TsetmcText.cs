/*
 * Normalizes market names so that lookups compare equal. It drops leading and trailing whitespace,
 * collapses each run of inner whitespace to one space, and maps Arabic yeh, alef maksura and kaf
 * to their Persian forms.
 */
using System.Text;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// نرمال‌سازی متن فارسی نام‌های بازار آپشن بورس ایران: فاصله‌ها یکی می‌شوند و
/// «ی» و «ک» عربی به فارسی برگردانده می‌شوند.
/// </summary>
public static class TsetmcText
{
    public static string Normalize(string? text)
    {
        // Null, empty or whitespace-only input gives an empty string, which callers treat as no
        // name.
        if (string.IsNullOrWhiteSpace(text)) return string.Empty;
        var builder = new StringBuilder(text.Length);
        var pendingSpace = false;
        foreach (var ch in text)
        {
            if (char.IsWhiteSpace(ch))
            {
                // A space is owed only after text has been written, and it is emitted only before
                // the next non-space character. So "  a \t b " becomes "a b".
                pendingSpace = builder.Length > 0;
                continue;
            }
            if (pendingSpace)
            {
                builder.Append(' ');
                pendingSpace = false;
            }
            builder.Append(ch switch
            {
                ArabicYeh or ArabicAlefMaksura => PersianYeh,
                ArabicKaf => PersianKaf,
                var x => x,
            });
        }
        return builder.ToString();
    }

    private const char ArabicYeh = 'ي';
    private const char ArabicAlefMaksura = 'ى';
    private const char ArabicKaf = 'ك';
    private const char PersianYeh = 'ی';
    private const char PersianKaf = 'ک';
}
