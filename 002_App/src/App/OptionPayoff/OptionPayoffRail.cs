/*
 * Draws a strike rail under a payoff chart's plot, with tick marks for listed strikes, strike
 * labels, and one pin per option leg; the user drags a pin or steps it with the arrow keys to
 * change that leg's strike. Attach finds the chart's grid and plot element, inserts the rail in a
 * new row beneath the plot and subscribes it to the chart's Redrawn event. Redraw rebuilds every
 * child from the chart's Data and Geometry and records pin hit rectangles. The mouse handlers
 * hit-test those rectangles, then turn pointer x back into a price for the chart's DragTarget.
 * Selection and drag state are shared by all handlers, and EndDrag clears them.
 */
namespace App.OptionPayoff;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using App.Core;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using BELVEMEX.AI.Enterprise.Library.Models;
using Localization;

internal sealed class OptionPayoffRail : Canvas
{
    public const string RailId = "LabStrikeRail";
    public const string PinId = "LabStrikePin";

    /// <summary>
    /// Used as the rail's own height, as the band height in the light theme, and as the baseline
    /// for strike labels.
    /// </summary>
    public const double RailHeight = 46;
    public const double PinWidth = 30;
    public const double PinHeight = 22;
    public const double PinTop = 3;
    public const string Hint =
        "بکشید، یا کلیک کنید و با کلیدهای ← و → " +
        "یک قیمت اعمال جابه\u200cجا کنید. علامت\u200cهای نوار، قیمت\u200cهای اعمالی است که پا می\u200cتواند " +
        "رویشان بنشیند.";

    /// <summary>
    /// Pin sizes for the light theme; Redraw picks this set or the one above from
    /// ThemeManager.IsLight.
    /// </summary>
    public const double LightPinWidth = 40;
    public const double LightPinHeight = 20;
    public const double LightPinTop = 10;

    /// <summary>
    /// Themed brushes are read through ThemedValue.Value on every access, so each Redraw picks up
    /// whatever that value currently holds.
    /// </summary>
    private static System.Windows.Media.Brush BuyFill { get { return BuyFillThemed.Value; } }
    private static System.Windows.Media.Brush SellFill { get { return SellFillThemed.Value; } }
    private static System.Windows.Media.Brush Accent { get { return AccentThemed.Value; } }
    private static System.Windows.Media.Brush Soft { get { return SoftThemed.Value; } }
    private static System.Windows.Media.Brush Tick { get { return TickThemed.Value; } }
    private static System.Windows.Media.Brush Band { get { return BandThemed.Value; } }

    private static readonly ThemedValue<System.Windows.Media.Brush> BuyFillThemed = new(() => Brush(System.Windows.Media.Color.FromRgb(18, 94, 108)), () => Brush(System.Windows.Media.Color.FromRgb(232, 245, 233)));

    private static readonly ThemedValue<System.Windows.Media.Brush> SellFillThemed = new(() => Brush(System.Windows.Media.Color.FromRgb(58, 72, 94)), () => Brush(System.Windows.Media.Color.FromRgb(253, 236, 234)));

    private static readonly ThemedValue<System.Windows.Media.Brush> AccentThemed = new(() => Brush(ThemePalette.Accent));

    private static readonly ThemedValue<System.Windows.Media.Brush> SoftThemed = new(() => Brush(ThemePalette.TextSoft));

    private static readonly ThemedValue<System.Windows.Media.Brush> TickThemed = new(() => Brush(ThemeManager.IsLight ? System.Windows.Media.Color.FromRgb(154, 166, 176) : ThemePalette.Line));

    private static readonly ThemedValue<System.Windows.Media.Brush> BandThemed = new(() => Brush(ThemePalette.Raised));

