using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using App.Core;

namespace BELVEMEX.AI.IranOption.Matrix;

/// <summary>
/// The lab matrix's presentation. Draws an already-built <see cref="MatrixTable"/> onto a
/// canvas grid and nothing else.
///
/// The grid fills the window: cell width is the width left over after the price column,
/// so the columns always reach the panel's edge; when that would squeeze a column below
/// its useful width the grid scrolls instead.
/// </summary>
internal partial class LabMatrixWindow : Window
{
    /// <summary>The price column's width.</summary>
    private const double PriceWidth = 132;

    /// <summary>Header / row geometry — fixed.</summary>
    private const double HeadHeight = 44, RowHeight = 30, MinCellWidth = 96;

    private readonly StrategyTableViewModel _model;

    public LabMatrixWindow(StrategyTableViewModel model)
    {
        InitializeComponent();
        _model = model;
        DataContext = model;

        // The canvas is rebuilt from scratch whenever the model produces a new table.
        model.TableChanged += RenderGrid;
        // Cell width depends on the viewport width, so a resize redraws the grid.
        Host.SizeChanged += (_, _) => RenderGrid();
        PreviewKeyDown += (_, e) =>
        {
            // Escape closes the sheet.
            if (e.Key != System.Windows.Input.Key.Escape)
            {
                return;
            }

            e.Handled = true;
            Close();
        };
        // Unsubscribing stops the long-lived model from keeping a closed window alive and
        // redrawing it.
        Closed += (_, _) => model.TableChanged -= RenderGrid;
        RenderGrid();
    }

    /// <summary>Opens the lab grid over the owner window.</summary>
    public static void ShowMatrix(Window owner, StrategyTableViewModel model) =>
        new LabMatrixWindow(model) { Owner = owner }.ShowDialog();

    /// <summary>Close button.</summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>Builds the grid for the current table.</summary>
    internal void RenderGrid()
    {
        // Every render starts from an empty canvas. Nothing is kept between renders.
        GridCanvas.Children.Clear();
        MatrixTable table = _model.Table;
        TitleText.Text = table.Title;
        CaveatText.Text = table.Caveat;
        // When the table has no example line, a fixed hint explaining cell signs is shown instead.
        ExampleText.Text = string.IsNullOrEmpty(table.Example) ? "عدد روی هر خانه = سود (+) یا زیان (−) همان خانه" : table.Example;

        if (!table.HasData)
        {
            // The caveat becomes the empty-state message when there is one. It is then cleared
            // below so it does not appear twice.
            EmptyText.Text = string.IsNullOrEmpty(table.Caveat) ? "داده‌ای برای نمایش جدول وجود ندارد." : table.Caveat;
            EmptyText.Visibility = Visibility.Visible;
            CaveatText.Text = string.Empty;
            return;
        }

        EmptyText.Visibility = Visibility.Collapsed;
        int cols = table.Columns.Count;
        // Before layout the viewport width is 0, so 860 is used instead. For example, a 1000-wide
        // viewport leaves 1000 − 132 − 20 = 848 for the cells, with 20 reserved for the scrollbar.
        double usable = Math.Max(0, (Host.ActualWidth > 0 ? Host.ActualWidth : 860) - PriceWidth - 20);
        // With 6 columns that is 848 / 6 ≈ 141.3 each. Below 96 the width stays at 96 and the grid
        // scrolls.
        double cellWidth = Math.Max(MinCellWidth, usable / cols);
        // The price column sits at the right edge, from width − PriceWidth to width.
        double width = PriceWidth + (cols * cellWidth);

        // ── Header row: the price column's corner, then one band per column; expiry
        // columns are drawn in the deeper tone.
        DrawCell(width - PriceWidth, 0, PriceWidth, HeadHeight, "قیمت متوقع", _model.MoneyUnit,
            ThemePalette.Raised, ThemePalette.Text, null, bold: true);
        for (int c = 0; c < cols; c++)
        {
            var column = table.Columns[c];
            DrawCell(
                ColumnLeft(c),
                0,
                cellWidth,
                HeadHeight,
                column.Head,
                column.Sub,
                column.IsExpiry ? ThemePalette.Deep : ThemePalette.Raised,
                ThemePalette.Text,
                column.Tooltip + (column.IsExpiry ? " — سررسید" : ""),
                bold: true);
        }

        // ── Body, one row per expected price. The current-price row is marked
        // with a deeper price cell and an outline.
        for (int r = 0; r < table.Rows.Count; r++)
        {
            var row = table.Rows[r];
            double y = HeadHeight + (r * RowHeight);
            // The current-price row is recognised only by this exact marker text.
            bool current = row.Marker == "قیمت فعلی پایه";
            DrawCell(width - PriceWidth, y, PriceWidth, RowHeight, row.PriceText, row.Marker,
                current ? ThemePalette.Deep : ThemePalette.Raised,
                ThemePalette.Text,
                row.Marker.Length > 0 ? row.Marker : null,
                bold: true,
                inline: true);

            // Cells are drawn from the right, so cell c lines up with header column c.
            for (int c = 0; c < row.Cells.Count; c++)
            {
                var cell = row.Cells[c];
                DrawCell(
                    ColumnLeft(c),
                    y,
                    cellWidth,
                    RowHeight,
                    cell.Text,
                    null,
                    cell.Background,
                    cell.Foreground,
                    cell.Tooltip,
                    current);
            }

            // The outline is added after the row's cells so it draws on top of them. It is not
            // hit-testable, so the tooltips below it still work.
            if (current)
            {
                // Top and bottom hairlines across the whole row.
                Border line = new()
                {
                    Width = width,
                    Height = RowHeight,
                    BorderBrush = FrozenBrush(ThemePalette.Accent),
                    BorderThickness = new Thickness(0, 1.5, 0, 1.5),
                    IsHitTestVisible = false,
                };
                Canvas.SetLeft(line, 0);
                Canvas.SetTop(line, y);
                GridCanvas.Children.Add(line);
            }
        }

        // Explicit canvas size, because a Canvas reports no size from its children and the
        // ScrollViewer needs one to scroll.
        GridCanvas.Width = width;
        GridCanvas.Height = HeadHeight + (table.Rows.Count * RowHeight);

        // Left edge of a column, laid out right to left beside the price column.
        double ColumnLeft(int index) =>
            width - PriceWidth - ((index + 1) * cellWidth);
    }

