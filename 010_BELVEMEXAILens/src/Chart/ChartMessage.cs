/*
 * Turns a JSON text posted by the chart page into a typed message, or null when the text is
 * malformed or its type is unknown. Parse reads the "type" string, matches it to one of the
 * constants, then pulls the field that type needs: a positive seconds timestamp for history
 * requests, optional text for errors, or a non-empty level id for selection and focus.
 */
using System.Text.Json;

namespace BELVEMEX.AI.Lens.Chart;

/// <summary>
/// پیام‌های صفحهٔ چارت به پوستهٔ WPF: درخواست تاریخچهٔ قدیمی‌تر/جدیدتر، خطای صفحه و انتخاب یا تمرکز روی یک سطح.
/// </summary>
internal sealed record ChartMessage(string Type, long Timestamp, string? Text = null)
{
    /// <summary>
    /// These values must equal the type strings the page sends; unmatched strings fall to default
    /// and yield null.
    /// </summary>
    public const string Older = "loadMoreHistory";
    public const string Newer = "loadNewerHistory";
    public const string Error = "chartError";
    public const string LevelSelected = "liquidityMssGapSelected";
    public const string LevelFocus = "liquidityMssGapFocus";

    /// <summary>پیام معتبر یا <c>null</c> (متن ناقص یا نوع ناشناخته).</summary>
    public static ChartMessage? Parse(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("type", out var type) || type.ValueKind != JsonValueKind.String)
                return null;
            switch (type.GetString()!)
            {
                // If Seconds gives null, the guard fails and control reaches default; e.g.
                // beforeTimestamp 12.9 becomes 12, while 0 or a string yields null.
                case Older when Seconds(root, "beforeTimestamp") is { } before:
                    return new ChartMessage(Older, before);
                case Newer when Seconds(root, "afterTimestamp") is { } after:
                    return new ChartMessage(Newer, after);
                case Error:
                    // Any message kind is accepted; a number such as 42 becomes the text "42", and
                    // Timestamp stays 0.
                    return new ChartMessage(Error, 0,
                        root.TryGetProperty("message", out var text) ? text.ToString() : null);
                case LevelSelected or LevelFocus
                when root.TryGetProperty("levelId", out var level)
                     && level.ValueKind == JsonValueKind.String
                     && level.GetString() is { Length: > 0 } id:
                    return new ChartMessage(type.GetString()!, 0, id);
                default:
                    return null;
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>عدد ثانیه؛ فقط عدد مثبت (<c>null</c> برای هر چیز دیگر، از جمله صفر و منفی).</summary>
    private static long? Seconds(JsonElement root, string name) =>
        root.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Number
        && value.TryGetDouble(out var seconds)
        && seconds is > 0 and < long.MaxValue
            ? (long)seconds
            : null;
}
