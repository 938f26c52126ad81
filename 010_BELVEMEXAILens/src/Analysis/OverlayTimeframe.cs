using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Lens.Analysis;

/** @brief بازهٔ زمانی همراه با نام نمایشی آن. */
internal sealed record OverlayTimeframe(KlineInterval Interval, string DisplayName)
{
    /// <summary>
    /// List controls show the display name instead of the record's generated text.
    /// </summary>
    public override string ToString() => DisplayName;
}