    private void DrawCell(
        double x,
        double y,
        double w,
        double h,
        string text,
        string? subText,
        Color fill,
        Color fore,
        string? tooltip,
        bool bold = false,
        bool inline = false)
    {
        StackPanel stack = new() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
        // Only the price column shows value and marker on one line. Other cells stack the
        // secondary text underneath.
        if (inline && !string.IsNullOrEmpty(subText))
        {
            // Price column: value and marker share one line, the marker muted.
            stack.Orientation = Orientation.Horizontal;
        }

        stack.Children.Add(new TextBlock
        {
            Text = text,
            Foreground = FrozenBrush(fore),
            FontSize = 12.5,
            FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight,
        });
        if (!string.IsNullOrEmpty(subText))
        {
            // The secondary line, coloured for readability on the cell's fill.
            stack.Children.Add(new TextBlock
            {
                Text = subText,
                Foreground = FrozenBrush(PayoffCalculator.GetReadableTextColor(fill)),
                FontSize = 11.5,
                HorizontalAlignment = HorizontalAlignment.Center,
                FlowDirection = FlowDirection.RightToLeft,
                Margin = inline ? new Thickness(8, 0, 0, 0) : new Thickness(0),
            });
        }

        Border border = new()
        {
            Width = w,
            Height = h,
            Background = FrozenBrush(fill),
            BorderBrush = FrozenBrush(ThemePalette.Line),
            BorderThickness = new Thickness(0.5),
            Child = stack,
        };
        if (!string.IsNullOrEmpty(tooltip))
        {
            border.ToolTip = tooltip;
        }

        Canvas.SetLeft(border, x);
        Canvas.SetTop(border, y);
        GridCanvas.Children.Add(border);
    }

    /// <summary>A frozen solid brush for one colour.</summary>
    private static SolidColorBrush FrozenBrush(Color color)
    {
        // Freezing makes each brush immutable and cheaper for WPF to render.
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }
}