    /// <summary>
    /// These brushes do not depend on the theme and are frozen once by the Brush helper.
    /// </summary>
    private static readonly Brush PinText = Brush(System.Windows.Media.Colors.White);
    private static readonly Brush BuyInk = Brush(System.Windows.Media.Color.FromRgb(46, 125, 50));
    private static readonly Brush SellInk = Brush(System.Windows.Media.Color.FromRgb(198, 40, 40));

    /// <summary>
    /// When bare is true, the side text is wrapped in Unicode left-to-right isolate and pop-isolate
    /// marks, so it keeps its direction inside surrounding text; Redraw passes the light-theme flag
    /// here.
    /// </summary>
    public static string LegLabel(OptionChartLeg l, bool bare)
    {
        if (!bare) return LegSideText(l);
        return '\u2066' + LegSideText(l) + '\u2069';
    }

    /// <summary>
    /// Strikes below 10000 use the normal strike format, larger ones are shown in thousands with a
    /// suffix; for example 25000 becomes 25 and takes the whole-number format, while 12500 becomes
    /// 12.5 and takes the other format.
    /// </summary>
    public static string FormatStrikeLabel(decimal strike)
    {
        if (strike < 10000) return OptionSymbol.FormatStrike(strike);
        var thousands = strike / 1000;
        return thousands.ToString(thousands == Math.Floor(thousands) ? StringTable.StringEntry003() : StringTable.StringEntry277(), CultureInfo.InvariantCulture) + StringTable.ThousandsSuffix();
    }

    /// <summary>
    /// Returns the closest strike strictly beyond from in the direction of step, where a positive
    /// step means higher and any other value means lower; list order does not matter, and null
    /// means there is no such strike. With strikes 900, 1000, 1100, 1200, from 1000 and step 1, the
    /// values 900 and 1000 are skipped, 1100 becomes best, and 1200 is skipped as farther, so the
    /// result is 1100.
    /// </summary>
    public static decimal? FindNearestStrike(IReadOnlyList<decimal> strikes, decimal from, int step)
    {
        decimal? best = null;
        foreach (var s in strikes)
        {
            if (step > 0 ? s <= from : s >= from) continue;
            if (best is { } b && (step > 0 ? s >= b : s <= b)) continue;
            best = s;
        }
        return best;
    }

    /// <summary>
    /// Hit rectangles in rail coordinates, rebuilt by every Redraw in drawing order and read by
    /// Hit.
    /// </summary>
    private readonly List<(int Leg, Rect Hit)> _pins = [];
    private readonly OptionPayoffChart _chart;
    private readonly FrameworkElement _plot;
    /// <summary>
    /// The leg chosen by a click or key move; it stays set until keyboard focus leaves the rail.
    /// </summary>
    private int? _selected;
    private int? _drag;
    /// <summary>
    /// The leg's strike when the drag began, drawn as a dashed ghost pin.
    /// </summary>
    private decimal _dragFrom;
    /// <summary>
    /// Geometry captured at drag start, so Unproject maps x against a fixed price range while the
    /// chart redraws under the moving leg.
    /// </summary>
    private OptionPayoffGeometry _dragGeo;

    private double PlotWidth => _plot.ActualWidth - OptionPayoffChart.PlotPadding.Left - OptionPayoffChart.PlotPadding.Right;

    /// <summary>
    /// Inverse of SpotToX: removes the 1px offset and left padding, divides by plot width, clamps
    /// to 0..1 and interpolates. With MinSpot 1000, MaxSpot 2000 and width 500, a point 250px into
    /// the plot gives f 0.5 and a price of 1500. The price is not snapped to a listed strike.
    /// </summary>
    private decimal? Unproject(double x)
    {
        var geo = _dragGeo ?? _chart.Geometry;
        var w = PlotWidth;
        if (!geo.HasData || w <= 1) return null;
        var f = Math.Clamp((x - 1 - OptionPayoffChart.PlotPadding.Left) / w, 0, 1);
        return geo.MinSpot + (decimal)f * (geo.MaxSpot - geo.MinSpot);
    }

