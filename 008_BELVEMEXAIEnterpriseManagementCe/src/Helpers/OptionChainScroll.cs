/*
 * Scrolls an option chain grid so a chosen row sits in the middle of the visible area.
 * CenterOffset does the arithmetic in row units, and CenterOn applies it, falling back to
 * ScrollIntoView when the grid does not scroll by rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

public static class OptionChainScroll
{
    public static double CenterOffset(int rowIndex, double viewportRows, double totalRows)
    {
        if (rowIndex < 0) return 0;
        if (double.IsNaN(viewportRows) || viewportRows <= 0) return rowIndex;
        if (totalRows <= viewportRows) return 0;

        // Example: row 20 with 10 rows visible out of 50 gives 20 - 4.5 = 15.5, which is clamped
        // to the range 0 to 40.
        var centered = rowIndex - (viewportRows - 1) / 2;
        var max = Math.Max(0, totalRows - viewportRows);
        return Math.Clamp(centered, 0, max);
    }

    /// <summary>
    /// ردیفِ فعال را در میانهٔ قاب می\u200Cبرد، نه در یک لبه.
    /// </summary>
    public static void CenterOn(DataGrid? grid, object? item)
    {
        if (grid is null || item is null) return;
        int index = grid.Items.IndexOf(item);
        if (index < 0) return;

        var scroll = FindScrollViewer(grid);
        if (scroll is null) { grid.ScrollIntoView(item); return; }

        // An extent equal to the item count signals item-based scrolling, where offsets are row
        // indices. Pixel scrolling uses ScrollIntoView instead.
        if (!(Math.Abs(scroll.ExtentHeight - grid.Items.Count) < 1d))
        { grid.ScrollIntoView(item); return; }

        scroll.ScrollToVerticalOffset(CenterOffset(index, scroll.ViewportHeight, scroll.ExtentHeight));
    }

    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer sv) return sv;
            var nested = FindScrollViewer(child);
            if (nested is not null) return nested;
        }
        return null;
    }
}
