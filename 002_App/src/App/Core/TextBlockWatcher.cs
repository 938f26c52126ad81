/*
 * Translates and restyles visible WPF text in place. EnsureRegistered starts a single background
 * timer that walks the visual tree of each live presentation source every 300 ms. The walk applies
 * the font and contrast helpers and hands each TextBlock to WatchTextBlock, which sets it up once,
 * guarded by the attached Watched flag. Text held only in Runs is translated at once; otherwise a
 * one-way binding into the attached Mirror property makes OnMirrorChanged retranslate on every
 * change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using Localization;
namespace App.Core;

internal static class TextBlockWatcher
{
    private static readonly DependencyProperty MirrorProperty =
        DependencyProperty.RegisterAttached(
            StringTable.StringEntry244(), typeof(string), typeof(TextBlockWatcher),
            new PropertyMetadata(null, OnMirrorChanged));

    private static readonly DependencyProperty WatchedProperty =
        DependencyProperty.RegisterAttached(
            StringTable.StringEntry245(), typeof(bool), typeof(TextBlockWatcher), new PropertyMetadata(false));

    private static readonly DependencyProperty ExplainsProperty =
        DependencyProperty.RegisterAttached(
            StringTable.StringEntry246(), typeof(bool), typeof(TextBlockWatcher), new PropertyMetadata(false));

    /// <summary>
    /// The timer is never stopped, so the sweeps continue while the dispatcher runs.
    /// </summary>
    private static bool _registered;

    public static void EnsureRegistered()
    {
        if (_registered)
        {
            return;
        }

        _registered = true;
        var timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(300) };
        timer.Tick += static (_, _) => TranslateAllWindows();
        timer.Start();
    }

    public static void TranslateAllWindows()
    {
        foreach (PresentationSource source in PresentationSource.CurrentSources)
        {
            if (source.RootVisual is Visual root && !source.IsDisposed)
            {
                TranslateTree(root);
            }
        }
    }

    public static void WatchTextBlock(TextBlock textBlock)
    {
        // This check keeps repeated sweeps cheap, and MarkWatched sets the flag ahead of time to
        // exclude a TextBlock.
        if ((bool)textBlock.GetValue(WatchedProperty))
        {
            return;
        }

        textBlock.SetValue(WatchedProperty, true);
        if (IsInsideStrategyView(textBlock))
        {
            textBlock.SetValue(ExplainsProperty, true);
        }

        // Unbound non-empty text is translated run by run once and never revisited. Bound or empty
        // text gets the Mirror binding instead, with the TextBlock as its own source.
        if (!IsTextBound(textBlock) && !string.IsNullOrEmpty(textBlock.Text))
        {
            foreach (var run in textBlock.Inlines.OfType<Run>())
            {
                TranslateRun(run);
            }
            return;
        }
        BindingOperations.SetBinding(textBlock, MirrorProperty, new Binding(StringTable.StringEntry242()) { Source = textBlock, Mode = BindingMode.OneWay });
    }

    public static void MarkWatched(TextBlock textBlock)
    {
        textBlock.SetValue(WatchedProperty, true);
    }

    /// <summary>
    /// The font and contrast helpers run on every sweep, while translation setup happens once per
    /// TextBlock.
    /// </summary>
    public static void TranslateTree(DependencyObject root)
    {
        BELVEMEX.AI.Lens.Views.LensFont.Apply(root);
        if (root is TextBlock textBlock)
        {
            WatchTextBlock(textBlock);
            ContrastEnforcer.EnsureReadableText(textBlock);
        }
        else if (root is Control control)
        {
            ContrastEnforcer.EnsureReadableControl(control);
        }

        var childCount = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < childCount; i++)
        {
            TranslateTree(VisualTreeHelper.GetChild(root, i));
        }
    }

    private static void OnMirrorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is not TextBlock textBlock || args.NewValue is not string source)
        {
            return;
        }

        var mirrored = OptionTextLocalizer.Translate(source);
        // Only inside a strategy view, and only when the trimmed translation is a LabelMap label:
        // the text gets the StringTable suffix, the verdict becomes a tooltip after 150 ms, and
        // the cursor becomes Help.
        if ((bool)textBlock.GetValue(ExplainsProperty) && LabelMap.ByLabel.TryGetValue(mirrored.Trim(), out var verdict))
        {
            mirrored = mirrored.TrimEnd() + StringTable.StringEntry243();
            textBlock.ToolTip = verdict;
            ToolTipService.SetInitialShowDelay(textBlock, 150);
            textBlock.Cursor = System.Windows.Input.Cursors.Help;
        }
        // SetCurrentValue writes the text without displacing any binding on Text, and identical
        // text is not written at all.
        if (!string.Equals(mirrored, source, StringComparison.Ordinal))
        {
            textBlock.SetCurrentValue(TextBlock.TextProperty, mirrored);
        }
    }

    private static bool IsInsideStrategyView(DependencyObject element)
    {
        // Falls back to the logical parent where no visual parent exists.
        for (var current = element; current != null; current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current))
        {
            if (current is OptionStrategyView)
            {
                return true;
            }
        }
        return false;
    }

    internal static bool IsTextBound(TextBlock textBlock) =>
        System.Windows.DependencyPropertyHelper.GetValueSource(textBlock, TextBlock.TextProperty).BaseValueSource != BaseValueSource.Default ||
        System.Windows.Data.BindingOperations.IsDataBound(textBlock, TextBlock.TextProperty);

    private static void TranslateRun(Run run)
    {
        var mirrored = OptionTextLocalizer.Translate(run.Text);
        if (!string.Equals(mirrored, run.Text, StringComparison.Ordinal))
        {
            run.SetCurrentValue(Run.TextProperty, mirrored);
        }
    }
}
