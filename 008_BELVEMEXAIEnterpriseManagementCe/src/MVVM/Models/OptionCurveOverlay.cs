using System.Collections.Generic;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models
{
    /// <summary>
    /// یک منحنی سناریو برای نمودار پوزیشن: سود واقعی یا تخمینی
    /// (IsEstimate=True)، با سبک خط Style (پیش‌فرض خط پیوسته).
    /// </summary>
    public sealed record OptionCurveOverlay(
        string Label,
        IReadOnlyList<OptionPayoffPoint> Points,
        bool IsEstimate,
        OptionCurveStyle Style = OptionCurveStyle.Solid);
}
