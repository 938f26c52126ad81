using System;
using System.Globalization;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// نشانگرِ پیوند پاهای یک استراتژی. شناسهٔ استراتژی یک‌بار
/// جنریت می‌شود و هر پا با ضمیمهٔ اندیسِ خودش بازشناسی می‌گردد:
/// «BLZS-1a2b3c4d5e6f7a8b-2».
/// </summary>
public static class OptionStrategyLinkId
{
    public const string Prefix = "BLZS-";
    /// <summary>
    /// Sixteen hex characters from an "N" GUID contain no hyphen, which lets the first hyphen split
    /// id from index.
    /// </summary>
    public const int IdLength = 16; // ۱۶ نویسهٔ اول GUID بدون خط‌تیره

    /// <summary>شناسهٔ یک استراتژی از نو (جنریت تصادفی).</summary>
    public static string NewStrategyId() =>
        Guid.NewGuid().ToString("N")[..IdLength];

    /// <summary>نشانگرِ یک پا (اندیس ۱-پایه).</summary>
    public static string ForLeg(string strategyId, int legIndex)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(strategyId);
        // Indexes start at one, so zero or a negative index throws.
        if (legIndex < 1) throw new ArgumentOutOfRangeException(nameof(legIndex), legIndex, "اندیس پا ۱-پایه است.");
        return Prefix + strategyId + "-" + legIndex.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>آیا نشانگر متعلق به یک پای استراتژی است؟</summary>
    public static bool IsStrategyLeg(string? orderLinkId) =>
        orderLinkId is not null && orderLinkId.StartsWith(Prefix, StringComparison.Ordinal);

    /// <summary>شناسهٔ استراتژی از نشانگرِ پا (در غیر این صورت null).</summary>
    public static string? ExtractStrategyId(string? orderLinkId)
    {
        if (!IsStrategyLeg(orderLinkId)) return null;
        // بعد از پیشوندِ «BLZS-»: شناسه و اندیس با خط‌تیره جدا می‌شوند
        var body = orderLinkId![Prefix.Length..];
        // The first hyphen after the prefix ends the id; with no hyphen the whole body is tested
        // as the id.
        var sep  = body.IndexOf('-');
        var id   = sep < 0 ? body : body[..sep];
        // Only a 16-character id counts, so a tag with the prefix but a shorter or longer id gives
        // null rather than a wrong id.
        return id.Length == IdLength ? id : null;
    }
}
