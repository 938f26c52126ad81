using System.Windows;
using System.Windows.Controls;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

/// <summary>
/// همگام‌سازی عرض ستون‌های «باند» (Grid بالای زنجیره‌ی اختیار) با مجموع عرض واقعی ستون‌های
/// Call، Strike و Put دیتاگرید منبع، و هم‌راستا کردن جابه‌جایی افقی باند با اسکرول افقی دیتاگرید.
/// </summary>
public static class OptionChainBandSync
{
    /// <summary>دیتاگرید منبع؛ روی Grid باند ست می‌شود.</summary>
    public static readonly DependencyProperty SourceGridProperty =
        DependencyProperty.RegisterAttached(
            "SourceGrid",
            typeof(DataGrid),
            typeof(OptionChainBandSync),
            new PropertyMetadata(null, OnSourceGridChanged));

    /// <summary>هندلر LayoutUpdated ثبت‌شده، برای جدا کردن آن هنگام تغییر منبع.</summary>
    private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached(
            "Handler",
            typeof(EventHandler),
            typeof(OptionChainBandSync),
            new PropertyMetadata(null));

    /// <summary>آخرین عرض‌های اعمال‌شده روی باند، برای پرهیز از اعمال دوباره‌ی عرض‌های یکسان.</summary>
    private static readonly DependencyProperty LastWidthsProperty =
        DependencyProperty.RegisterAttached(
            "LastWidths",
            typeof(GroupWidths?),
            typeof(OptionChainBandSync),
            new PropertyMetadata(null));

    public static void SetSourceGrid(DependencyObject element, DataGrid value) =>
        element.SetValue(SourceGridProperty, value);

    public static DataGrid GetSourceGrid(DependencyObject element) =>
        (DataGrid)element.GetValue(SourceGridProperty);

    /// <summary>
    /// جمع عرض واقعی ستون‌ها به تفکیک گروه Call/Strike/Put؛ ستون‌های بی‌عرض یا با عرض نامعتبر نادیده گرفته می‌شوند.
    /// </summary>
    public static GroupWidths ComputeGroupWidths(IEnumerable<(OptionChainIntent Intent, double ActualWidth)> columns)
    {
        // Each group starts at zero, so a null or empty column list yields three zero widths
        // rather than an error.
        var call = 0d;
        var strike = 0d;
        var put = 0d;

        if (columns is null)
        {
            return new GroupWidths(call, strike, put);
        }

        foreach ((OptionChainIntent intent, double actualWidth) in columns)
        {
            // NaN, infinite and non-positive widths are skipped, so one unmeasured column cannot
            // turn a group total into NaN.
            if (double.IsNaN(actualWidth) || double.IsInfinity(actualWidth) || actualWidth <= 0)
            {
                continue; // ستون هنوز لیدآوت نشده.
            }

            // Intents outside these seven, including None, add to no group, so their width never
            // reaches the band.
            switch (intent)
            {
                case OptionChainIntent.CallSelect:
                case OptionChainIntent.CallSell:
                case OptionChainIntent.CallBuy:
                    call += actualWidth;
                    break;

                case OptionChainIntent.StrikeSelect:
                    strike += actualWidth;
                    break;

                case OptionChainIntent.PutSelect:
                case OptionChainIntent.PutSell:
                case OptionChainIntent.PutBuy:
                    put += actualWidth;
                    break;

                    // ستون‌های دیگر در باند شمرده نمی‌شوند.
            }
        }

        return new GroupWidths(call, strike, put);
    }

    /// <summary>
    /// عرض سه گروه ستون باند (Call/Strike/Put).
    /// </summary>
    public readonly record struct GroupWidths(double Call, double Strike, double Put)
    {
        /// <summary>
        /// برابری با رواداری کمتر از ۰.۱ واحد در هر گروه.
        /// </summary>
        public bool IsSameAs(GroupWidths other) =>
            Math.Abs(Call - other.Call) < 0.1 &&
            Math.Abs(Strike - other.Strike) < 0.1 &&
            Math.Abs(Put - other.Put) < 0.1;
    }

