/*
 * Draws an option strategy's profit-and-loss curve on a WPF canvas and lets the user drag per-leg
 * strike chips sideways to move strikes. Changes to Data, DragTarget, HeldSpotRange,
 * LegLabelsInPlot or the host size call Redraw. Redraw clears the canvas, asks
 * OptionPayoffGeometry.Build for plot-local coordinates, then adds fills, ticks, zero line, curve,
 * overlays, legend, chips and axis labels, shifted by the padding constants. Each draw rebuilds
 * _geo and _chips, and mouse hit-testing reads them. During a drag, _dragGeo keeps the mouse-down
 * geometry so cursor x maps to spot on a fixed scale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views
{
    public partial class OptionPayoffChart : UserControl
    {
        /// <summary>
        /// Padding in device-independent pixels between the PlotHost edges and the plot area; the
        /// tall top pad holds legend rows, break-even labels and the "now" label.
        /// </summary>
        const double PadLeft = 8;
        const double PadRight = 8;
        const double PadTop = 60;
        const double PadBottom = 22;
        /// <summary>
        /// Chip i in strike order sits at PadTop + 18 + i * (ChipHeight + ChipGap), so the third
        /// chip (i = 2) has its top at 60 + 18 + 46 = 124.
        /// </summary>
        const double ChipHeight = 20;
        const double ChipGap = 3;

        /// <summary>
        /// Brushes are created and frozen once per type and shared by every instance; the two area
        /// fills use alpha 51 so the curve and ticks stay visible through them.
        /// </summary>
        static readonly Brush ProfitFill = Frozen(Color.FromArgb(51, 46, 125, 50));
        static readonly Brush LossFill = Frozen(Color.FromArgb(51, 198, 40, 40));
        static readonly Brush LineStroke = Frozen(AppTheme.Adapt(Color.FromRgb(38, 50, 56), ThemeRole.Accent));
        static readonly Brush ZeroStroke = Frozen(AppTheme.Adapt(Color.FromRgb(144, 164, 174), ThemeRole.Threshold));
        static readonly Brush StrikeStroke = Frozen(AppTheme.Adapt(Color.FromRgb(207, 216, 220), ThemeRole.Threshold));
        static readonly Brush UnderlyingStroke = Frozen(AppTheme.Adapt(Color.FromRgb(21, 101, 192), ThemeRole.Accent));
        static readonly Brush BreakEvenStroke = Frozen(AppTheme.Adapt(Color.FromRgb(230, 81, 0), ThemeRole.Accent));
        static readonly Brush AxisText = Frozen(AppTheme.Adapt(Color.FromRgb(84, 110, 122), ThemeRole.Accent));
        static readonly Brush OverlayStroke = Frozen(AppTheme.Adapt(Color.FromRgb(106, 27, 154), ThemeRole.Accent));
        static readonly Brush OverlayMidStroke = Frozen(AppTheme.Adapt(Color.FromRgb(149, 122, 184), ThemeRole.Accent));
        static readonly Brush BuyFill = Frozen(AppTheme.Adapt(Color.FromRgb(46, 125, 50), ThemeRole.Accent));
        static readonly Brush SellFill = Frozen(AppTheme.Adapt(Color.FromRgb(198, 40, 40), ThemeRole.Accent));
        static readonly Brush ChipText = Frozen(Color.FromRgb(255, 255, 255));
        /// <summary>
        /// Chip fills used instead of BuyFill/SellFill while LabCurves is set.
        /// </summary>
        static readonly Brush LabBuyFill = Frozen(Color.FromRgb(18, 94, 108));
        static readonly Brush LabSellFill = Frozen(Color.FromRgb(58, 72, 94));

        /// <summary>
        /// Changing the drag target redraws, because the chips, their opacity and the hint all
        /// depend on CanDragLeg.
        /// </summary>
        public static readonly DependencyProperty DragTargetProperty =
            DependencyProperty.Register(nameof(DragTarget), typeof(IOptionStrikeDragTarget), typeof(OptionPayoffChart),
                new PropertyMetadata(null, OnDataChanged));
        /// <summary>
        /// Defaults to Empty, and Draw also falls back to Empty if null is assigned.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(OptionPayoffChartData), typeof(OptionPayoffChart),
                new PropertyMetadata(OptionPayoffChartData.Empty, OnDataChanged));
        /// <summary>
        /// The same offsets as a Thickness, so other elements can line up with the plot area.
        /// </summary>
        public static Thickness PlotPadding => new(PadLeft, PadTop, PadRight, PadBottom);

        public IOptionStrikeDragTarget? DragTarget { get => (IOptionStrikeDragTarget?)GetValue(DragTargetProperty); set => SetValue(DragTargetProperty, value); }

        public OptionPayoffChartData Data { get => (OptionPayoffChartData)GetValue(DataProperty); set => SetValue(DataProperty, value); }

        /// <summary>
        /// Raised after every Redraw, including ones that return early or throw inside Draw.
        /// </summary>
        public event EventHandler? Redrawn;

        /// <summary>
        /// Geometry of the last successful draw; Draw resets it to Empty first, so after an empty
        /// draw Geometry reports Empty.
        /// </summary>
        OptionPayoffGeometry _geo = OptionPayoffGeometry.Empty;
        // چیپ‌های قابل درگ این بار: (محدودهٔ مستطیل، شمارهٔ پا)
        readonly List<(Rect Box, int Index)> _chips = [];
        // پای در حال درگ: هندسهٔ فریز می\u200Cشود تا رأس زیر موس بیرون نرود و جهش چشمی پیش نیاید
        int? _dragLeg;
        /// <summary>
        /// Both drag fields are set together in OnPlotMouseDown and cleared together in EndDrag; a
        /// null _dragLeg means no drag is active.
        /// </summary>
        OptionPayoffGeometry? _dragGeo;
        public OptionPayoffGeometry Geometry => _geo;

        (decimal Low, decimal High)? _heldSpotRange;
        /// <summary>
        /// Passed to OptionPayoffGeometry.Build on each draw; assigning an equal value skips the
        /// redraw because nullable tuples compare by value.
        /// </summary>
        public (decimal Low, decimal High)? HeldSpotRange
        {
            get => _heldSpotRange;
            set
            {
                if (_heldSpotRange == value) return;
                _heldSpotRange = value;
                Redraw();
            }
        }
        /// <summary>
        /// Static switches shared by all instances; setting them does not redraw, so they take
        /// effect at each chart's next draw.
        /// </summary>
        public static bool LabCurves { get; set; }
        public static bool LabLabels { get; set; }
        bool _legLabelsInPlot = true;
        /// <summary>
        /// Gates the strike labels under the ticks, the leg chips and the drag hint together.
        /// </summary>
        public bool LegLabelsInPlot { get => _legLabelsInPlot; set { if (_legLabelsInPlot != value) { _legLabelsInPlot = value; Redraw(); } } }

        /// <summary>
        /// Mouse-up and lost capture both end a drag; EndDrag returns early when no drag is active,
        /// so both firing is harmless.
        /// </summary>
        public OptionPayoffChart()
        {
            InitializeComponent();
            PlotHost.SizeChanged += (_, _) => Redraw();
            PlotHost.MouseMove += OnPlotMouseMove;
            PlotHost.MouseLeftButtonDown += OnPlotMouseDown;
            PlotHost.MouseLeftButtonUp += (_, _) => EndDrag();
            PlotHost.LostMouseCapture += (_, _) => EndDrag();
        }

        // پای قابل درگ زیر موس
        int? LegAt(Point p)
        {
            // Chips are checked in the order Draw added them; the first box containing the point
            // whose leg CanDragLeg accepts wins.
            var target = DragTarget;
            if (target is null) return null;
            foreach (var (box, index) in _chips)
                if (box.Contains(p) && target.CanDragLeg(index)) return index;
            return null;
        }

        void OnPlotMouseDown(object? sender, MouseButtonEventArgs e)
        {
            // Marked handled even when no chip is hit.
            e.Handled = true;
            var leg = LegAt(e.GetPosition(PlotCanvas));
            if (leg is null) return;
            _dragLeg = leg;
            // Snapshot the current geometry before capture so later moves use a fixed spot scale;
            // the redraw then shows the grabbed chip bold.
            _dragGeo = _geo;
            PlotHost.CaptureMouse();
            Redraw();
        }

        void OnPlotMouseMove(object? sender, MouseEventArgs e)
        {
            // With no active drag, only the cursor changes: SizeWE over a draggable chip, default
            // elsewhere.
            if (_dragLeg is not int index || _dragGeo is not { HasData: true } g || DragTarget is not { } target)
            { PlotHost.Cursor = LegAt(e.GetPosition(PlotCanvas)) is null ? null : Cursors.SizeWE; return; }
            var w = PlotHost.ActualWidth - PadLeft - PadRight;
            if (w <= 1) return;
            // Cursor x becomes a fraction of plot width, clamped to [0, 1]: with MinSpot 1000,
            // MaxSpot 2000 and w 400, x = PadLeft + 100 gives t = 0.25 and spot 1250; past either
            // edge the spot pins to MinSpot or MaxSpot. The chart itself does not redraw here.
            var t = Math.Clamp((e.GetPosition(PlotCanvas).X - PadLeft) / w, 0, 1);
            target.MoveLeg(index, g.MinSpot + (decimal)t * (g.MaxSpot - g.MinSpot));
        }

        void EndDrag()
        {
            // _dragLeg is cleared before releasing capture, because ReleaseMouseCapture raises
            // LostMouseCapture, which re-enters here and stops at this guard.
            if (_dragLeg is null) return;
            _dragLeg = null;
            _dragGeo = null;
            if (PlotHost.IsMouseCaptured) PlotHost.ReleaseMouseCapture();
            Redraw();
        }

        /// <summary>
        /// Adds one chip per leg whose strike lies in the plotted spot range, records its box in
        /// _chips for hit-testing, and returns whether any leg is draggable.
        /// </summary>
        bool DrawLegChips(OptionPayoffChartData data, OptionPayoffGeometry geo, double w)
        {
            var target = DragTarget;
            if (target is null || data.Legs.Count == 0) return false;
            // Sorted by strike, then Index, so rows stack from the lowest strike down; i counts
            // every sorted leg, so a leg skipped as out of range still takes its row slot.
            var byStrike = data.Legs.OrderBy(l => l.Strike).ThenBy(l => l.Index).ToList();
            var anyDrag = false;
            for (var i = 0; i < byStrike.Count; i++)
            {
                var l = byStrike[i];
                if (l.Strike < geo.MinSpot || l.Strike > geo.MaxSpot) continue;
                // Strike to canvas x: strike 1500 in a 1000..2000 range with w 400 gives 8 + 0.5 *
                // 400 = 208.
                var px = PadLeft + (double)((l.Strike - geo.MinSpot) / (geo.MaxSpot - geo.MinSpot)) * w;
                var drag = target.CanDragLeg(l.Index);
                anyDrag |= drag;
                var grabbed = _dragLeg == l.Index;
                // The strike is wrapped in Unicode left-to-right embedding and pop-directional
                // marks so its digits keep their order inside the right-to-left text; draggable
                // legs get a trailing arrow.
                var text = new TextBlock
                {
                    Text = (l.IsBuy ? "خرید " : "فروش ")
                         + (string.IsNullOrWhiteSpace(l.Name) ? (l.IsCall ? "کال " : "پوت ") : l.Name + " · ")
                         + '\u202A' + OptionSymbol.FormatStrike(l.Strike) + '\u202C'
                         + (drag ? "  ⇆" : ""),
                    Foreground = ChipText,
                    FontSize = 11.5,
                    FontWeight = grabbed ? FontWeights.Bold : FontWeights.SemiBold,
                    FlowDirection = FlowDirection.RightToLeft,
                    VerticalAlignment = VerticalAlignment.Center
                };
                var chip = new Border
                {
                    Background = LabCurves ? (l.IsBuy ? LabBuyFill : LabSellFill) : (l.IsBuy ? BuyFill : SellFill),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 0, 6, 0),
                    Height = ChipHeight,
                    Opacity = drag ? (grabbed ? 1.0 : .9) : .55, // راهنمای قابل درگ بودن
                    Child = text,
                    IsHitTestVisible = false // کلک و درگ در نمودار می\u200Cمانند، برچسب مانع نمی\u200Cشود
                };
                // The chip is not laid out yet, so it is measured with unbounded size to get its
                // width for centring.
                chip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var width = chip.DesiredSize.Width;
                // The chip is kept inside the plot width. If the chip is wider than w, the upper
                // bound is below PadLeft and the chip is pinned to PadLeft.
                var x = Math.Max(PadLeft, Math.Min(px - width / 2, PadLeft + w - width));
                var y = PadTop + 18 + i * (ChipHeight + ChipGap);
                Canvas.SetLeft(chip, x);
                Canvas.SetTop(chip, y);
                PlotCanvas.Children.Add(chip);
                // Chips ignore hit tests, so LegAt relies entirely on these recorded canvas
                // rectangles.
                _chips.Add((new Rect(x, y, width, ChipHeight), l.Index));
            }
            return anyDrag;
        }

        /// <summary>
        /// Shared change callback for both dependency properties.
        /// </summary>
        static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((OptionPayoffChart)d).Redraw();

        void Redraw()
        {
            // The finally block raises Redrawn whether Draw returns early or throws; an exception
            // still propagates to the caller.
            try { Draw(); }
            finally { Redrawn?.Invoke(this, EventArgs.Empty); }
        }

        void Draw()
        {
            // Canvas, geometry and chip list are reset first, so every early return leaves an
            // empty plot with nothing stale to hit-test.
            PlotCanvas.Children.Clear();
            _geo = OptionPayoffGeometry.Empty;
            _chips.Clear();
            var data = Data ?? OptionPayoffChartData.Empty;
            // The hint shows only when leg labels are in the plot, a curve exists, a target is set
            // and at least one leg is draggable.
            var canDrag = _legLabelsInPlot && data.HasCurve && DragTarget is { } dt && data.Legs.Any(l => dt.CanDragLeg(l.Index));

            HintLabel.Text = "برچسب هر پا را با موس به چپ و راست بکشید؛ هزینه و سود و زیان همان لحظه عوض می\u200Cشود.";
            HintLabel.Visibility = canDrag ? Visibility.Visible : Visibility.Collapsed;
            FootnoteLabel.Text = data.Footnote ?? "";
            FootnoteLabel.Visibility = data.HasCurve && !string.IsNullOrWhiteSpace(data.Footnote) ? Visibility.Visible : Visibility.Collapsed;

            var w = PlotHost.ActualWidth - PadLeft - PadRight;
            var h = PlotHost.ActualHeight - PadTop - PadBottom;
            // The empty message appears when there is no curve or the plot area is 1 px or less in
            // either direction; a blank EmptyMessage falls back to a fixed text.
            if (!data.HasCurve || w <= 1 || h <= 1)
            {
                EmptyLabel.Text = string.IsNullOrWhiteSpace(data.EmptyMessage)
                    ? "نموداری برای نمایش نیست" : data.EmptyMessage;
                EmptyLabel.Visibility = Visibility.Visible;
                return;
            }
            EmptyLabel.Visibility = Visibility.Collapsed;

            // Build works in plot-local coordinates for a w by h area, so every point it returns
            // is shifted by PadLeft/PadTop when added to the canvas.
            var geo = OptionPayoffGeometry.Build(data.Curve, data.Strikes, data.BreakEvens,
                data.UnderlyingPrice, w, h, HeldSpotRange);
            // When Build yields no data, the canvas stays empty and the empty message stays
            // hidden.
            if (!geo.HasData) return;
            _geo = geo;

            // Fills are added first; canvas children paint in insertion order, so every later line
            // and label draws over them.
            foreach (var poly in geo.LossAreas) AddPolygon(poly, LossFill);
            foreach (var poly in geo.ProfitAreas) AddPolygon(poly, ProfitFill);
            // Ticks are walked left to right and strikeLabelRight holds the right edge of the last
            // placed label, so overlapping labels are dropped while every tick line is still
            // drawn.
            var strikeLabelRight = double.NegativeInfinity;
            foreach (var (X, Strike) in geo.StrikeTicks.OrderBy(t => t.Item1))
            {
                AddVertical(X, StrikeStroke, 1, true);
                if (LegLabelsInPlot)
                {
                    var strikeText = OptionSymbol.FormatStrike(Strike);
                    strikeLabelRight = AddLabelIfRoom(strikeText, X, PadTop + h + 3, AxisText, strikeLabelRight);
                }
            }
            AddLine(PadLeft, PadTop + geo.ZeroY, PadLeft + w, PadTop + geo.ZeroY, ZeroStroke, 1);
            var beLabelRight = double.NegativeInfinity;
            foreach (var (X, BreakEven) in geo.BreakEvenTicks.OrderBy(t => t.Item1))
            {
                AddVertical(X, BreakEvenStroke, 1.2, true);
                // Break-even labels sit above the plot; with LabLabels the plot width is passed so
                // each label is clamped inside the plot instead of centred on its tick.
                beLabelRight = AddLabelIfRoom(BreakEven.ToString("N0", CultureInfo.InvariantCulture),
                    X, PadTop - 14, BreakEvenStroke, beLabelRight, LabLabels ? w : null);
            }
            // The spot marker and its label appear only when Build supplied an x for the
            // underlying price.
            if (geo.UnderlyingX is double ux)
            {
                AddVertical(ux, UnderlyingStroke, 1.4, false);
                AddLabel("اکنون", ux, PadTop + 1, UnderlyingStroke, 11.5, true);
            }
            // The main curve is dotted unless LabCurves is set, and the legend entry below mirrors
            // that choice.
            var line = new Polyline
            {
                Stroke = LineStroke,
                StrokeThickness = 1.7,
                StrokeDashArray = LabCurves ? null : DashArray(OptionCurveStyle.Dotted),
                StrokeLineJoin = PenLineJoin.Round,
                Points = new PointCollection(geo.Line.Select(p => new Point(p.X + PadLeft, p.Y + PadTop)))
            };
            PlotCanvas.Children.Add(line);
            // Legend rows are right-aligned to 2 px inside the plot's right edge, starting at y =
            // 4 and 18 px apart: the main curve first, then one row per drawn overlay.
            var legendRight = PadLeft + w - 2;
            double legendY = 4;
            AddLegendEntry("سررسید · دقیق", legendRight, legendY, LineStroke, 1.7,
                LabCurves ? OptionCurveStyle.Solid : OptionCurveStyle.Dotted);
            legendY += 18;
            foreach (var overlay in data.Overlays)
            {
                // Overlays with fewer than two points or zero spot span are skipped and get no
                // legend row.
                if (overlay.Points.Count < 2)
                    continue;
                var lo = overlay.Points.Min(p => p.Spot);
                var hi = overlay.Points.Max(p => p.Spot);
                if (hi <= lo)
                    continue;
                var solid = overlay.Style == OptionCurveStyle.Solid;
                // Solid overlays draw 2 px wide in the overlay colour, or dashed in the underlying
                // colour under LabCurves; other styles draw 1.5 px in the lighter colour and keep
                // their own style.
                var stroke = solid ? (LabCurves ? UnderlyingStroke : OverlayStroke) : OverlayMidStroke;
                var thickness = solid ? 2 : 1.5;
                var style = LabCurves && solid ? OptionCurveStyle.Dashed : overlay.Style;
                var poly = new Polyline
                {
                    Stroke = stroke,
                    StrokeThickness = thickness,
                    StrokeDashArray = DashArray(style),
                    StrokeLineJoin = PenLineJoin.Round,
                    Points = new PointCollection(overlay.Points
                        .Where(p => p.Spot >= geo.MinSpot && p.Spot <= geo.MaxSpot)
                        .Select(p => new Point(
                            PadLeft + (double)((p.Spot - geo.MinSpot) / (geo.MaxSpot - geo.MinSpot)) * w,
                            PadTop + h - (double)((p.Profit - geo.MinProfit) / (geo.MaxProfit - geo.MinProfit)) * h)))
                };
                PlotCanvas.Children.Add(poly);
                AddLegendEntry(overlay.Label, legendRight, legendY, stroke, thickness, style);
                legendY += 18;
            }
            if (LegLabelsInPlot)
                DrawLegChips(data, geo, w);
            // With LabLabels the axis extremes go wherever AddClearAxisLabel finds free room;
            // otherwise they sit at x = 10 at the top and bottom of the plot.
            if (LabLabels)
            {
                AddClearAxisLabel("+" + geo.MaxProfit.ToString("N0", CultureInfo.InvariantCulture), true, w, h);
                AddClearAxisLabel(geo.MinProfit.ToString("N0", CultureInfo.InvariantCulture), false, w, h);
            }
            else
            {
                AddLabel("+" + geo.MaxProfit.ToString("N0", CultureInfo.InvariantCulture), 10, PadTop, AxisText, 11.5);
                AddLabel(geo.MinProfit.ToString("N0", CultureInfo.InvariantCulture), 10, PadTop + h - 15, AxisText, 11.5);
            }
        }

        void AddPolygon(IReadOnlyList<Point> points, Brush fill)
        {
            // Fewer than three points enclose no area.
            if (points.Count < 3) return;
            PlotCanvas.Children.Add(new Polygon
            {
                Fill = fill,
                Points = new PointCollection(points.Select(p => new Point(p.X + PadLeft, p.Y + PadTop)))
            });
        }

        void AddVertical(double x, Brush stroke, double thickness, bool dashed)
        {
            // x is plot-local; the line spans the full plot height taken from the host size, with
            // the height floored at 0.
            var line = new Line
            {
                X1 = x + PadLeft,
                X2 = x + PadLeft,
                Y1 = PadTop,
                Y2 = PadTop + Math.Max(0, PlotHost.ActualHeight - PadTop - PadBottom),
                Stroke = stroke,
                StrokeThickness = thickness
            };
            if (dashed) line.StrokeDashArray = [3.0, 3.0];
            PlotCanvas.Children.Add(line);
        }

        void AddLine(double x1, double y1, double x2, double y2, Brush stroke, double thickness)
        {
            PlotCanvas.Children.Add(new Line
            {
                X1 = x1,
                Y1 = y1,
                X2 = x2,
                Y2 = y2,
                Stroke = stroke,
                StrokeThickness = thickness,
                StrokeDashArray = [4.0, 3.0]
            });
        }

        /// <summary>
        /// Right-aligns a sample line, a 5 px gap and the label to right: a 60 px label with right
        /// 392 puts the sample at 303 and the text at 332. The sample never starts left of PadLeft,
        /// so a long label extends past right.
        /// </summary>
        void AddLegendEntry(string text, double right, double top, Brush brush, double thickness, OptionCurveStyle style)
        {
            const double SampleLength = 24;
            var label = new TextBlock
            {
                Text = text,
                Foreground = brush,
                FontSize = 11.5,
                FlowDirection = FlowDirection.RightToLeft
            };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var sampleLeft = Math.Max(PadLeft, right - label.DesiredSize.Width - 5 - SampleLength);
            // The sample sits at the label's vertical middle, but at least 4 px below top.
            var sampleY = top + Math.Max(4, label.DesiredSize.Height / 2);
            PlotCanvas.Children.Add(new Line
            {
                X1 = sampleLeft,
                X2 = sampleLeft + SampleLength,
                Y1 = sampleY,
                Y2 = sampleY,
                Stroke = brush,
                StrokeThickness = thickness,
                StrokeDashArray = DashArray(style)
            });
            Canvas.SetLeft(label, sampleLeft + SampleLength + 5);
            Canvas.SetTop(label, top);
            PlotCanvas.Children.Add(label);
        }

        /// <summary>
        /// Styles not listed fall back to solid.
        /// </summary>
        static DoubleCollection? DashArray(OptionCurveStyle style) => style switch
        {
            OptionCurveStyle.Solid => null,
            OptionCurveStyle.Dashed => [4.0, 3.0],
            OptionCurveStyle.Dotted => [1.2, 2.2],
            _ => null
        };

        /// <summary>
        /// Greedy collision avoidance for labels placed left to right: it returns the new right
        /// edge, or lastRight unchanged when the label would start within 4 px of it. With
        /// lastRight 100, a 30 px label centred at canvas x 110 starts at 95 &lt; 104 and is
        /// skipped.
        /// </summary>
        double AddLabelIfRoom(string text, double x, double y, Brush brush, double lastRight,
                              double? keepInside = null)
        {
            var label = new TextBlock { Text = text, FontSize = 11.5 };
            // Only the clamped mode measures with the control's font family.
            if (keepInside is { })
                label.FontFamily = FontFamily;
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var w = label.DesiredSize.Width;
            var left = x + PadLeft - w / 2;
            if (keepInside is double innerWidth)
                left = Math.Max(PadLeft, Math.Min(left, PadLeft + innerWidth - w));
            if (left < lastRight + 4) return lastRight;
            // Without clamping, AddLabel re-centres from the plot-local x; with clamping, the
            // computed canvas left is passed directly and centring is turned off.
            if (keepInside is null)
                AddLabel(text, x, y, brush, 11.5, true);
            else
                AddLabel(text, left, y, brush, 11.5, false);
            return left + w;
        }

        /// <summary>
        /// Tries left positions in order: 10, flush with the right edge, then from 18 in 8 px
        /// steps. The first whose rectangle, padded by 3 px on the sides and 2 px vertically, meets
        /// no text or line takes the label. Otherwise the label goes at 10 on an opaque background
        /// copied from an ancestor. Draw places the top label first, so the bottom one treats it as
        /// a blocker.
        /// </summary>
        void AddClearAxisLabel(string text, bool top, double w, double h)
        {
            var block = new TextBlock { Text = text, Foreground = AxisText, FontSize = 11.5, FontFamily = FontFamily, FlowDirection = FlowDirection.LeftToRight };
            block.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var width = block.DesiredSize.Width;
            var height = block.DesiredSize.Height;
            var y = top ? PadTop + 3 : PadTop + h - height - 2;
            void Place(double left)
            {
                Canvas.SetLeft(block, left); Canvas.SetTop(block, y); PlotCanvas.Children.Add(block);
            }
            // Blockers are collected once, before this label is added.
            var blockers = Taken();
            List<double> spots = [10, PadLeft + w - width - 2];
            for (double x = 18; x < PadLeft + w - width - 2; x += 8)
                spots.Add(x);
            foreach (var left in spots)
            {
                if (left < PadLeft || left + width > PadLeft + w) continue;
                var room = new Rect(left - 3, y - 2, width + 6, height + 4);
                if (blockers.Any(t => t(room))) continue;
                Place(left); return;
            }
            block.Background = PlotBackground();
            Place(10);
        }

        /// <summary>
        /// Builds one overlap test per TextBlock, Line and Polyline on the canvas; other elements,
        /// such as area fills and chip borders, block nothing.
        /// </summary>
        List<Func<Rect, bool>> Taken()
        {
            var blockers = new List<Func<Rect, bool>>();
            foreach (var child in PlotCanvas.Children.OfType<UIElement>())
            {
                if (child is TextBlock t)
                {
                    t.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    var left = Canvas.GetLeft(t); var top = Canvas.GetTop(t);
                    var size = t.DesiredSize;
                    var box = new Rect(left, top, size.Width, size.Height);
                    // An unset Canvas.Left or Top reads as NaN; such text has no known position
                    // and is skipped.
                    if (double.IsNaN(box.X) || double.IsNaN(box.Y)) continue;
                    blockers.Add(r => r.IntersectsWith(box));
                }
                else if (child is Line ln)
                {
                    var a = new Point(ln.X1, ln.Y1);
                    var b = new Point(ln.X2, ln.Y2);
                    blockers.Add(r => Crosses(r, a, b));
                }
                else if (child is Polyline pl)
                {
                    var points = pl.Points.ToList();
                    // Tests each consecutive pair of polyline points as one segment.
                    blockers.Add(r => points.Zip(points.Skip(1)).Any(s => Crosses(r, s.First, s.Second)));
                } // دسته‌های سود و زیان متن یا برچسب نیستند
            }
            return blockers;
        }

        // برخورد مستطیل با پاره‌خط
        internal static bool Crosses(Rect r, Point a, Point b)
        {
            // Cheap rejection when the segment's bounding box misses the rectangle, then endpoint
            // containment, then 63 evenly spaced interior samples at 1/64 steps in place of an
            // exact intersection test.
            if (Math.Max(a.X, b.X) < r.Left || Math.Min(a.X, b.X) > r.Right
                || Math.Max(a.Y, b.Y) < r.Top || Math.Min(a.Y, b.Y) > r.Bottom) return false;
            if (r.Contains(a) || r.Contains(b)) return true;
            for (var i = 1; i < 64; i++)
            {
                var t = i / 64.0;
                if (r.Contains(new Point(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t))) return true;
            }
            return false;
        }

        Brush PlotBackground()
        {
            // Walks up the visual tree from the canvas and returns the first solid,
            // non-transparent background of a Panel, Border or Control, or Transparent if none is
            // found.
            for (DependencyObject? v = PlotCanvas; v is not null; v = VisualTreeHelper.GetParent(v))
            {
                if (v is Panel { Background: SolidColorBrush pb } && pb.Color.A > 0) return pb;
                if (v is Border { Background: SolidColorBrush bb } && bb.Color.A > 0) return bb;
                if (v is Control { Background: SolidColorBrush cb } && cb.Color.A > 0) return cb;
            }
            return Brushes.Transparent;
        }

        /// <summary>
        /// With center set, x is plot-local and is shifted by half the measured width plus PadLeft;
        /// without it, x is an absolute canvas left.
        /// </summary>
        void AddLabel(string text, double x, double y, Brush brush, double size, bool center = false)
        {
            var label = new TextBlock { Text = text, Foreground = brush, FontSize = size, FlowDirection = FlowDirection.LeftToRight };
            if (center)
            {
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                x -= label.DesiredSize.Width / 2;
            }
            Canvas.SetLeft(label, center ? x + PadLeft : x);
            Canvas.SetTop(label, y);
            PlotCanvas.Children.Add(label);
        }

        static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            // A frozen brush is read-only, which lets these static instances be shared by every
            // chart.
            brush.Freeze();
            return brush;
        }
    }
}
