namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// محدودهٔ صریحِ جستجوی استراتژی: کف، سقف،
/// تعداد روز تا پایان، و نوع فرضیهٔ قیمت.
/// </summary>
public sealed record OptionScanRange(decimal Floor,
                                     decimal Ceiling,
                                     int Days,
                                     OptionRangeView View)
{
    /// <summary>برچسب فارسی فرضیهٔ بازه.</summary>
    public static string ViewLabel(OptionRangeView view) => view switch
    {
        OptionRangeView.MoveUp => "حرکت به سمت سقف",
        OptionRangeView.MoveDown => "حرکت به سمت کف",
        OptionRangeView.MoveEitherWay => "حرکت به یکی از دو سر",
        _ => "ماندن در بازه",
    };
}
