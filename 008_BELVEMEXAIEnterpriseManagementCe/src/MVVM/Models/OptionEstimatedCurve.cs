using BELVEMEX.AI.Enterprise.Library.Models.Options;
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>منحنی برآوردی اسپرد/ایرن در پاپ‌آپ عمومی و سطح جاب.</summary>
public sealed record OptionEstimatedCurve(
    IReadOnlyList<OptionPayoffPoint> Curve,
    IReadOnlyList<decimal> BreakEvens,
    string Footnote);
