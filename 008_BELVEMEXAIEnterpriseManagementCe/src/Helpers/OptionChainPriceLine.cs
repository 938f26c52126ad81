/*
 * Draws a line with a rounded price label across an option chain DataGrid, at the height where the
 * underlying price falls between its two bracketing strike rows. Setting Target hooks the grid's
 * load, size, scroll and item-change events, and each of these ends in a queued repaint. OnRender
 * then measures the realized rows, places the price with Locate and draws clipped to the rows
 * area. Locate and Interpolate are static and work on plain strike and y pairs, so the placement
 * math needs no visual tree.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

/// <summary>
/// خط قیمت نقدی زیربنایِ زنجیرهٔ آپشن.
/// قیمت میان ردیفِ بالا و پایین تقسیم می‌شود،
/// با رعایت <see cref="TextClearance"/> از مرز هر ردیف.
/// </summary>
public sealed class OptionChainPriceLine : FrameworkElement
{
    /// <summary>
    /// Locate uses the smaller of this and 30% of the gap between two row centres, so close rows
    /// still leave a band.
    /// </summary>
    public const double TextClearance = 9;

    public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
        nameof(Target), typeof(DataGrid), typeof(OptionChainPriceLine),
        new PropertyMetadata(null, static (d, e) =>
            ((OptionChainPriceLine)d).OnTargetChanged((DataGrid?)e.OldValue, (DataGrid?)e.NewValue)));

    public static readonly DependencyProperty PriceProperty = DependencyProperty.Register(
        nameof(Price), typeof(decimal), typeof(OptionChainPriceLine),
        new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty PriceTextProperty = DependencyProperty.Register(
        nameof(PriceText), typeof(string), typeof(OptionChainPriceLine),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public string? PriceText
    {
        get => (string?)GetValue(PriceTextProperty);
        set => SetValue(PriceTextProperty, value);
    }

    public DataGrid? Target
    {
        get => (DataGrid?)GetValue(TargetProperty);
        set => SetValue(TargetProperty, value);
    }

    public decimal Price
    {
        get => (decimal)GetValue(PriceProperty);
        set => SetValue(PriceProperty, value);
    }

    private static T Frozen<T>(T f) where T : Freezable { f.Freeze(); return f; }

    /// <summary>
    /// The line colour is adapted for the foreground role of the theme active when the type is
    /// first used. The pill fill keeps the raw colour, and these statics are not rebuilt later.
    /// </summary>
    private static readonly Brush LineBrush = Frozen(new SolidColorBrush(
        AppTheme.Adapt(Color.FromRgb(0x15, 0x65, 0xC0), ThemeRole.Foreground)));
    private static readonly Brush PillText = Brushes.White;
    private static readonly Brush PillFill = Frozen(new SolidColorBrush(Color.FromRgb(0x15, 0x65, 0xC0)));
    private static readonly Pen LinePen = FrozenPen(LineBrush, 2);
    private static Pen FrozenPen(Brush brush, double width) { var p = new Pen(brush, width); p.Freeze(); return p; }

    private ScrollViewer? _scroll;
    private INotifyCollectionChanged? _items;
    /// <summary>
    /// Set while a repaint is queued, so a burst of scroll or collection events collapses into one
    /// InvalidateVisual.
    /// </summary>
    private bool _queued;

    public OptionChainPriceLine()
    {
        // روی ردیف\u200Cها نقاشی می\u200Cکند و نباید کلیکی را ببلعد که به سلول می\u200Cخورد.
        IsHitTestVisible = false;
        Focusable = false;
    }

    /// <summary>
    /// The old grid is unhooked fully before the new one is hooked. A grid that is already loaded
    /// is attached at once instead of waiting for Loaded.
    /// </summary>
    private void OnTargetChanged(DataGrid? old, DataGrid? grid)
    {
        if (old is not null)
        {
            old.Loaded -= OnGridLoaded;
            old.SizeChanged -= OnGridSizeChanged;
            Detach();
        }
        if (grid is null) return;

        grid.Loaded += OnGridLoaded;
        grid.SizeChanged += OnGridSizeChanged;
        if (grid.IsLoaded) Attach(grid);
    }

    private void OnGridLoaded(object sender, RoutedEventArgs e) => Attach((DataGrid)sender);

    private void OnGridSizeChanged(object sender, SizeChangedEventArgs e) => Redraw();

    private void Attach(DataGrid grid)
    {
        // Detach first, so a repeated Attach after a later Loaded does not stack a second handler.
        Detach();
        // The first ScrollViewer found depth-first is taken. If the template has not been applied
        // yet, there is none, and scrolling will not trigger repaints.
        _scroll = FindDescendant<ScrollViewer>(grid);
        if (_scroll is not null)
            _scroll.ScrollChanged += OnScrollChanged;

        _items = grid.Items;
        _items.CollectionChanged += OnItemsChanged;
        Redraw();
    }

    private void Detach()
    {
        if (_scroll is not null)
            _scroll.ScrollChanged -= OnScrollChanged;
        if (_items is not null)
            _items.CollectionChanged -= OnItemsChanged;
        _scroll = null;
        _items = null;
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e) => Redraw();

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Redraw();

    /// <summary>
    /// Defers InvalidateVisual to Background priority, so layout from the triggering change, such
    /// as new row containers after a scroll, is done before OnRender measures rows.
    /// </summary>
    private void Redraw()
    {
        if (_queued) return;
        _queued = true;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            _queued = false;
            InvalidateVisual();
        });
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (Target is not { } grid || Price <= 0 || grid.Visibility != Visibility.Visible) return;
        if (Place(grid, Price) is not { } placed) return;
        var (y, x, viewport, priceTop, priceBottom) = placed;

        dc.PushClip(new RectangleGeometry(viewport));
        dc.DrawLine(LinePen, new Point(viewport.Left, y), new Point(viewport.Right, y));

        // An empty PriceText falls back to the price with two decimals and invariant separators;
        // for example, 1234.5 becomes "1,234.50".
        var text = new FormattedText(
            string.IsNullOrEmpty(PriceText) ? Price.ToString("N2", CultureInfo.InvariantCulture) : PriceText!,
            CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            AppFont.Typeface(FontWeights.Bold), 11.5, PillText,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        double w = text.Width + 14, h = text.Height + 2;
        double top = y - h / 2;
        // When the clearance band is at least the pill height minus 4, the pill is clamped to
        // reach at most 2 units beyond the band; otherwise it stays centred on the line. Example:
        // band 100 to 120 with h 16 clamps top between 98 and 106.
        if (priceBottom - priceTop >= h - 4)
            top = Math.Clamp(top, priceTop - 2, priceBottom + 2 - h);

        var rect = new Rect(x - w / 2, top, w, h);
        dc.DrawRoundedRectangle(PillFill, null, rect, h / 2, h / 2);
        dc.DrawText(text, new Point(rect.Left + 7, rect.Top + 1));
        dc.Pop();
    }

    /// <summary>
    /// Only realized row containers are found, so strikes scrolled out of a virtualized grid are
    /// ignored. Returns null when there are no rows, no bracket, no content presenter, or the line
    /// falls outside the viewport.
    /// </summary>
    private (double RowY, double X, Rect Viewport, double PriceTop, double PriceBottom)? Place(DataGrid grid, decimal price)
    {
        var rows = new List<(decimal Strike, double Top, double Bottom, DataGridRow Row)>();
        foreach (var r in Descendants<DataGridRow>(grid))
        {
            if (r.Item is not OptionStrikeRow strikeRow
                    || r.Visibility != Visibility.Visible || r.ActualHeight <= 0)
                continue;
            var at = r.TranslatePoint(new Point(0, 0), this);
            rows.Add((strikeRow.Strike, at.Y, at.Y + r.ActualHeight, r));
        }
        if (rows.Count == 0) return null;
        // Sorting gives Locate ascending strikes whatever order the grid displays them in.
        rows.Sort((a, b) => a.Strike.CompareTo(b.Strike));

        if (Locate(rows.Select(r => (r.Strike, (r.Top + r.Bottom) / 2)).ToList(), price, TextClearance) is not { } located)
            return null;

        double? liveY = located.RowY;
        var host = FindDescendant<ScrollContentPresenter>(grid);
        if (host is null)
            return null;
        var hostTopLeft = host.TranslatePoint(new Point(0, 0), this);
        var hostBottomRight = host.TranslatePoint(new Point(host.ActualWidth, host.ActualHeight), this);
        var viewport = new Rect(hostTopLeft, hostBottomRight);
        // A line that would fall above or below the visible rows draws nothing instead of being
        // clipped away.
        if (liveY is { } lined && (lined < viewport.Top || lined > viewport.Bottom)) return null;

        // The nearest strike supplies the cell that centres the label. Ties keep the lower strike,
        // since the list is sorted and OrderBy is stable.
        var nearest = rows.OrderBy(r => Math.Abs(r.Strike - price)).First().Row;

        // The strike column is matched by sort path, then by header text. Without either, the
        // label sits at the viewport's horizontal centre.
        var strikeColumn = grid.Columns.FirstOrDefault(c => c.SortMemberPath == nameof(OptionStrikeRow.Strike))
            ?? grid.Columns.FirstOrDefault(c => Equals(c.Header, "استرایک"));
        double pillCenterX = viewport.Left + viewport.Width / 2;
        if (strikeColumn is not null)
        {
            var cell = Descendants<DataGridCell>(nearest).FirstOrDefault(c => c.Column == strikeColumn);
            if (cell is not null)
            {
                var cellLeft = cell.TranslatePoint(new Point(0, 0), this).X;
                var cellRight = cell.TranslatePoint(new Point(cell.ActualWidth, 0), this).X;
                pillCenterX = (cellLeft + cellRight) / 2;
            }
        }
        return (liveY.Value, pillCenterX, viewport, located.PriceTop, located.PriceBottom);
    }

    /// <summary>
    /// فقط جای قیمت از <see cref="Locate"/>، یا null.
    /// </summary>
    public static double? Interpolate(
        IReadOnlyList<(decimal Strike, double RowY)> rows, decimal price, double clearance = TextClearance)
        => Locate(rows, price, clearance) is { } located ? located.RowY : null;

    /// <summary>
    /// جای قیمت در آرایهٔ استرایک + محدودهٔ پاکسازی (بالا، پایین)، یا null.
    /// </summary>
    public static (double RowY, double PriceTop, double PriceBottom)? Locate(
        IReadOnlyList<(decimal Strike, double RowY)> rows, decimal price, double clearance = TextClearance)
    {
        if (rows.Count == 0 || price <= 0) return null;

        // A single row places only a price equal to its strike, and the band then collapses to
        // that row's centre.
        if (rows.Count == 1)
            return rows[0].Strike == price ? (rows[0].RowY, rows[0].RowY, rows[0].RowY) : null;

        // Each adjacent pair is tested as a bracket. A price below the first strike or above the
        // last returns null.
        for (int i = 0; i + 1 < rows.Count; i++)
        {
            var (lo, loY) = rows[i];
            var (hi, hiY) = rows[i + 1];
            bool last = i + 2 == rows.Count;
            if (price < lo || price > hi)
                continue;
            // قطعهٔ بعدی، لبه را به همان ردیف می\u200Cفرستد؛ در فاصلهٔ پایانی می\u200Cماند تا خارج محدوده نشود.
            if (price == hi && !last) continue;

            // Rows whose centres are about 30 units apart or more get the full clearance; closer
            // rows get 30% of the gap.
            var gap = Math.Min(clearance, (hiY - loY) * 0.3);
            var top = loY + gap;
            var bottom = hiY - gap;
            // Example: strikes 100 and 105 at y 20 and 50 give gap 9 and band 29 to 41. A price of
            // 102 gives t 0.4 and y 33.8.
            var t = (double)((price - lo) / (hi - lo));
            return (top + t * (bottom - top), top, bottom);
        }
        return null;
    }

    private static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject
        => Descendants<T>(root).FirstOrDefault();

    private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is T t) yield return t;
            foreach (var d in Descendants<T>(child)) yield return d;
        }
    }
}
