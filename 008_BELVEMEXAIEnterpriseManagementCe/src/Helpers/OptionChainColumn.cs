using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

/// <summary>
/// نقش (Intent) هر ستون زنجیره‌ی اختیار، به‌صورت خاصیت پیوسته روی <see cref="DataGridColumn" />.
/// </summary>
public static class OptionChainColumn
{
    /// <summary>
    /// نقش ستون؛ پیش‌فرض <see cref="OptionChainIntent.None" />.
    /// </summary>
    public static readonly DependencyProperty IntentProperty =
        DependencyProperty.RegisterAttached(
            "Intent",
            typeof(OptionChainIntent),
            typeof(OptionChainColumn),
            new PropertyMetadata(OptionChainIntent.None));

    public static void SetIntent(DependencyObject element, OptionChainIntent value) =>
        element.SetValue(IntentProperty, value);

    public static OptionChainIntent GetIntent(DependencyObject element) =>
        (OptionChainIntent)element.GetValue(IntentProperty);

    /// <summary>
    /// ردیف و نقش سلولی که منبع رویداد درون آن است؛ اگر سلولی نباشد، ستونش نقشی نداشته باشد
    /// یا داده‌ی آن <see cref="OptionStrikeRow" /> نباشد، null برمی‌گرداند.
    /// </summary>
    public static (OptionStrikeRow Row, OptionChainIntent Intent)? Resolve(object originalSource)
    {
        if (originalSource is not DependencyObject source)
        {
            return null;
        }

        // A click usually lands on text or a border inside the cell, so the search walks up to the
        // enclosing DataGridCell.
        var cell = FindAncestor<DataGridCell>(source);
        if (cell?.Column is null)
        {
            return null;
        }

        // Columns without an Intent read as None and are ignored, so only tagged columns react to
        // clicks.
        OptionChainIntent intent = GetIntent(cell.Column);
        if (intent is OptionChainIntent.None)
        {
            return null;
        }

        // Rows whose data is not an OptionStrikeRow, such as a new-item placeholder, give null.
        if (cell.DataContext is not OptionStrikeRow row)
        {
            return null;
        }

        return (row, intent);
    }

    /// <summary>
    /// نخستین نیای از نوع T در درخت بصری (یا درخت منطقی برای عناصر غیربصری).
    /// </summary>
    private static T? FindAncestor<T>(DependencyObject node)
        where T : DependencyObject
    {
        while (node is not null)
        {
            if (node is T match)
            {
                return match;
            }

            // VisualTreeHelper.GetParent accepts only Visual or Visual3D; content elements like a
            // Run have to move up through the logical tree.
            node = node is Visual || node is Visual3D
                ? VisualTreeHelper.GetParent(node)
                : LogicalTreeHelper.GetParent(node);
        }

        return null;
    }
}
