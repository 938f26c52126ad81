/*
 * A hover readout for the payoff chart: a hit-test-invisible canvas laid over the plot's grid cell
 * draws a dashed guide and a dot, and a band of five cells shows price, today and expiry P&L, and
 * monthly and annual returns. Attach builds the canvas and the CapitalReadout summary line,
 * inserts their grid rows, and wires mouse, chart-data and returns-model events. UpdateAt maps the
 * cursor's x to a price through OptionPayoffGeometry and asks ReturnsModel for that point; Hide
 * and Refresh fall back to the point at the chart's underlying price. ShownLines mirrors the
 * band's text, and Detach removes the data and returns subscriptions.
 */
namespace App.OptionPayoff;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using App.Core;
using Localization;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Capital and returns readout on the payoff chart: a guide and a dot over the plot under the
/// cursor, and a band of five captioned cells beneath the plot. The band shows the returns at
/// the hovered price, or at the current price when nothing is hovered. A locked line with the
/// strategy's returns summary sits in its own row above the chart content.
/// </summary>
internal sealed class PayoffHover : Canvas
{
    public const string BarId = "LabReadoutBar";

    public const string NowPriceLabel = "قیمت سهم · اکنون";
    private readonly OptionPayoffChart _chart;
    private readonly FrameworkElement _plot;
    private readonly Func<OptionStrategyWorkspace> _workspace;
    private readonly ReturnsModel _returns;
    /// <summary>
    /// Read on each use, so a later change of workspace or unit shows on the next readout.
    /// </summary>
    private readonly Func<string> _unit;
    private readonly System.Windows.Shapes.Line _guide;
    private readonly System.Windows.Shapes.Ellipse _dot;
    private readonly Border _bar;
    private readonly UniformGrid _cells;
    /// <summary>
    /// Kept so Detach can remove the same delegate instances that were subscribed.
    /// </summary>
    private EventHandler? _onData;
    private Action? _onReturns;

    /// <summary>The readout's lines as the screen shows them right now.</summary>
    internal IReadOnlyList<(string Label, string Value)> ShownLines { get; private set; } = Array.Empty<(string Label, string Value)>();