    /// <summary>
    /// Only Attach calls this constructor. Focusable is required for KeyDown, and the transparent
    /// background makes empty areas of the canvas receive mouse events.
    /// </summary>
    private OptionPayoffRail(OptionPayoffChart chart, FrameworkElement plot)
    {
        _chart = chart;
        _plot = plot;

        Height = RailHeight; 
        Focusable = true;    
        FocusVisualStyle= null;
        ClipToBounds= true; 
        Background = Brushes.Transparent; 
        AutomationProperties.SetAutomationId(this, RailId);
        AutomationProperties.SetName(this, Hint);

        MouseLeftButtonDown += OnDown;
        MouseMove += OnMove;
        MouseLeftButtonUp += OnUp;
        LostMouseCapture += OnLostCaptureMouse;
        KeyDown += OnKey;
        LostKeyboardFocus += OnLostCaptureFocus;
        // A plot resize changes PlotWidth, so every x position must be recomputed.
        _plot.SizeChanged += OnPlotResized;
    }

    internal int? Selected => _selected;
    internal int? Dragging => _drag;
    internal IReadOnlyList<(int Leg, Rect Hit)> Pins => _pins;
    /// <summary>
    /// Marked holds the strikes whose ticks were drawn and Written holds those whose labels
    /// survived the overlap layout; both are empty while the rail is hidden.
    /// </summary>
    internal IReadOnlyList<decimal> Marked { get; private set; } = [];

    internal IReadOnlyList<decimal> Written { get; private set; } = [];

    /// <summary>
    /// Repeated calls return the rail already in the grid. Null is returned when the chart content
    /// is not a Grid or the named plot element is missing.
    /// </summary>
    public static OptionPayoffRail Attach(OptionPayoffChart chart)
    {
        var grid = chart.Content as Grid;
        if (grid == null) return null;

        var existing = grid.Children.OfType<OptionPayoffRail>().FirstOrDefault();
        if (existing != null) return existing;

        if (chart.FindName(StringTable.StringEntry096()) is not FrameworkElement plot) return null;

        chart.LegLabelsInPlot = false;

        var rail = new OptionPayoffRail(chart, plot);

        // Each child at or below the target row moves down one row, then an Auto row is inserted
        // there. For example, with the plot in row 1 and another child in row 2, that child moves
        // to row 3 and the rail takes row 2.
        var row = Grid.GetRow(plot) + 1;
        foreach (UIElement e in grid.Children)
            if (Grid.GetRow(e) >= row) Grid.SetRow(e, Grid.GetRow(e) + 1);
        grid.RowDefinitions.Insert(Math.Min(row, grid.RowDefinitions.Count), new RowDefinition { Height = GridLength.Auto });

        Grid.SetRow(rail, row);

        // Matching the plot's horizontal margins keeps rail x coordinates aligned with the plot,
        // since both add PlotPadding.
        rail.Margin = new Thickness(plot.Margin.Left, 4, plot.Margin.Right, 0); // همان ستون
        grid.Children.Add(rail);
        chart.Redrawn += delegate { rail.Redraw(); };
        rail.Redraw();
        return rail;
    }

    /// <summary>
    /// Listed strikes exist only when the drag target is the strategy builder view model; otherwise
    /// this is empty, arrow keys find nothing, and only the legs' own strikes get ticks.
    /// </summary>
    private IReadOnlyList<decimal> StrikesOf(int leg)
    {
        if (_chart.DragTarget is OptionStrategyBuilderViewModel o) return o.ListedStrikes(leg);
        return [];
    }

    /// <summary>
    /// Arrow keys act on this leg when nothing is selected: the lowest-strike leg the target allows
    /// to move.
    /// </summary>
    private int? LegToPin()
    {
        return _chart.Data?.Legs.OrderBy(l => l.Strike).FirstOrDefault(Movable)?.Index;
    }

