/*
 * Draws up to the last 60 daily candles as a non-interactive WPF element, with price labels on a
 * left rail and the first and last dates below. All drawing happens in OnRender from the Bars
 * dependency property, which is registered to affect rendering, so assigning a new list triggers a
 * redraw. FormatPrice decides how the top and bottom prices read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.IranOptions;

namespace BELVEMEX.AI.IranOption.Chart;

/// <summary>
/// Daily candles drawn from bars that are already loaded. Nothing new is fetched,
/// so this draws only when the data is actually there.
/// </summary>
internal sealed class LabCandles : FrameworkElement
{
    public const int MaxBars = 60;

    /// <summary>
    /// Hit testing is off so mouse input passes through to elements beneath.
    /// </summary>
    public LabCandles() { IsHitTestVisible = false; MinHeight = 160; }

    public IReadOnlyList<TsetmcDailyBar> Bars
    {
        get => (IReadOnlyList<TsetmcDailyBar>)GetValue(BarsProperty);
        set => SetValue(BarsProperty, value);
    }
    public Func<decimal, string> FormatPrice { get; set; } = static v =>
        v.ToString("N0", CultureInfo.InvariantCulture);

    public static readonly DependencyProperty BarsProperty =
        DependencyProperty.Register(
            nameof(Bars), typeof(IReadOnlyList<TsetmcDailyBar>), typeof(LabCandles),
            new FrameworkPropertyMetadata(
                Array.Empty<TsetmcDailyBar>(),
                FrameworkPropertyMetadataOptions.AffectsRender));

    protected override void OnRender(DrawingContext d)
    {
        // Bars without a positive high and low are dropped before the last 60 are kept, so the
        // count and spacing cover only drawable bars.
        List<TsetmcDailyBar> bars = (Bars ?? Array.Empty<TsetmcDailyBar>())
            .Where(static b => b.High > 0m && b.Low > 0m).TakeLast(MaxBars).ToList();
        double width = ActualWidth, height = ActualHeight;
        // Nothing is drawn when there are no usable bars or when the element is under 80 by 60.
        if (bars.Count == 0 || width < 80 || height < 60)
        {
            return;
        }
        // The layout reserves 72 units on the left for price labels, 8 each at the right and top,
        // and 22 below for dates.
        const double LeftRail = 72;
        double plotW = width - LeftRail - 8;
        double plotH = height - 8 - 22;            // 22 for the two date/label lines
        decimal max = bars.Max(static b => b.High), min = bars.Min(static b => b.Low);
        // A flat range would make Y divide by zero, so it is widened by 1 on each side.
        if (max <= min)
        {
            max += 1; min -= 1;
        }

        double pxPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        SolidColorBrush muted = new(ThemePalette.TextSoft);
        Pen rail = new(
            new SolidColorBrush(ThemePalette.Raised), 1);
        SolidColorBrush up = new(ThemePalette.Green);
        SolidColorBrush down = new(ThemePalette.Coral);

        d.DrawLine(rail, new Point(LeftRail, 8), new Point(LeftRail + plotW, 8));
        d.DrawLine(rail,
            new Point(LeftRail, 8 + plotH), new Point(LeftRail + plotW, 8 + plotH));

        double slot = plotW / bars.Count;
        // Each bar gets an equal slot, and its body takes 60% of the slot but never less than 2
        // units.
        double body = Math.Max(2, slot * 0.6);
        // Y maps max to the top line at 8 and min to 8 plus plotH. With max 120, min 100 and plotH
        // 100, a price of 110 lands at 58.
        double Y(decimal v) => 8 + (double)((max - v) / (max - min)) * plotH;

        for (int i = 0; i < bars.Count; i++)
        {
            TsetmcDailyBar b = bars[i];
            double x = LeftRail + (slot * (i + 0.5));
            // A missing open falls back to the close and a missing close to the last price. The up
            // brush is used when close is at least open.
            decimal open = b.Open > 0m ? b.Open : b.Close;
            decimal close = b.Close > 0m ? b.Close : b.Last;
            SolidColorBrush candleBrush = close >= open ? up : down;
            d.DrawLine(new Pen(candleBrush, 1), new Point(x, Y(b.High)), new Point(x, Y(b.Low)));
            double top = Y(Math.Max(open, close)), bottom = Y(Math.Min(open, close));
            // The body is at least 1 unit tall so a bar whose open equals its close still shows.
            d.DrawRectangle(candleBrush, null,
                new Rect(x - (body / 2), top, body, Math.Max(1, bottom - top)));
        }
        Label(d, FormatPrice(max), new Point(4, 6), muted, pxPerDip);
        Label(d, FormatPrice(min), new Point(4, 8 + plotH - 14), muted, pxPerDip);
        Label(d, TsetmcJalali.Format(bars[0].Date), new Point(LeftRail, 8 + plotH + 4), muted, pxPerDip);
        // The last date is measured first so it can be right-aligned to the plot's right edge.
        FormattedText right = Text(
            TsetmcJalali.Format(bars[bars.Count - 1].Date), muted, pxPerDip);
        d.DrawText(right, new Point(LeftRail + plotW - right.Width, 8 + plotH + 4));
    }

    static void Label(DrawingContext d, string s, Point at, Brush brush, double ppd) =>
        d.DrawText(Text(s, brush, ppd), at);

    /// <summary>
    /// Text is laid out with the invariant culture, left to right, at size 11.
    /// </summary>
    static FormattedText Text(string s, Brush brush, double ppd) =>
        new(
            s, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,  // prices and 1404/… dates
            new Typeface(BELVEMEX.AI.Lens.Views.LensFont.Family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), 11, brush, ppd);
}
