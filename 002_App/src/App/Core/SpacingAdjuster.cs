using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Localization;

namespace App.Core;

/// <summary>Spacing pass over a view's visual tree: card padding, header cells, key/value
/// grids and the gaps between sibling controls.</summary>
internal static class SpacingAdjuster {
    /// <summary>
    /// Gap between sibling controls: AdjustSiblingGaps keeps it along a horizontal stack or between
    /// two inline controls, and half of it otherwise.
    /// </summary>
    public const double Item = 8;
    /// <summary>
    /// Card margin sides that are non-zero but smaller than this are lifted to it, so a 4 px margin
    /// becomes 16 px while 0 stays 0.
    /// </summary>
    public const double Group = 16;
    /// <summary>
    /// Minimum horizontal padding for cards, metric cells and framed cells; also the size limit for
    /// micro-marker borders.
    /// </summary>
    public const double Inset = 12;
    public const string PlotHostName = "PlotHost";

    /// <summary>Applies the spacing rules to the view now, and again to every items control
    /// once its containers have been generated.</summary>
    public static void Apply(FrameworkElement view)
    {
        Style? card = view.TryFindResource(StringTable.StringEntry094()) as Style;
        Style? metric = view.TryFindResource(StringTable.StringEntry095()) as Style;
        ApplyTree(view, card, metric);
        // The list is copied first because generated containers can change the visual tree while
        // it is being walked.
        foreach (ItemsControl list in Descendants<ItemsControl>(view).ToList())
        {
            // Each items control is subscribed only once; without this set, every call to Apply on
            // the same view would add another StatusChanged handler.
            if (Watched.TryAdd(list, new object()))
            {
                list.ItemContainerGenerator.StatusChanged += (_, _) =>
                {
                    // Runs again only after containers exist, at Loaded priority, so the generated
                    // items have been laid out into the visual tree before the pass looks at them.
                    if (list.ItemContainerGenerator.Status ==
                        System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                        list.Dispatcher.BeginInvoke(new Action(() => ApplyTree(list, card, metric)),
                            System.Windows.Threading.DispatcherPriority.Loaded);
                };
            }
        }
    }

    /// <summary>
    /// Holds weak references, so a watched items control can be collected once its view is gone.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsControl, object> Watched = new();

    /// <summary>
    /// One depth-first pass over the root and its visual descendants:
    /// <list type="bullet">
    ///   <item>card padding is raised to at least 12 px, never lowered;</item>
    ///   <item>framed cells get at least 12x8 px padding;</item>
    ///   <item>stack panels holding interactive controls keep a minimum gap between siblings.</item>
    /// </list>
    /// </summary>
    private static void ApplyTree(FrameworkElement root, Style? cardStyle, Style? metricStyle)
    {
        // The root is included so a card or stack panel at the top of the view is adjusted too;
        // the list copy lets margins change during the walk.
        foreach (FrameworkElement element in Descendants<FrameworkElement>(root).Prepend(root).ToList())
        {
            if (element is Border border)
            {
                // A card never falls through to the framed-cell or stack rules below.
                if (cardStyle is not null && border.Style == cardStyle)
                {
                    // Cards: padding at least 12 px; small non-zero margins lifted to 16 px.
                    border.Padding = AtLeast(border.Padding, Inset, Inset);
                    border.Margin = LiftCushions(border.Margin);
                    continue;
                }

                if (metricStyle is not null && border.Style == metricStyle)
                {
                    // Grid-header metric cells: 4 px margin, padding at least 12x10.
                    border.Margin = new Thickness(4);
                    // Only ever raises padding, so authored values above 12x10 stay.
                    border.Padding = AtLeast(border.Padding, Inset, 10);
                    // A hosting UniformGrid bleeds 4 px on each side so the cells line up
                    // with the card edges.
                    if (System.Windows.Media.VisualTreeHelper.GetParent(border)
                        is System.Windows.Controls.Primitives.UniformGrid cellGrid)
                    {
                        // The -4 side margins cancel the 4 px cell margins, so the outer cells sit
                        // flush with the card edges.
                        cellGrid.Margin = new Thickness(-4, 0, -4, 0);
                    }

                    continue;
                }

                if (IsChromeCell(border))
                {
                    // Framed cells: padding at least 12x8.
                    border.Padding = AtLeast(border.Padding, Inset, 8);
                }
                // Every Border stops here, so a Border is never treated as a stack or a grid.
                continue;
            }

            // Only a five-column UniformGrid is treated as the header row; other column counts go
            // on to the later rules.
            if (element is System.Windows.Controls.Primitives.UniformGrid grid && grid.Columns == 5)
            {
                AdjustHeaderGrid(grid); // the metric header-row grid
                continue;
            }

            // A two-column Grid with a 140 px first column is taken to be a key/value grid; the
            // Value check also matches 140 star units.
            if (element is Grid propertyGrid && propertyGrid.ColumnDefinitions.Count == 2
                && propertyGrid.ColumnDefinitions[0].Width.Value == 140)
            {
                // Property grids (key/value rows): at least 8 px right of the key column.
                foreach (TextBlock label in propertyGrid.Children.OfType<TextBlock>().Where(text => Grid.GetColumn(text) == 0))
                {
                    label.Margin = AtLeastRight(label.Margin, 8);
                }

                continue;
            }

            // Matches only a TextBox in row 1 of a Grid with MinHeight of at least 30; its whole
            // margin is replaced, not raised.
            if (element is System.Windows.Controls.TextBox textBox
                && textBox.Parent is Grid && Grid.GetRow(textBox) == 1 && textBox.MinHeight >= 30)
            {
                // The property editors' primary value row: 12 px below before the action row.
                textBox.Margin = new Thickness(0, 0, 0, Inset);
                continue;
            }

            if (element is StackPanel stack)
            {
                AdjustSiblingGaps(stack);
            }
        }
    }

    /// <summary>
    /// The flush header grid: the grid bleeds 4 px on each side, its cells get 4 px side
    /// margins and centered, wrapping text; the stack holding it and the card around that
    /// stack get their header spacing.
    /// </summary>
    private static void AdjustHeaderGrid(System.Windows.Controls.Primitives.UniformGrid grid)
    {
        // The same bleed as for metric cells, so the 4 px cell margins land on the card edges.
        grid.Margin = new Thickness(-4, 0, -4, 0);
        foreach (Border cell in grid.Children.OfType<Border>())
        {
            cell.Margin = new Thickness(4, 0, 4, 0);
            cell.Padding = AtLeast(cell.Padding, 8, 8);
            foreach (TextBlock text in Descendants<TextBlock>(cell))
            {
                text.TextWrapping = TextWrapping.Wrap;
                text.TextAlignment = TextAlignment.Center;
            }
        }

        if (System.Windows.Media.VisualTreeHelper.GetParent(grid) is StackPanel stack)
        {
            // Only the first child of the stack gets the title margin, whatever type it is.
            if (stack.Children.Count > 0 && stack.Children[0] is FrameworkElement title)
            {
                title.Margin = new Thickness(0, 0, 0, 8);
            }

            // Overwrites the card margin set by LiftCushions if the card was reached first in the
            // walk.
            if (System.Windows.Media.VisualTreeHelper.GetParent(stack) is Border card)
            {
                card.Padding = AtLeast(card.Padding, Inset, 10);
                card.Margin = new Thickness(0, 8, 0, 0);
            }
        }
    }

    private static bool IsChromeCell(Border border)
    {
        // Excludes styled borders, borders with an explicit width, header-grid cells and template
        // parts, so only hand-framed cells with a background and a border on all four sides are
        // padded.
        return border.Name != StringTable.StringEntry096() && border.Style is null && border.Background is not null &&
            border.BorderThickness.Left > 0 && border.BorderThickness.Top > 0 && border.BorderThickness.Right > 0 &&
            border.BorderThickness.Bottom > 0 && double.IsNaN(border.Width) &&
            System.Windows.Media.VisualTreeHelper.GetParent(border) is not System.Windows.Controls.Primitives.UniformGrid &&
            border.TemplatedParent is null;
    }

    /// <summary>
    /// Raises the gap between adjacent visible children of a stack panel where at least one
    /// of them is an inline control: 8 px along a horizontal stack or between two inline
    /// controls, 4 px otherwise. Micro-markers are skipped, and only the trailing (right or
    /// bottom) margin of the first child changes.
    /// </summary>
    private static void AdjustSiblingGaps(StackPanel stack)
    {
        // Collapsed children are skipped so a hidden control does not block the gap between its
        // visible neighbours.
        System.Collections.Generic.List<FrameworkElement> children = stack.Children.OfType<FrameworkElement>()
            .Where(child => child.Visibility != Visibility.Collapsed).ToList();
        bool horizontal = stack.Orientation == Orientation.Horizontal;
        for (int i = 0; i + 1 < children.Count; i++)
        {
            FrameworkElement left = children[i], right = children[i + 1];
            // Markers such as thin dividers keep their tight spacing.
            if (IsMicroMarker(left) || IsMicroMarker(right))
            {
                continue;
            }

            bool leftInline = IsInlineControl(left), rightInline = IsInlineControl(right);
            if (!leftInline && !rightInline)
            {
                continue; // text / containers / spacers: no sibling floor applies
            }

            // For example, two buttons in a vertical stack need 8 px, and a button next to a text
            // block needs 4 px.
            double floorValue = horizontal || leftInline && rightInline ? Item : Item / 2;
            double gap = horizontal
                ? left.Margin.Right + right.Margin.Left
                : left.Margin.Bottom + right.Margin.Top;
            // Only the first child's trailing side grows, by exactly the shortfall: margins of 2
            // and 3 on a horizontal pair make 5, so the left child's right margin rises by 3 to 5.
            if (gap < floorValue)
            {
                var m = left.Margin;
                left.Margin = horizontal
                    ? new Thickness(m.Left, m.Top, m.Right + floorValue - gap, m.Bottom)
                    : new Thickness(m.Left, m.Top, m.Right, m.Bottom + floorValue - gap);
            }
        }
    }

    /// <summary>
    /// Any Border with a background counts as interactive unless it is a micro-marker.
    /// </summary>
    private static bool IsInteractive(System.Windows.DependencyObject element)
        => element is System.Windows.Controls.Primitives.ButtonBase or
            System.Windows.Controls.Primitives.TextBoxBase or System.Windows.Controls.ComboBox or
            System.Windows.Controls.Slider or System.Windows.Controls.DataGrid ||
            (element is Border { Background: not null } chrome && !IsMicroMarker(chrome));

    /// <summary>An interactive control, or a panel with a visible direct child that is one.</summary>
    private static bool IsInlineControl(FrameworkElement element)
    {
        if (IsInteractive(element))
            return true;
            // Looks one level deep only, at visible direct children.
            return element is System.Windows.Controls.Panel panel && panel.Children.OfType<FrameworkElement>()
                .Any(child => child.Visibility == Visibility.Visible && IsInteractive(child));
    }

    /// <summary>A thin marker border, no wider or no taller than 12 px.</summary>
    private static bool IsMicroMarker(FrameworkElement element) => element is Border &&
        (element.Width <= Inset || element.Height <= Inset);

    private static Thickness AtLeast(Thickness thickness, double horizontal, double vertical) => new
     (Math.Max(thickness.Left, horizontal), Math.Max(thickness.Top, vertical), Math.Max(thickness.Right, horizontal), Math.Max(thickness.Bottom, vertical));

    /// <summary>Lifts each non-zero side below 16 px to 16 px; zeros and larger values stay.</summary>
    private static Thickness LiftCushions(Thickness thickness) => new
     (LiftCushion(thickness.Left), LiftCushion(thickness.Top), LiftCushion(thickness.Right), LiftCushion(thickness.Bottom));

    /// <summary>
    /// Negative values are left unchanged, as are zero and values of 16 or more.
    /// </summary>
    private static double LiftCushion(double value) => value > 0 && value < Group ? Group : value;

    /// <summary>Raise the right side's minimum only — never lowers an authored value.</summary>
    private static Thickness AtLeastRight(Thickness thickness, double right) => new
     (thickness.Left, thickness.Top, Math.Max(thickness.Right, right), thickness.Bottom);

    /// <summary>Every <typeparamref name="T"/> in the visual tree below
    /// <paramref name="parent"/>, depth-first. Copy the results to a list before changing
    /// the tree.</summary>
    private static System.Collections.Generic.IEnumerable<T> Descendants<T>(System.Windows.DependencyObject parent)
        where T : System.Windows.DependencyObject
    {
        // Recursion goes through every child, so T-typed elements nested inside other T elements
        // are also returned.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int index = 0; index < count; index++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, index);
            if (child is T match)
            {
                yield return match;
            }

            foreach (T descendant in Descendants<T>(child))
            {
                yield return descendant;
            }
        }
    }
}