    private static void OnSourceGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Grid band)
        {
            // Throwing here makes a misplaced attachment fail at load instead of silently doing
            // nothing.
            throw new InvalidOperationException("OptionChainBandSync.SourceGrid باید روی Grid باند ست شود.");
        }

        // Apply writes ColumnDefinitions 0 to 2 by index, so fewer than four would fail there
        // later, on every layout pass.
        if (band.ColumnDefinitions.Count < 4)
        {
            throw new InvalidOperationException(
                "OptionChainBandSync: باند باید ۴ ستون داشته باشد (Call/Strike/Put/filler).");
        }

        // The handler was stored on the band because the lambda captures the old grid; without it
        // the old grid would keep resizing this band.
        if (e.OldValue is DataGrid oldGrid &&
            band.GetValue(HandlerProperty) is EventHandler oldHandler)
        {
            oldGrid.LayoutUpdated -= oldHandler;
        }

        band.SetValue(HandlerProperty, null);
        // Clearing the cached widths forces the first pass on a new grid to write widths even if
        // they match the old grid's.
        band.SetValue(LastWidthsProperty, null);

        if (e.NewValue is not DataGrid grid)
        {
            return;
        }

        // LayoutUpdated fires on every layout pass anywhere, so Apply must stay cheap and avoid
        // needless writes.
        var handler = new EventHandler((_, _) => Apply(band, grid));
        band.SetValue(HandlerProperty, handler);
        grid.LayoutUpdated += handler;
    }

    /// <summary>
    /// عرض ستون‌های ۰ تا ۲ باند را فقط <b>وقتی</b> عرض گروه‌ها تغییر کرده باشد به‌روز می‌کند
    /// و در هر حال جابه‌جایی افقی باند را همگام می‌کند.
    /// </summary>
    private static void Apply(Grid band, DataGrid grid)
    {
        GroupWidths result = ComputeGroupWidths(ReadColumns(grid));

        // Zero Call or Put means the columns are not laid out yet; writing them would collapse the
        // band for a pass, so the band is left untouched.
        if (result.Call <= 0 || result.Put <= 0)
        {
            return;
        }

        // Writing band widths triggers another layout, which raises LayoutUpdated again; skipping
        // equal widths breaks that loop, while the scroll offset is still synced.
        if (band.GetValue(LastWidthsProperty) is GroupWidths previous && result.IsSameAs(previous))
        {
            SyncHorizontalOffset(band, grid);
            return;
        }

        // The cache is stored before the widths are written, so the LayoutUpdated raised by those
        // writes finds a match.
        band.SetValue(LastWidthsProperty, result);

        band.ColumnDefinitions[0].Width = new GridLength(result.Call);
        band.ColumnDefinitions[1].Width = new GridLength(result.Strike);
        band.ColumnDefinitions[2].Width = new GridLength(result.Put);

        SyncHorizontalOffset(band, grid);
    }

    private static IEnumerable<(OptionChainIntent, double)> ReadColumns(DataGrid grid)
    {
        foreach (DataGridColumn column in grid.Columns)
        {
            if (column.Visibility is Visibility.Visible)
            {
                // Only visible columns count, so hiding a column shrinks its group's band width.
                yield return (OptionChainColumn.GetIntent(column), column.ActualWidth);
            }
        }
    }

    /// <summary>
    /// باند را به اندازه‌ی اسکرول افقی دیتاگرید به چپ جابه‌جا می‌کند.
    /// </summary>
    private static void SyncHorizontalOffset(Grid band, DataGrid grid)
    {
        // With no ScrollViewer found yet, the offset is taken as 0 and the band sits unshifted.
        double offset = FindScrollViewer(grid)?.HorizontalOffset ?? 0;

        if (band.RenderTransform is System.Windows.Media.TranslateTransform transform)
        {
            // The band moves opposite the scroll, so X should equal minus offset; e.g. offset 120
            // gives X = -120, and the test skips writes under 0.1.
            if (Math.Abs(transform.X + offset) > 0.1)
            {
                transform.X = -offset;
            }
        }
        else
        {
            // A RenderTransform of another type is replaced by a new TranslateTransform here.
            band.RenderTransform = new System.Windows.Media.TranslateTransform(-offset, 0);
        }
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        // Depth-first search returns the first ScrollViewer found, which is the grid's own one
        // only if no earlier child holds one.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer sv)
            {
                return sv;
            }

            ScrollViewer? nested = FindScrollViewer(child);
            if (nested is not null)
            {
                return nested;
            }
        }

        return null;
    }
}