    /// <summary>
    /// Returns false when the leg cannot move, is missing, or has no listed strike in that
    /// direction; on success it selects the leg, moves it and redraws.
    /// </summary>
    internal bool TryMoveLeg(int leg, int step)
    {
        if (_chart.DragTarget is not { } target || !target.CanDragLeg(leg)) return false;
        var now = _chart.Data?.Legs.FirstOrDefault(l => l.Index == leg);
        if (now == null) return false;

        var to = FindNearestStrike(StrikesOf(leg), now.Strike, step);
        if (to == null) return false;

        _selected = leg;
        target.MoveLeg(leg, to.Value);
        Redraw();
        return true;
    }

    /// <summary>
    /// A drag needs geometry with data. It captures the geometry and the current spot range in
    /// HeldSpotRange, and EndDrag clears both.
    /// </summary>
    internal bool TryBeginDrag(int leg)
    {
        if (_chart.DragTarget is not { } target || !target.CanDragLeg(leg)) return false;
        var geo = _chart.Geometry;
        var now = geo.HasData ? _chart.Data?.Legs.FirstOrDefault(l => l.Index == leg) : null;
        if (now == null) return false;

        _drag = leg;
        _dragFrom = now.Strike;
        _dragGeo = geo;
        _chart.HeldSpotRange = (geo.MinSpot, geo.MaxSpot);
        Redraw();
        return true;
    }

    /// <summary>
    /// Does nothing unless a drag is in progress.
    /// </summary>
    internal void DragTo(decimal strike)
    {
        if (_drag is { } leg && _chart.DragTarget is { } target) target.MoveLeg(leg, strike);
    }

    /// <summary>
    /// _drag is cleared before the capture is released, so the LostMouseCapture handler that the
    /// release triggers returns at the first check.
    /// </summary>
    internal void EndDrag()
    {
        if (_drag == null) return;
        _drag = null;
        _dragGeo = null;
        if (IsMouseCaptured) ReleaseMouseCapture();
        _chart.HeldSpotRange = null;
        Redraw();
    }

    /// <summary>
    /// Linear price-to-x mapping that includes the same 1px offset Unproject removes; Redraw's
    /// MaxSpot &gt; MinSpot check prevents a zero divisor.
    /// </summary>
    private static double SpotToX(OptionPayoffGeometry geo, decimal spot, double w) => 1 + OptionPayoffChart.PlotPadding.Left + (double)((spot - geo.MinSpot) / (geo.MaxSpot - geo.MinSpot)) * w;

    /// <summary>
    /// The first matching rectangle wins, so where pins overlap, the one drawn earlier is picked.
    /// </summary>
    private int? Hit(Point at)
    {
        foreach (var (leg, hit) in _pins)
            if (hit.Contains(at)) return leg;
        return null;
    }

