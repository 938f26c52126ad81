/*
 * Turns a left click on the chart's plot element into a call of open, posted to the dispatcher,
 * unless the press became a drag, the pointer moved more than MaxClickMove on either axis, or the
 * chart has no curve.
 */
namespace App.OptionPayoff;

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Localization;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

/// <summary>
/// Turns a plain click on the payoff chart's plot into an "open" action; a drag or a press
/// that moves too far is not a click.
/// </summary>
internal static class ChartClickHelper
{
    public const double MaxClickMove = 5d;

    /// <summary>
    /// Each axis is tested alone: down (10,10) and up (14,16) move 4 and 6, and 6 &gt; 5 rejects
    /// the click.
    /// </summary>
    public static bool IsClickWithin(Point down, Point up, bool dragged, bool hasCurve)
        => hasCurve && !dragged && Math.Abs(up.X - down.X) <= MaxClickMove && Math.Abs(up.Y - down.Y) <= MaxClickMove;

    public static void AttachClickHandlers(OptionPayoffChart chart, Action open)
    {
        if (chart.FindName(StringTable.StringEntry096()) is not FrameworkElement plot)
            return;

        chart.Cursor = Cursors.Hand;
        Point? down = null;
        bool dragged = false;

        plot.PreviewMouseLeftButtonDown += (_, e) => { down = e.GetPosition(plot); dragged = false; };
        // Added with handledEventsToo, so it runs even when an earlier handler marked the press
        // handled; mouse capture held then counts as a drag.
        plot.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((_, _) => dragged |= plot.IsMouseCaptured), true);
        plot.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((_, e) =>
        {
            Point? start = down;
            // Cleared before the test, so a release without a recorded press never opens.
            down = null;
            if (start is not { } from) return;
            if (IsClickWithin(from, e.GetPosition(plot), dragged, chart.Data is { HasCurve: true }))
                chart.Dispatcher.BeginInvoke(open, DispatcherPriority.Input);
        }), true);
    }
}
