/*
 * Rebuilds the header of the first option payoff chart card in a strategy view, and provides a
 * borderless full-screen window that mirrors a chart. RebuildLegendRows walks up from the chart to
 * its grid and border card, empties the header stack panel and refills it. In the light theme it
 * shows a title with help text; otherwise it shows a title row and a wrapping legend row, and in
 * both cases it moves the capital readout into the new header. It then turns the plot hint into a
 * hover tooltip, makes the card height follow the enclosing ScrollViewer, and moves the legs table
 * block to the row right under the card. FullScreenChartWindow binds its own chart one-way to a
 * source chart and releases the hover helper and the bindings when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using Localization;

namespace App.OptionPayoff;

internal static class ChartLayout
{
    public const string TitleLineId = "LabChartTitleLine";
    public const string LegendLineId = "LabChartLegendLine";
    public const string CapitalId = "LabCapitalLine";
    /// <summary>
    /// Serves both as the lower bound of the plot height and as the threshold above which the
    /// leftover viewport height becomes a cap in ComputeCardHeight.
    /// </summary>
    public const double MinCardHeight = 240;
    public const double HeightShare = 1.0 / 3.0;
    public const double PlotMinHeight = 120;
    /// <summary>
    /// Subtracted from the available height in ComputeCardHeight and added back in SyncCardHeight,
    /// so the strips sit outside the share-based plot height.
    /// </summary>
    public const double StripsHeight = 100;
    public const double NavyHeaderHeight = 49;
    public const double LightCellsExtra = 3;
    public const string HelpId = "LabChartHelp";
    public const string Help =
        "هر پا یک نشانه روی نوار پایین است: سبز خرید، قرمز فروش؛ «ض» اختیار خرید، «ط» اختیار فروش. " +
        "نشانه فقط روی قیمت‌های اعمالی که برای این سررسید هست می‌نشیند. " +
        "بکشید، یا کلیک کنید و با کلیدهای چپ و راست یا دکمه‌های جدول پله‌پله ببرید.";
    public const string LegsGridName = "BuilderLegsGrid";

    /// <summary>
    /// Extra height for a light header row that is taller than the navy header, plus a fixed 3. For
    /// example, a row of 60 gives 11 + 3 = 14, and any row of 49 or less gives just 3.
    /// </summary>
    public static double CalcHeaderOffset(double rowHeight) => Math.Max(0, rowHeight - NavyHeaderHeight) + LightCellsExtra;
    /// <summary>
    /// One third of the width, capped by the height left after the strips only when that leftover
    /// exceeds 240, never below 240, and rounded. Width 900 with height 500 gives share 300 and cap
    /// 400, so 300. Width 900 with height 300 leaves 200, which is not above 240, so there is no
    /// cap and the result is 300. Width 600 gives share 200, raised to 240.
    /// </summary>
    public static double ComputeCardHeight(double width, double height)
    {
        double share = Math.Max(width, 0) * HeightShare;
        double available = height - StripsHeight;
        double limit = available > MinCardHeight ? available : double.PositiveInfinity;
        return Math.Round(Math.Max(MinCardHeight, Math.Min(share, limit)));
    }
    /// <summary>
    /// Returns null rather than empty text, so a blank or disabled hint clears the tooltip instead
    /// of showing an empty box.
    /// </summary>
    public static string TextIfEnabled(bool enabled, string text) => enabled && !string.IsNullOrWhiteSpace(text) ? text : null;

    /// <summary>
    /// Sentinel placed in the header's Tag and compared by reference, so only a header already
    /// rebuilt by this class is skipped.
    /// </summary>
    private static readonly object Done = new object();

    public static void RebuildLegendRows(OptionStrategyView view)
    {
        // Each guard below returns without touching the tree when the expected chart, grid, card,
        // header, two text blocks or legend panel is missing.
        OptionPayoffChart? chart = WatermarkOverlay.FindPayoffCharts(view).FirstOrDefault();
        Grid? chartGrid = chart?.Parent as Grid;
        if (chartGrid?.Parent is not Border card) return;
        Grid? topRow = chartGrid.Children.OfType<Grid>().FirstOrDefault(row => Grid.GetRow(row) == 0);
        if (topRow?.Children is not { Count: > 0 }) return;
        if (topRow.Children[0] is not StackPanel header || header.Tag == Done) return;
        List<TextBlock> texts = header.Children.OfType<TextBlock>().ToList();
        StackPanel? legend = header.Children.OfType<StackPanel>().FirstOrDefault();
        if (texts.Count < 2 || legend == null) return;
        // Marked before the children are cleared, so a repeated call on the same header exits at
        // the Tag check instead of finding an emptied panel.
        header.Tag = Done;
        TextBlock firstText = texts[0];
        TextBlock secondText = texts[1];
        // The captured text blocks and legend are detached here, so they can be added to the new
        // rows; a WPF element can have only one logical parent.
        header.Children.Clear();
        // The light layout drops the first text and the legend, and uses the second text as the
        // title. It passes chartGrid so the height of the header row is added to the card height.
        if (ThemeManager.IsLight)
        {
            BuildLightHeader(header, secondText, chart);
            WireHoverTooltip(chart);
            chart.MinHeight = 220;
            SyncCardHeight(card, chartGrid);
            ShiftGridRows(card);
            return;
        }
        var titleRow = new DockPanel { LastChildFill = true };
        AutomationProperties.SetAutomationId(titleRow, StringTable.StringEntry722());
        DockPanel.SetDock(firstText, Dock.Left);
        firstText.VerticalAlignment = VerticalAlignment.Center;
        secondText.Margin = new Thickness(12, 0, 0, 0);
        secondText.VerticalAlignment = VerticalAlignment.Center;
        // The binding's source is the text block itself, so its tooltip follows a property of the
        // same block.
        secondText.SetBinding(FrameworkElement.ToolTipProperty, new Binding(StringTable.StringEntry242()) { Source = secondText });
        titleRow.Children.Add(firstText);
        titleRow.Children.Add(secondText);
        var legendRow = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        AutomationProperties.SetAutomationId(legendRow, StringTable.StringEntry723());
        legend.Margin = new Thickness(0, 0, 16, 0);
        legend.VerticalAlignment = VerticalAlignment.Center;
        legendRow.Children.Add(legend);
        TextBlock? capital = FindHintBlock(chart);
        // The readout is moved only when it has a Panel parent and a CapitalReadout tag. It is
        // removed from the old panel first, then switched to its short form and refreshed.
        if (capital?.Parent is Panel capitalParent && capital.Tag is PayoffHover.CapitalReadout readout)
        {
            capitalParent.Children.Remove(capital);
            capital.Margin = new Thickness(0);
            capital.TextWrapping = TextWrapping.NoWrap;
            capital.TextTrimming = TextTrimming.CharacterEllipsis;
            capital.VerticalAlignment = VerticalAlignment.Center;
            legendRow.Children.Add(capital);
            readout.Short = true;
            readout.Refresh();
        }
        header.Children.Add(titleRow);
        header.Children.Add(legendRow);
        WireHoverTooltip(chart);
        // 120pt plot + the 100pt strip of calendar dots and underlying price.
        chart.MinHeight = 220;
        // No grid is passed, so the dark layout adds no header offset to the card height.
        SyncCardHeight(card);
        ShiftGridRows(card);
    }

    /// <summary>
    /// The capital readout is docked right before the title is added, so with LastChildFill the
    /// title takes the remaining width and is trimmed with an ellipsis. The help text goes on its
    /// own line below.
    /// </summary>
    private static void BuildLightHeader(StackPanel header, TextBlock title, OptionPayoffChart chart)
    {
        var titleRow = new DockPanel { LastChildFill = true };
        AutomationProperties.SetAutomationId(titleRow, StringTable.StringEntry722());
        TextBlock? capital = FindHintBlock(chart);
        if (capital?.Parent is Panel capitalParent && capital.Tag is PayoffHover.CapitalReadout readout)
        {
            capitalParent.Children.Remove(capital);
            capital.Margin = new Thickness(12, 0, 0, 0);
            capital.TextWrapping = TextWrapping.NoWrap;
            capital.TextTrimming = TextTrimming.CharacterEllipsis;
            capital.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(capital, Dock.Right);
            titleRow.Children.Add(capital);
            readout.Short = true;
            readout.Refresh();
        }
        title.Margin = new Thickness(0);
        title.FontSize = 15;
        title.FontWeight = FontWeights.Bold;
        title.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry072());
        title.VerticalAlignment = VerticalAlignment.Center;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        title.SetBinding(FrameworkElement.ToolTipProperty, new Binding(StringTable.StringEntry242()) { Source = title });
        titleRow.Children.Add(title);
        var help = new TextBlock
        {
            Text = StringTable.StringEntry724(),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            LineHeight = 19,
            Margin = new Thickness(0, 6, 0, 0)
        };
        help.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry073());
        AutomationProperties.SetAutomationId(help, StringTable.StringEntry725());
        TextBlockWatcher.MarkWatched(help);
        header.Children.Add(titleRow);
        header.Children.Add(help);
    }

    /// <summary>
    /// Looks for a sibling Border whose logical tree holds the named DataGrid. When that block sits
    /// more than one row below the card, every sibling strictly between the two moves down one row,
    /// and the block takes the row right after the card. With the card in row 1 and the legs in row
    /// 4, rows 2 and 3 become 3 and 4, and the legs go to row 2. A second call finds legsRow equal
    /// to cardRow + 1 and returns.
    /// </summary>
    public static void ShiftGridRows(Border card)
    {
        if (card.Parent is not Grid grid) return;
        FrameworkElement? legsBlock = grid.Children.OfType<FrameworkElement>().FirstOrDefault(element =>
            element is Border border && FindDescendant<DataGrid>(border, dataGrid => dataGrid.Name == StringTable.StringEntry996()) != null);
        if (legsBlock == null) return;
        int cardRow = Grid.GetRow(card);
        int legsRow = Grid.GetRow(legsBlock);
        if (legsRow <= cardRow + 1) return;
        foreach (UIElement child in grid.Children.OfType<UIElement>())
        {
            int row = Grid.GetRow(child);
            if (row > cardRow && row < legsRow) Grid.SetRow(child, row + 1);
        }
        Grid.SetRow(legsBlock, cardRow + 1);
    }

    /// <summary>
    /// Depth-first, pre-order search over the logical tree only, returning the first match.
    /// Elements that exist only in templates are not reached.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject parent, Func<T, bool> match) where T : DependencyObject
    {
        foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            if (child is T candidate && match(candidate)) return candidate;

            T? found = FindDescendant(child, match);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Removes the named hint block from its panel and shows its text as a tooltip above the plot.
    /// The tooltip appears only while the plot cursor is the horizontal-resize cursor and the hint
    /// is visible. Nothing is wired when either named element is missing, and each call adds
    /// another pair of handlers.
    /// </summary>
    public static void WireHoverTooltip(OptionPayoffChart chart)
    {
        TextBlock? hint = chart.FindName(StringTable.StringEntry726()) as TextBlock;
        if (hint == null || chart.FindName(StringTable.StringEntry096()) is not FrameworkElement plot) return;
        if (hint.Parent is Panel hintParent) hintParent.Children.Remove(hint);
        ToolTipService.SetPlacement(plot, PlacementMode.Top);
        ToolTipService.SetInitialShowDelay(plot, 200);
        plot.MouseMove += (_, _) =>
            plot.ToolTip = TextIfEnabled(plot.Cursor == Cursors.SizeWE && hint.Visibility == Visibility.Visible, hint.Text);
        plot.MouseLeave += (_, _) => plot.ToolTip = null;
    }

    /// <summary>
    /// Removes any MaxHeight and sets a floor of 340. Without a ScrollViewer ancestor, only these
    /// two values change.
    /// </summary>
    private static void SyncCardHeight(Border card, Grid? lightBody = null)
    {
        card.MaxHeight = double.PositiveInfinity;
        card.MinHeight = 340;
        ScrollViewer? scroll = FindAncestor<ScrollViewer>(card);
        if (scroll == null) return;

        void UpdateHeight()
        {
            // The width excludes the system scrollbar width and the card's horizontal margins. A
            // non-positive width, such as before the first layout pass, leaves the height
            // unchanged.
            double width = scroll.ActualWidth - SystemParameters.VerticalScrollBarWidth - card.Margin.Left - card.Margin.Right;
            if (width <= 0) return;
            // For a 1000 by 700 viewport with no margins and a 17-pixel scrollbar: width 983,
            // share 327.67, cap 600, rounded to 328, plus 100 for the strips, giving 428.
            double height = ComputeCardHeight(width, scroll.ActualHeight - card.Margin.Top - card.Margin.Bottom) + StripsHeight;
            if (lightBody?.RowDefinitions is { Count: > 0 })
                height += Math.Round(CalcHeaderOffset(lightBody.RowDefinitions[0].ActualHeight));
            // Writes only when the height differs by more than half a unit, so repeated
            // SizeChanged events at the same size leave Height untouched.
            if (double.IsNaN(card.Height) || Math.Abs(card.Height - height) > 0.5)
                card.Height = height;
        }

        // These handlers are never removed; they live as long as the ScrollViewer and the header
        // row.
        scroll.SizeChanged += (_, _) => UpdateHeight();
        FrameworkElement? topRow = lightBody?.Children.OfType<FrameworkElement>().FirstOrDefault(element => Grid.GetRow(element) == 0);
        // In the light layout the offset depends on the actual height of row 0, so a resize of
        // that row recomputes the card height.
        if (topRow != null) topRow.SizeChanged += (_, _) => UpdateHeight();
        UpdateHeight();
    }

    /// <summary>
    /// Depth-first logical-tree search that returns the first TextBlock whose automation id
    /// matches.
    /// </summary>
    public static TextBlock? FindHintBlock(DependencyObject parent)
    {
        foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            if (child is TextBlock block && AutomationProperties.GetAutomationId(block) == StringTable.StringEntry727()) return block;

            TextBlock? found = FindHintBlock(child);
            if (found != null) return found;
        }
        return null;
    }

    private static T? FindAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        // At each step the logical parent is preferred, with a fallback to the visual parent, so
        // the walk can continue past elements that have no logical parent.
        DependencyObject? parent = LogicalTreeHelper.GetParent(element) ?? VisualTreeHelper.GetParent(element);
        while (parent != null)
        {
            if (parent is T found) return found;
            parent = LogicalTreeHelper.GetParent(parent) ?? VisualTreeHelper.GetParent(parent);
        }
        return null;
    }
}

/// <summary>
/// Borderless, maximized, right-to-left window that is hidden from the taskbar. It hosts a fresh
/// chart fed one-way from the source chart, so no value flows back to the source through these
/// bindings.
/// </summary>
internal sealed class FullScreenChartWindow : Window
{
    public const string ChartId = "LabFullScreenChart";
    public const string CloseId = "LabFullScreenClose";
    public const string CloseTip = "بستن نمایش تمام‌صفحه (Esc)";

    public FullScreenChartWindow(OptionPayoffChart source, string title, BindingBase statusBinding, Func<OptionStrategyWorkspace?> workspace, ReturnsModel returns, Func<string?> moneyUnit, string watermarkTitle, string watermarkDetail)
    {
        Title = title;
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        WindowState = WindowState.Maximized;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        FlowDirection = FlowDirection.RightToLeft;
        Language = XmlLanguage.GetLanguage(StringTable.StringEntry728());
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        SetResourceReference(FontFamilyProperty, StringTable.StringEntry729());
        SetResourceReference(BackgroundProperty, StringTable.StringEntry730());
        SetResourceReference(ForegroundProperty, StringTable.StringEntry072());

        var root = new DockPanel { Margin = new Thickness(24) };
        root.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(StringTable.StringEntry731()) });

        Chart = new OptionPayoffChart();
        AutomationProperties.SetAutomationId(Chart, StringTable.StringEntry732());
        BindingOperations.SetBinding(Chart, OptionPayoffChart.DataProperty,
            new Binding(StringTable.StringEntry733()) { Source = source, Mode = BindingMode.OneWay });
        BindingOperations.SetBinding(Chart, OptionPayoffChart.DragTargetProperty,
            new Binding(StringTable.StringEntry734()) { Source = source, Mode = BindingMode.OneWay });
        WatermarkOverlay.AttachWatermarks(Chart, watermarkTitle, watermarkDetail);
        // Attach yields a sequence of which only the first item is kept, so Hover can be null and
        // is null-checked on close.
        Hover = PayoffHover.Attach(Chart, workspace, returns, moneyUnit).FirstOrDefault();
        Rail = OptionPayoffRail.Attach(Chart);
        ChartLayout.WireHoverTooltip(Chart);

        var close = new Button
        {
            Content = StringTable.StringEntry735(),
            FontSize = 16,
            MinWidth = 40,
            Height = 36,
            Padding = new Thickness(12, 0, 12, 0),
            ToolTip = StringTable.StringEntry736(),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(16, 0, 0, 0)
        };
        close.SetResourceReference(StyleProperty, StringTable.StringEntry325());
        AutomationProperties.SetAutomationId(close, StringTable.StringEntry737());
        AutomationProperties.SetName(close, StringTable.StringEntry738());
        close.Click += OnCloseClick;
        DockPanel.SetDock(close, Dock.Right);

        var heading = new TextBlock
        {
            Text = title,
            FontSize = 18,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry072());
        DockPanel.SetDock(heading, Dock.Left);

        var status = new TextBlock
        {
            FontSize = 13,
            Margin = new Thickness(16, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        status.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry073());
        status.SetBinding(TextBlock.TextProperty, statusBinding);

        var header = new DockPanel { LastChildFill = true, Margin = new Thickness(0, 0, 0, 16) };
        // Order matters in the DockPanel. The close button and the heading are docked, and the
        // status added last fills the remaining width. Because the window is right-to-left, the
        // Left and Right dock sides are mirrored on screen.
        header.Children.Add(close);
        header.Children.Add(heading);
        header.Children.Add(status);

        var frame = new Border { Child = Chart };
        frame.SetResourceReference(StyleProperty, StringTable.StringEntry094());
        frame.Padding = new Thickness(16);

        // Only the header is docked; the frame, added last, fills the rest of the window.
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);
        root.Children.Add(frame);
        Content = root;

        // The tunnelling preview event lets Escape close the window before a focused child can
        // handle the key.
        PreviewKeyDown += OnPreviewKeyDown;
        Closed += OnClosed;
    }

    internal static bool IsEscapeKey(Key key) => key == Key.Escape;

    public OptionPayoffChart Chart { get; }

    internal PayoffHover? Hover { get; }
    internal OptionPayoffRail Rail { get; }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!IsEscapeKey(e.Key)) return;
        e.Handled = true;
        Close();
    }

    /// <summary>
    /// Detaches the hover helper and clears the chart bindings, so the closed window's chart no
    /// longer follows the source chart.
    /// </summary>
    private void OnClosed(object? sender, EventArgs e)
    {
        Hover?.Detach();
        BindingOperations.ClearAllBindings(Chart);
    }
}
