/*
 * Turns a DataGrid's horizontal scrollbar on or off by comparing the width of its scroll viewport
 * with the sum of its visible columns' MinWidth. Setting the attached bool to true attaches a
 * LayoutUpdated handler, which is kept in a private attached property so it can be detached later.
 * On each layout pass, Apply finds the grid's first ScrollViewer and asks Decide for Auto,
 * Disabled or no verdict. It writes the result to the grid only when the result differs from the
 * current setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

/// <summary>
/// اگر جمع حداقل‌عرض ستون‌های دیتاگرید از عرض نمای آن بیشتر باشد، اسکرول افقی را خودکار
/// فعال و در غیر این صورت غیرفعال می‌کند.
/// </summary>
public static class OptionChainColumnFit
{
    /// <summary>
    /// روشن کردن این رفتار روی دیتاگرید.
    /// </summary>
    public static readonly DependencyProperty AutoScrollWhenTightProperty =
        DependencyProperty.RegisterAttached(
            "AutoScrollWhenTight",
            typeof(bool),
            typeof(OptionChainColumnFit),
            new PropertyMetadata(false, OnChanged));

    /// <summary>
    /// هندلر LayoutUpdated ثبت‌شده، برای جدا کردن آن هنگام خاموش شدن رفتار.
    /// </summary>
    private static readonly DependencyProperty HandlerProperty =
        DependencyProperty.RegisterAttached(
            "Handler",
            typeof(EventHandler),
            typeof(OptionChainColumnFit),
            new PropertyMetadata(null));

    public static void SetAutoScrollWhenTight(DependencyObject element, bool value) =>
        element.SetValue(AutoScrollWhenTightProperty, value);

    public static bool GetAutoScrollWhenTight(DependencyObject element) =>
        (bool)element.GetValue(AutoScrollWhenTightProperty);

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid grid)
        {
            throw new InvalidOperationException(
                "OptionChainColumnFit.AutoScrollWhenTight فقط روی DataGrid معنا دارد.");
        }

        // Any earlier handler is removed first, so setting true twice in a row leaves only one
        // handler attached instead of two.
        if (grid.GetValue(HandlerProperty) is EventHandler old)
        {
            grid.LayoutUpdated -= old;
            grid.SetValue(HandlerProperty, null);
        }

        // Setting false only detaches the handler; the scrollbar visibility last applied stays as
        // it is.
        if (e.NewValue is not true)
        {
            return;
        }

        // The scrollbar starts as Auto, so columns can overflow until the first layout pass gives
        // a verdict.
        grid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        var handler = new EventHandler((_, _) => Apply(grid));
        grid.SetValue(HandlerProperty, handler);
        grid.LayoutUpdated += handler;
    }

    /// <summary>
    /// وضعیت اسکرول افقی مطلوب:
    ///<list type="bullet">
    ///  <item><description>null اگر عرض نما یا جمع حداقل‌عرض‌ها هنوز معلوم نباشد؛</description></item>
    ///  <item><description>Auto اگر ستون‌ها (با رواداری ۰.۵ واحد) در عرض نما جا نشوند، وگرنه Disabled.</description></item>
    ///</list>
    /// </summary>
    public static ScrollBarVisibility? Decide(double viewportWidth, double totalMinWidth)
    {
        if (double.IsNaN(viewportWidth) || double.IsInfinity(viewportWidth) || viewportWidth <= 0)
        {
            return null;
        }

        if (totalMinWidth <= 0)
        {
            return null;
        }

        // The 0.5 tolerance favours Disabled: with a viewport of 300, a total of 300.4 gives 300.5
        // < 300.4, which is false, so Disabled; a total of 301 gives Auto.
        return viewportWidth + 0.5 < totalMinWidth
            ? ScrollBarVisibility.Auto
            : ScrollBarVisibility.Disabled;
    }

    private static void Apply(DataGrid grid)
    {
        ScrollViewer? scroll = FindScrollViewer(grid);
        if (scroll is null)
        {
            return;
        }

        ScrollBarVisibility? decision = Decide(scroll.ViewportWidth, TotalMinWidth(grid));
        // A null verdict means the widths are not yet known, so the current setting is kept rather
        // than forced to either state.
        if (decision is not ScrollBarVisibility wanted)
        {
            return;
        }

        // The value is written only when it changes, so a layout pass whose verdict matches the
        // current state sets nothing.
        if (grid.HorizontalScrollBarVisibility == wanted)
        {
            return;
        }

        grid.HorizontalScrollBarVisibility = wanted;
    }

    private static double TotalMinWidth(DataGrid grid)
    {
        double width = 0;

        foreach (DataGridColumn column in grid.Columns)
        {
            if (column.Visibility is not Visibility.Visible)
            {
                continue;
            }

            // Columns whose MinWidth is NaN, infinite, zero or negative add nothing to the total.
            double min = column.MinWidth;
            if (double.IsNaN(min) || double.IsInfinity(min) || min <= 0)
            {
                continue;
            }

            width += min;
        }

        return width;
    }

    /// <summary>
    /// Depth-first search that returns the first ScrollViewer it meets; it gives null while the
    /// grid has no visual children yet, and then Apply does nothing.
    /// </summary>
    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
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
