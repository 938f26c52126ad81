using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using App.Core;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

namespace App.OptionPayoff;

/// <summary>
/// Watermark drawn over an option payoff chart: the product name and the
/// licensee, rotated across the centre, with an optional logo in the corner.
/// </summary>
internal sealed class WatermarkOverlay : FrameworkElement
{
    public const double TextOpacity = 0.1;
    public const double TableTextOpacity = 0.08;
    public const double LogoOpacity = 0.5;
    public const double LogoSize = 48;
    public const double LogoMargin = 6;
    public const double Angle = -18;
    public const double MaxFontSize = 28, MinFontSize = 12;

    internal const string LogoUri =
        "pack://application:,,,/BELVEMEX.AI.Enterprise.Ict.Presentation;component/Resources/Images/logo-link.png";

    /// <summary>
    /// The logo is loaded once on first use. If loading fails, the value stays null and no logo is
    /// drawn.
    /// </summary>
    private static readonly Lazy<ImageSource?> Logo = new(LoadLogo);

    /// <summary>
    /// The writing's ink, taken from the current theme's text colour.
    /// </summary>
    private static Brush Ink => InkThemed.Value;

    private static readonly ThemedValue<Brush> InkThemed =
        new(() => Frozen(ThemePalette.Text));

    public WatermarkOverlay(string text, string id, bool showsLogo = true, double strength = TextOpacity)
    {
        Title     = BuildTitle(text);
        LicenseId = id;
        ShowsLogo = showsLogo;
        Strength  = strength;

        // The overlay must never take clicks or focus away from the chart underneath.
        IsHitTestVisible = false; Focusable = false;

        // Without this the edges follow the ambient direction: FormattedText
        // takes FlowDirection from the framework.
        FlowDirection = FlowDirection.LeftToRight;
    }

    /// <summary>
    /// Table variant: no logo and a fainter text strength.
    /// </summary>
    public static WatermarkOverlay Create(string text, string id) => new(text, id, false, TableTextOpacity);

    public string            Title     { get; }
    public string            LicenseId { get; }
    public bool              ShowsLogo { get; }
    public double            Strength  { get; }

    /// <summary>
    /// The brand plus the licensee on one line.
    /// </summary>
    public static string BuildTitle(string text) => AppConstants.Descriptor.DisplayName + " \u00B7 " + text;

    /// <summary>
    /// Adds a watermark to every payoff chart below <paramref name="root"/> whose
    /// content grid does not carry one yet, and returns how many were added.
    /// </summary>
    public static int AttachWatermarks(DependencyObject root, string text, string? id)
    {
        int added = 0;
        foreach (OptionPayoffChart chart in FindPayoffCharts(root))
        {
            // Charts whose content is not a Grid, or that already carry an overlay, are skipped,
            // so repeated calls never stack watermarks.
            if (chart.Content is not Grid grid || grid.Children.OfType<WatermarkOverlay>().Any())
                continue;
            var overlay = new WatermarkOverlay(text, id ?? string.Empty, showsLogo: true);
            // Placed in the loss band's row and margin when the chart has one.
            if (chart.FindName("lossStretchBand") is FrameworkElement loss)
            {
                Grid.SetRow(overlay, Grid.GetRow(loss));
                overlay.Margin = loss.Margin;
            }
            // This keeps the overlay above the chart's own children in the same grid.
            Panel.SetZIndex(overlay, 100);
            grid.Children.Add(overlay);
            added++;
        }
        return added;
    }