    internal void Redraw()
    {
        Children.Clear();
        _pins.Clear();

        var d = _chart.Data;
        var geo = _chart.Geometry;
        var w = PlotWidth;
        // The rail collapses and clears its lists when there is no curve, no legs, no drag target,
        // no geometry, too little width or an empty price range.
        if (d == null || !d.HasCurve || d.Legs.Count == 0 || _chart.DragTarget is not { } target || !geo.HasData || w <= 1 || geo.MaxSpot <= geo.MinSpot)
        {
           
            Visibility = Visibility.Collapsed;
            Marked = Written = [];
            return;
        }

        Visibility = Visibility.Visible;

        var light = ThemeManager.IsLight;
        var pinW = light ? LightPinWidth : PinWidth;
        var pinH = light ? LightPinHeight : PinHeight;
        var pinTop = light ? LightPinTop : PinTop;

        var band = new Rectangle { Width = w + 2, Height = light ? RailHeight : 31, RadiusX = light ? 6 : 4, RadiusY = light ? 6 : 4, Fill = OptionPayoffRail.Band };
        Canvas.SetLeft(band, OptionPayoffChart.PlotPadding.Left);
        Canvas.SetTop(band, 0);
        Children.Add(band);


        // The leg being dragged, or else the selected leg, gets the highlighted ticks, the accent
        // border and the top drawing position.
        var dragging = _drag ?? _selected;
        // The sorted set removes duplicate strikes shared by several legs and adds leg strikes
        // that are not in any listed set.
        var markers = new SortedSet<decimal>();
        foreach (var l in d.Legs)
            foreach (var s in StrikesOf(l.Index)) markers.Add(s);
        foreach (var l in d.Legs) markers.Add(l.Strike);

        // The highlighted leg's listed strikes get longer, thicker accent ticks, so the user sees
        // where it can land.
        var active = dragging is { } a ? StrikesOf(a).ToHashSet() : [];
        var tickY = light ? 2.0 : 26;

        var ticks = markers.Where(InSpotRange).ToList();
        foreach (var p in ticks)
        {
            var live = active.Contains(p);
            Children.Add(new Line { X1 = SpotToPlotX(p), X2 = SpotToPlotX(p), Y1 = tickY, Y2 = tickY + (live ? 6 : 4), Stroke = live ? Accent : Tick, StrokeThickness = live ? 2 : 1.2 });
        }
        Marked = ticks;

        var legStrikes = d.Legs.Select(l => l.Strike).ToHashSet();
        // Label widths are measured up front so LayoutTicks can drop labels that would overlap;
        // leg strikes are always kept.
        var taken = LayoutTicks(ticks.Select(p => (SpotToPlotX(p), p)).ToList(), legStrikes, p => Measure(StrikeLabel(p, legStrikes.Contains(p), light)).Width, 6);

        foreach (var p in taken)
        {
            var b = StrikeLabel(p, legStrikes.Contains(p), light);
            var desired = Measure(b);
            // The label is centred on its tick but clamped between 0 and the padded plot's right
            // edge, so edge labels are not clipped.
            Canvas.SetLeft(b, Math.Max(0, Math.Min(SpotToPlotX(p) - desired.Width / 2, OptionPayoffChart.PlotPadding.Left + w + OptionPayoffChart.PlotPadding.Right - desired.Width)));
            Canvas.SetTop(b, RailHeight - desired.Height - (light ? 1 : 0));
            Children.Add(b);
        }
        Written = taken;

        // The ghost shows the starting strike only while it is still inside the held range.
        if (_drag is not null && InSpotRange(_dragFrom))
        {
            var ghost = new Rectangle { Width = pinW, Height = pinH, RadiusX = 4, RadiusY = 4, Stroke = Soft, StrokeThickness = 1, StrokeDashArray = [3, 2] };
            Canvas.SetLeft(ghost, SpotToPlotX(_dragFrom) - pinW / 2);
            Canvas.SetTop(ghost, pinTop);
            Children.Add(ghost);
        }

        var spread = LegOffsets(d.Legs, pinW);
        // OrderBy is stable and puts the highlighted leg last, so it is drawn on top of legs that
        // share its strike.
        foreach (var leg in d.Legs.OrderBy(l => l.Index == dragging ? 1 : 0))
        {
            // Strikes outside the range are clamped, so their pins sit at the rail's edge instead
            // of vanishing.
            var anchor = Math.Clamp(leg.Strike, geo.MinSpot, geo.MaxSpot);
            var x = SpotToPlotX(anchor) + (spread.TryGetValue(leg.Index, out var off) ? off : 0);
            var draggable = target.CanDragLeg(leg.Index);
            var isActive = leg.Index == dragging;

            var letter = new TextBlock { Text = LegLabel(leg, light), Foreground = light ? (leg.IsBuy ? BuyInk : SellInk) : OptionPayoffRail.PinText, FlowDirection= FlowDirection.LeftToRight, FontSize = light ? 12.5 : 13, FontWeight= FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var trail = new TextBlock { Text = LegDescription(leg) + "  ·  برای جابه\u200cجایی بکشید یا با ← → در همان ردیف بچرخید", FlowDirection = FlowDirection.RightToLeft, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 };

            var pin = new Border
            {
                Width = pinW,
                Height = pinH,
                CornerRadius = new CornerRadius(light ? 5 : 4),
                Background = leg.IsBuy ? BuyFill : SellFill,
                BorderBrush = light ? (isActive ? Accent : leg.IsBuy ? BuyInk : SellInk) : isActive ? Accent : Soft, // خرید و فروش در حالت روشن پررنگ می\u200cمانند
                BorderThickness = new Thickness(isActive ? 2 : light ? 1.2 : 0.6),
                Opacity = draggable ? 1 : 0.5,
                Child = letter,
                ToolTip = new ToolTip { Content = trail, FlowDirection = FlowDirection.RightToLeft },
            };
            AutomationProperties.SetAutomationId(pin, PinId);
            AutomationProperties.SetName(pin, LegDescription(leg));
            Canvas.SetLeft(pin, x - pinW / 2);
            Canvas.SetTop(pin, pinTop);
            Children.Add(pin);
            // The hit rectangle repeats the pin's placement exactly, so clicks match what is
            // drawn.
            _pins.Add((leg.Index, new Rect(x - pinW / 2, pinTop, pinW, pinH)));
        }

        double SpotToPlotX(decimal spot) => SpotToX(geo, spot, w);
        bool InSpotRange(decimal spot) => spot >= geo.MinSpot && spot <= geo.MaxSpot;
    }

    /// <summary>
    /// Leg strikes are drawn semibold in the accent brush. The light theme uses the compact
    /// thousands format.
    /// </summary>
    private static TextBlock StrikeLabel(decimal strike, bool marked, bool light)
    {
        var label = new TextBlock
        {
            Text = light ? FormatStrikeLabel(strike) : OptionSymbol.FormatStrike(strike),
            FontSize = 11,
            FontWeight = marked ? FontWeights.SemiBold : FontWeights.Normal,
            Foreground = marked ? Accent : Soft,
            FlowDirection = FlowDirection.LeftToRight,
        };
        label.SetResourceReference(TextBlock.FontFamilyProperty, "RialDisplayFontFamily");
        return label;
    }

    /// <summary>
    /// Measuring against infinite space yields the natural size before the element is placed.
    /// </summary>
    private static Size Measure(FrameworkElement e) { e.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity)); return e.DesiredSize; }

    /// <summary>
    /// Freezing makes the shared brush read-only, so static brushes can be reused across redraws.
    /// </summary>
    private static Brush Brush(System.Windows.Media.Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }


    /// <summary>
    /// Every press is handled, even on empty rail. Focus is taken so arrow keys reach OnKey, and if
    /// no drag can begin, a redraw still shows the new selection.
    /// </summary>
    private void OnDown(object s, MouseButtonEventArgs e)
    {
        e.Handled = true;
        if (Hit(e.GetPosition(this)) is not { } leg) return;

        Focus();
        _selected = leg;
        if (TryBeginDrag(leg)) CaptureMouse(); else Redraw();
    }

    /// <summary>
    /// Outside a drag, only the cursor changes, to a resize cursor over movable pins; during a drag
    /// each move sends the unprojected price to the target.
    /// </summary>
    private void OnMove(object s, MouseEventArgs e)
    {
        if (_drag is null)
        {
            var hoveredLeg = Hit(e.GetPosition(this));
            Cursor = hoveredLeg is { } l && _chart.DragTarget?.CanDragLeg(l) == true ? Cursors.SizeWE : null;
            return;
        }
        if (Unproject(e.GetPosition(this).X) is { } v) DragTo(v);
    }

    /// <summary>
    /// Both button release and capture loss end the drag, so an interrupted capture cannot leave a
    /// drag open.
    /// </summary>
    private void OnUp(object s, MouseButtonEventArgs e) => EndDrag();
    private void OnLostCaptureMouse(object s, MouseEventArgs e) => EndDrag();

    /// <summary>
    /// Only Left and Right are handled; other keys stay unhandled and keep routing.
    /// </summary>
    private void OnKey(object s, KeyEventArgs e)
    {
        var step = e.Key switch { Key.Left => -1, Key.Right => 1, _ => 0 };
        if (step == 0) return;
        e.Handled = true;
        if ((_selected ?? LegToPin()) is { } leg) TryMoveLeg(leg, step);
    }

    /// <summary>
    /// During a drag the selection is kept, because the mouse drag continues without focus.
    /// </summary>
    private void OnLostCaptureFocus(object s, KeyboardFocusChangedEventArgs e)
    {
        if (_drag != null) return;
        _selected = null;
        Redraw();
    }



    private void OnPlotResized(object s, SizeChangedEventArgs e) => Redraw();

    private bool Movable(OptionChartLeg l) => _chart.DragTarget?.CanDragLeg(l.Index) ?? false;

    public static string LegSideText(OptionChartLeg l)
    {
        if (!l.IsCall) return StringTable.PutSideText();
        return StringTable.CallSideText();
    }

    /// <summary>
    /// Built from a side prefix, the leg name or a default call or put name, a separator and the
    /// formatted strike.
    /// </summary>
    public static string LegDescription(OptionChartLeg l) => (l.IsBuy ? StringTable.BuyPrefix() : StringTable.StringEntry296()) + (string.IsNullOrWhiteSpace(l.Name) ? l.IsCall ? StringTable.DefaultCallName() : StringTable.DefaultPutName() : l.Name) + StringTable.StringEntry297() + OptionSymbol.FormatStrike(l.Strike);

    /// <summary>
    /// Legs that share a strike are spread symmetrically around it, in index order, with a 2px gap;
    /// three legs with a pin width of 30 get offsets of -32, 0 and 32, and a lone leg gets 0.
    /// </summary>
    public static IReadOnlyDictionary<int, double> LegOffsets(IReadOnlyList<OptionChartLeg> pins, double pinW = PinWidth)
    {
        var off = new Dictionary<int, double>();

        foreach (var g in pins.GroupBy(l => l.Strike))
        {
            var gr = g.OrderBy(l => l.Index).ToList();
            for (var i = 0; i < gr.Count; i++)
                off[gr[i].Index] = (i - (gr.Count - 1) / 2.0) * (pinW + 2);
        }
        return off;
    }

    /// <summary>
    /// Greedy placement: leg strikes first, then the others from left to right. Each label is kept
    /// if it clears every label kept before it by gap, and leg strikes are kept regardless. For
    /// example, with a kept span of 100 to 120, a label spanning 112 to 132 is dropped. The result
    /// follows placement order, not x order.
    /// </summary>
    public static IReadOnlyList<decimal> LayoutTicks(IReadOnlyList<(double X, decimal Key)> ticks, IReadOnlyCollection<decimal> legStrikes, Func<decimal, double> width, double gap = 6)
    {
        var taken = new List<(double Left, double Right)>();
        var kept = new List<decimal>();

        foreach (var (x, key) in ticks.OrderBy(t => legStrikes.Contains(t.Key) ? 0 : 1).ThenBy(t => t.X))
        {
            var half = width(key) / 2;
            var left = x - half;
            var right = x + half;

            if (legStrikes.Contains(key) || FreeOf(left, right))
            {
                taken.Add((left, right));
                kept.Add(key);
            }
        }
        return kept;
        // A span is free when it ends at least gap before, or starts at least gap after, every
        // span already taken.
        bool FreeOf(double left, double right) => taken.All(t => right + gap <= t.Left || left >= t.Right + gap);
    }
}