    private PayoffHover(OptionPayoffChart chart, FrameworkElement plot, Func<OptionStrategyWorkspace> workspace, ReturnsModel returns, Func<string> unit)
    {
        _chart = chart; _plot = plot; _workspace = workspace; _returns = returns; _unit = unit;

        // Not hit-testable, so mouse events reach the plot beneath; Hidden rather than Collapsed
        // keeps the canvas's layout while the guide is off.
        IsHitTestVisible = false; ClipToBounds = true; Visibility = Visibility.Hidden;
        AutomationProperties.SetAutomationId(this, StringTable.HoverCanvasId());
        _guide = new System.Windows.Shapes.Line { StrokeThickness = 1, StrokeDashArray = [3, 3] };
        _guide.SetResourceReference(System.Windows.Shapes.Line.StrokeProperty, StringTable.StringEntry063());
        _dot = new System.Windows.Shapes.Ellipse { Width = 9, Height = 9, StrokeThickness = 2 };
        _dot.SetResourceReference(System.Windows.Shapes.Ellipse.FillProperty, StringTable.StringEntry070());
        _dot.SetResourceReference(System.Windows.Shapes.Ellipse.StrokeProperty, StringTable.StringEntry063());
        // Right-to-left, so the first item, the price, sits at the right end of the row.
        _cells = new UniformGrid { Rows = 1, Columns = 5, FlowDirection = FlowDirection.RightToLeft };
        // On a light theme the band has no border or plate of its own; each cell is a card instead.
        _bar = new Border { Child = _cells, CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1), Padding = new Thickness(10, 4, 10, 4), Visibility = Visibility.Collapsed };
        if (ThemeManager.IsLight)
        {
            _bar.BorderThickness = new Thickness(0);
            _bar.Padding = new Thickness(0);
            _bar.Background = Brushes.Transparent;
            // The negative side margin cancels the 4-pixel side margins of the outer cards built
            // in Cell, so the card row lines up with the band's edges.
            _cells.Margin = new Thickness(-4, 0, -4, 0);
        }
        else
        {
            _bar.SetResourceReference(Border.BackgroundProperty, StringTable.StringEntry070());
            _bar.SetResourceReference(Border.BorderBrushProperty, StringTable.StringEntry071());
        }
        AutomationProperties.SetAutomationId(_bar, StringTable.ReadoutBarId());
        Children.Add(_guide);
        Children.Add(_dot);
        // The band is added to the chart's content grid on attach; only the guide and the dot live on the canvas.
    }

    /// <summary>The returns a hover selected — null off the plot, and on a curve‑less chart.</summary>
    internal ReturnsPoint? Shown { get; private set; }

    internal Border Bar => _bar;
    internal CapitalReadout? Capital { get; private set; }

    internal void Detach()
    {
        if (_onData is not null) DependencyPropertyDescriptor.FromProperty(OptionPayoffChart.DataProperty, typeof(OptionPayoffChart)).RemoveValueChanged(_chart, _onData);
        if (_onReturns is not null) _returns.Changed -= _onReturns;
        // Nulling both makes a second Detach a no-op.
        _onData = null; _onReturns = null;
    }

    public static IReadOnlyList<PayoffHover> Attach(OptionPayoffChart chart, Func<OptionStrategyWorkspace> workspace, ReturnsModel returns, Func<string> unit)
    {
        // Returns an empty list when the content is not a Grid, already holds a PayoffHover, or
        // has no plot element, so a repeated call adds nothing.
        if (chart.Content is not Grid content || content.Children.OfType<PayoffHover>().Any())
            return Array.Empty<PayoffHover>();
        if (chart.FindName(StringTable.StringEntry096()) is not FrameworkElement plot)
            return Array.Empty<PayoffHover>();

        var hover = new PayoffHover(chart, plot, workspace, returns, unit);
        // Same row and margin as the plot, so positions taken from the plot can be used as canvas
        // coordinates unchanged.
        Grid.SetRow(hover, Grid.GetRow(plot));
        hover.Margin = plot.Margin;
        Panel.SetZIndex(hover, 200);
        content.Children.Add(hover);

        // The locked line takes a new top row; the band then gets its own row right under the plot.
        var line = CapitalReadout.Create(content, chart, workspace, returns, unit);
        hover.Capital = line;
        int bandRow = Grid.GetRow(plot);
        // Every child from bandRow on, the plot and this canvas included, moves one row down, and
        // the new Auto row at bandRow takes the band; a plot first at row 1 goes to 2 after
        // Create, then to 3, with the band at 2 and the summary line at 0.
        foreach (UIElement child in content.Children) if (Grid.GetRow(child) >= bandRow) Grid.SetRow(child, Grid.GetRow(child) + 1);
        content.RowDefinitions.Insert(bandRow, new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow(hover._bar, bandRow);
        // Horizontal margins follow the plot's, so the band spans the same width.
        hover._bar.Margin = new Thickness(plot.Margin.Left, 0, plot.Margin.Right, 6);
        content.Children.Add(hover._bar);

        plot.MouseMove += (_, m) => hover.UpdateAt(m.GetPosition(plot));
        plot.MouseLeave += (_, _) => hover.Hide();
        // New chart data clears any hover and re-reads both the band and the summary line.
        hover._onData = (_, _) => { hover.Hide(); line.Refresh(); };
        DependencyPropertyDescriptor.FromProperty(OptionPayoffChart.DataProperty, typeof(OptionPayoffChart)).AddValueChanged(chart, hover._onData);
        // Posted, so the refresh runs after the layout pass that follows the change.
        hover._onReturns = () => chart.Dispatcher.BeginInvoke(() => { line.Refresh(); if (hover.Shown is null) hover.Refresh(); });
        // The summary line always refreshes, but the band is re-read only when no hover point is
        // shown, so a live hover readout is not replaced.
        returns.Changed += hover._onReturns;
        hover.Refresh();
        return new[] { hover };
    }

    public void Hide()
    {
        // Shown is cleared first, so Refresh fills the band with the locked readout at the current
        // price.
        Visibility = Visibility.Hidden; Shown = null;
        Refresh();
    }

    /// <summary>Re-read the locked readout at the current price.</summary>
    internal void Refresh()
    {
        // A locked readout needs a curve, a positive underlying price, a workspace and a returns
        // point; failing any, the band collapses and ShownLines becomes empty.
        if (_chart.Data is not { HasCurve: true, UnderlyingPrice: > 0 } data
            || _workspace() is not { } workspace
            || _returns.At(workspace, data.UnderlyingPrice) is not { } ret)
        {
            _bar.Visibility = Visibility.Collapsed; ShownLines = Array.Empty<(string Label, string Value)>();
            return;
        }
        ShowReadouts(ret, true);
    }

    public void UpdateAt(System.Windows.Point point)
    {
        // Only the horizontal position is bounded, so a cursor above or below the inner area still
        // selects a price; the inner area must be wider and taller than one pixel.
        if (_chart.Data is not { } data || !data.HasCurve
            || _plot.ActualWidth - OptionPayoffChart.PlotPadding.Left - OptionPayoffChart.PlotPadding.Right <= 1
            || _plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom <= 1
            || point.X < OptionPayoffChart.PlotPadding.Left || point.X > OptionPayoffChart.PlotPadding.Left + (_plot.ActualWidth - OptionPayoffChart.PlotPadding.Left - OptionPayoffChart.PlotPadding.Right)
            || _workspace() is not { } workspace)
        { Hide(); return; }

        // The geometry gives the price and profit ranges that map onto the inner area left after
        // PlotPadding.
        var geometry = OptionPayoffGeometry.Build(data.Curve, data.Strikes, data.BreakEvens, data.UnderlyingPrice, _plot.ActualWidth - OptionPayoffChart.PlotPadding.Left - OptionPayoffChart.PlotPadding.Right, _plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom, _chart.HeldSpotRange);
        if (!geometry.HasData || geometry.MaxSpot <= geometry.MinSpot) { Hide(); return; }
        // With ActualWidth 440, left padding 30 and right 10, the inner width is 400; point.X 130
        // gives ratio 0.25, and MinSpot 1000 to MaxSpot 3000 yields spot 1500, rounded to a whole
        // price with halves away from zero.
        decimal ratio = (decimal)((point.X - OptionPayoffChart.PlotPadding.Left) / (_plot.ActualWidth - OptionPayoffChart.PlotPadding.Left - OptionPayoffChart.PlotPadding.Right));
        decimal spot = Math.Round(geometry.MinSpot + ratio * (geometry.MaxSpot - geometry.MinSpot), 0, MidpointRounding.AwayFromZero);
        ReturnsPoint? ret = _returns.At(workspace, spot);
        if (ret is null) { Hide(); return; }

        Shown = ret;
        ShowReadouts(ret, false);
        Visibility = Visibility.Visible;

        // The guide spans the plot; the dot sits on the return line under the cursor.
        _guide.X1 = _guide.X2 = point.X; _guide.Y1 = OptionPayoffChart.PlotPadding.Top; _guide.Y2 = OptionPayoffChart.PlotPadding.Top + (_plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom);
        // The payoff is interpolated on the drawn curve, falling back to the returns point's
        // expiry P&L.
        decimal? payoff = OptionCapitalReturns.Interpolate(data.Curve, spot) ?? ret.ExpiryPnl;
        // A flat profit range would divide by zero, so the dot is hidden then.
        if (payoff is { } pnl && geometry.MaxProfit > geometry.MinProfit)
        {
            // Profit maps linearly with MaxProfit at the top padding and MinProfit at the bottom:
            // top 10, inner height 200, range −100 to 300 and P&L 100 give 10 + 200 − 0.5 × 200 =
            // 110.
            double dy = OptionPayoffChart.PlotPadding.Top + (_plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom)
                - (double)((pnl - geometry.MinProfit) / (geometry.MaxProfit - geometry.MinProfit)) * (_plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom);
            Canvas.SetLeft(_dot, point.X - _dot.Width / 2);
            // The clamp keeps the dot inside the inner area when the payoff leaves the geometry's
            // range; half its size centres it on the point.
            Canvas.SetTop(_dot, Math.Clamp(dy, OptionPayoffChart.PlotPadding.Top, OptionPayoffChart.PlotPadding.Top + (_plot.ActualHeight - OptionPayoffChart.PlotPadding.Top - OptionPayoffChart.PlotPadding.Bottom)) - _dot.Height / 2);
            _dot.Visibility = Visibility.Visible;
        }
        else _dot.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Builds label, value and sign for each of the five cells; the sign picks only the colour, and
    /// the cells are rebuilt on each call.
    /// </summary>
    private void ShowReadouts(ReturnsPoint ret, bool locked)
    {
        string unit = _unit();
        var items = new List<(string Label, string Value, decimal? Sign)>();
        // The price under the selection; a hover also shows the move from the current price.
        items.Add(((locked ? StringTable.LockedPriceCaption() : StringTable.HoverPriceCaption()), ReturnsModel.FormatPrice(ret.Spot, unit) + (!locked && ret.MovePercent is { } move ? StringTable.MoveOpening() + ReturnsModel.FormatPercent(move / 100m) + StringTable.StringEntry289() : string.Empty), null));
        // A missing today P&L shows the StringEntry329 text with a null sign, so the cell stays
        // plain.
        items.Add((StringTable.TodayPnlCaption(), ret.TodayPnl is { } today ? StringTable.EstimatePrefix() + ReturnsModel.FormatMoney(today, unit) : StringTable.StringEntry329(), ret.TodayPnl));
        // The caption and the estimate prefix both follow ExpiryIsEstimate.
        items.Add(((ret.ExpiryIsEstimate ? StringTable.ExpiryEstimateCaption() : StringTable.ExpiryCaption()), ret.ExpiryPnl is { } atExpiry ? (ret.ExpiryIsEstimate ? StringTable.EstimatePrefix() : string.Empty) + ReturnsModel.FormatMoney(atExpiry, unit) : StringTable.StringEntry329(), ret.ExpiryPnl));
        items.Add((StringTable.MonthlyReturnCaption(), ReturnsModel.FormatPercent(ret.Returns.MonthlySimple), ret.Returns.MonthlySimple));
        // The annualised return; a failed figure reads as the dash and carries no tone.
        items.Add((StringTable.AnnualReturnCaption(), ReturnsModel.FormatAnnual(ret.Returns.AnnualCompound, ret.Days),
            ReturnsModel.FormatAnnual(ret.Returns.AnnualCompound, ret.Days) == StringTable.StringEntry329() ? default(decimal?) : ret.Returns.AnnualCompound));

        // Drops the signs, so ShownLines holds exactly the label and value text the cells show.
        ShownLines = items.Select(x => (x.Label, x.Value)).ToList();

        _cells.Children.Clear();
        for (int i = 0; i < items.Count; i++)
        {
            (string label, string value, decimal? sign) = items[i];
            // The annual cell describes its derivation; the return cells carry the returns note.
            string? tip = i == 4 ? ReturnsModel.DescribeAnnual(ret.Returns.AnnualCompound, ret.Days) ?? ret.ReturnsNote : i >= 3 ? ret.ReturnsNote : null;
            // A positive sign gives the profit tone, a negative one the loss tone, and zero or
            // null the plain tone; index 4 is the annual cell, which falls back to ReturnsNote
            // when DescribeAnnual gives null.
            _cells.Children.Add(Cell(label, value, sign is > 0 ? ReadoutTone.Profit : sign is < 0 ? ReadoutTone.Loss : ReadoutTone.Plain, tip));
        }
        _bar.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The header trims with an ellipsis and repeats its label as a tooltip; on a dark theme the
    /// bare stack is the cell, on a light one it is wrapped in a card.
    /// </summary>
    private static FrameworkElement Cell(string label, string value, ReadoutTone tone, string? tip)
    {
        var stack = new StackPanel { Margin = new Thickness(4, 0, 4, 0), ToolTip = tip };
        var head = new TextBlock { Text = label, FontSize = 11.5, TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = label };
        head.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry073());
        var body = new TextBlock { Text = value, FontSize = 13, FontWeight = System.Windows.FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        body.SetResourceReference(TextBlock.ForegroundProperty, tone == ReadoutTone.Profit ? StringTable.ProfitBrushKey()
            : tone == ReadoutTone.Loss ? StringTable.LossBrushKey() : StringTable.StringEntry072());
        stack.Children.Add(head); stack.Children.Add(body);
        // The theme is tested again for each cell, not taken from the band's setup.
        if (!ThemeManager.IsLight) return stack;

        // On a light theme each cell is its own card, header over value.
        stack.Margin = new Thickness(0); head.Margin = new Thickness(0, 0, 0, 3); body.FontSize = 14;
        // The card's 4-pixel side margins are the ones the grid's negative margin offsets.
        var card = new Border { Child = stack, CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(4, 0, 4, 0), ToolTip = tip };
        card.SetResourceReference(Border.BackgroundProperty, StringTable.StringEntry081());
        return card;
    }

    private enum ReadoutTone { Plain, Profit, Loss }

    /// <summary>The locked readout — a wrapping line in a new top row with the strategy's returns summary.</summary>
    internal sealed class CapitalReadout
    {
        private readonly OptionPayoffChart _chart;
        private readonly Func<OptionStrategyWorkspace> _workspace;
        private readonly ReturnsModel _returns;
        private readonly Func<string> _unit;

        private CapitalReadout(System.Windows.Controls.TextBlock text, OptionPayoffChart chart, Func<OptionStrategyWorkspace> workspace, ReturnsModel returns, Func<string> unit)
        {
            Text = text; _chart = chart; _workspace = workspace; _returns = returns; _unit = unit;
        }

        public System.Windows.Controls.TextBlock Text { get; }

        /// <summary>When set, the summary drops its trailing suffix and the full summary moves to the tooltip.</summary>
        public bool Short { get; set; }

        /// <summary>
        /// Moves every existing child down one row and inserts an Auto row 0 for the summary text,
        /// which starts collapsed until Refresh finds a non-empty summary.
        /// </summary>
        public static CapitalReadout Create(Grid content, OptionPayoffChart chart, Func<OptionStrategyWorkspace> workspace, ReturnsModel returns, Func<string> unit)
        {
            foreach (UIElement child in content.Children) Grid.SetRow(child, Grid.GetRow(child) + 1);
            content.RowDefinitions.Insert(0, new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { FlowDirection = FlowDirection.RightToLeft, TextWrapping = TextWrapping.Wrap, FontSize = 12, Margin = new Thickness(2, 0, 2, 8), Visibility = Visibility.Collapsed };
            text.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry073());
            AutomationProperties.SetAutomationId(text, StringTable.CapitalLineId());
            Grid.SetRow(text, 0);
            content.Children.Add(text);
            var line = new CapitalReadout(text, chart, workspace, returns, unit);
            // The Tag links the text element back to its readout object.
            text.Tag = line;
            line.Refresh();
            return line;
        }

        public void Refresh()
        {
            // The summary is empty without a curve or a workspace, which collapses the line.
            string summary = _chart.Data is { HasCurve: true } && _workspace() is { } workspace ? _returns.Line(workspace, _unit()) : string.Empty;

            // Reset on each refresh, so a full summary left from an earlier short form does not
            // linger.
            Text.ToolTip = null;

            // Setting Short takes effect only on the next Refresh; the text is cut only when it
            // ends with the suffix.
            if (Short)
            {
                string? cut = StripSuffix(summary);
                if (cut is not null) { Text.ToolTip = summary; summary = cut; }
            }

            Text.Text = summary;
            // An empty summary collapses the text, so its Auto row takes no height.
            Text.Visibility = summary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Ordinal match on the suffix; the result is the caption without it, or null when the
        /// caption does not end with it, and the caller then keeps the full text.
        /// </summary>
        internal static string? StripSuffix(string caption)
            => caption.EndsWith(StringTable.StringEntry373(), StringComparison.Ordinal)
                ? caption[..^StringTable.StringEntry373().Length]
                : null;
    }
}