    internal static IEnumerable<OptionPayoffChart> FindPayoffCharts(DependencyObject root)
    {
        if (root is OptionPayoffChart chart) yield return chart;
        // The search continues below a matching chart, so nested charts are found as well.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            foreach (var found in FindPayoffCharts(child)) yield return found;
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth, h = ActualHeight;

        // During the first measure the size is still too small to draw into.
        if (w < 60 || h < 60) return;

        dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));

        // The logo first, between the clip and the text, with no rotation.
        if (ShowsLogo && Logo.Value is { } src)
        {
            // The logo is capped at a quarter of the shorter side, so a 160 × 120 chart gets a
            // 30-pixel logo instead of 48.
            double size = Math.Min(LogoSize, Math.Min(w, h) / 4);
            dc.PushOpacity(LogoOpacity);
            dc.DrawImage(src, new Rect(LogoMargin, LogoMargin, size, size));
            dc.Pop();
        }

        double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        // The title is measured once at the largest size, and the size is then scaled so the title
        // fills about 80% of the width. For example, a title 350 wide at 28 on a 300-wide chart
        // gives 28 × 240 / 350 = 19.2.
        double fontSize = FitFontSize(w, Format(Title, FlowDirection.RightToLeft, MaxFontSize, dpi).Width);

        var top = Format(Title, FlowDirection.RightToLeft, fontSize, dpi);
        // The licence line is 70% of the title size but never below the minimum. A title at 14
        // gives 9.8, which is raised to 12.
        var bottom = Format(LicenseId, FlowDirection.LeftToRight, Math.Max(MinFontSize, fontSize * 0.7), dpi);

        // The two lines together, centred on the transform origin.
        double yTop = -(top.Height + bottom.Height) / 2;

        dc.PushOpacity(Strength);
        dc.PushTransform(new TranslateTransform(w / 2, h / 2));
        dc.PushTransform(new RotateTransform(Angle));
        // With RightToLeft flow the text runs leftwards from its origin, so an x of +width/2
        // centres the title on the rotation origin, just as -width/2 does for the LeftToRight
        // licence line.
        dc.DrawText(top, new Point(top.Width / 2, yTop));
        dc.DrawText(bottom, new Point(-bottom.Width / 2, yTop + top.Height));
        dc.Pop(); dc.Pop();

        // These pops undo the two pushes made before the transforms: the text opacity and then the
        // clip.
        dc.Pop(); dc.Pop();
    }

    internal static double FitFontSize(double w, double natural)
        => natural <= 0 ? MaxFontSize : Math.Clamp(MaxFontSize * w * 0.8 / natural, MinFontSize, MaxFontSize);

    private static FormattedText Format(string s, FlowDirection dir, double size, double dpi) =>
        new(s, CultureInfo.InvariantCulture, dir,
            AppFont.Typeface(FontWeights.SemiBold), size, Ink, dpi);

    private static ImageSource? LoadLogo()
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(LogoUri);
            // OnLoad reads the image during EndInit, so any load error is raised inside the try
            // block.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();
            // Once frozen, the cached image can be shared by every overlay.
            bmp.Freeze();
            return bmp;
        }
        catch (Exception e) when (e is IOException or UriFormatException
                                       or NotSupportedException or InvalidOperationException) { return null; }
    }

    private static Brush Frozen(Color c) { var b = new SolidColorBrush(c); b.Freeze(); return b; }
}

/// <summary>
/// Header-menu entry that shows or hides one grid column.
/// </summary>
/// <param name="Key">The column key.</param>
/// <param name="Label">The header text in the active language.</param>
/// <param name="Side">The line's side; the strike column cannot be hidden.</param>
/// <param name="Column">The column whose visibility the item toggles.</param>
/// <param name="Toggled">Called after the visibility has changed.</param>
internal sealed class ColumnVisibilityItem(
        string Key, string Label, OptionLeg Side, DataGridColumn Column, Action Toggled)
        : BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base.ViewModelBase
{
    private readonly Action _changed = Toggled;
    /// <summary>
    /// The initial state mirrors the column's visibility when the item is created.
    /// </summary>
    private bool _visible = Column.Visibility == Visibility.Visible;

    public string           Key    { get; } = Key;
    public string           Label  { get; } = Label;
    public OptionLeg        Side   { get; } = Side;
    public DataGridColumn   Column { get; } = Column;

    public bool CanHide => Side != OptionLeg.Strike;

    public bool IsVisible
    {
        get => _visible;
        set
        {
            // The strike column always stays as it is. SetProperty returns false when the value is
            // unchanged, so the column and the callback are touched only on a real change.
            if (!CanHide || !SetProperty(ref _visible, value))
                return;

            Column.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

            _changed();
        }
    }
}
