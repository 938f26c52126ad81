/*
 * Themes a WPF window and adjusts its content once it has loaded. ThemeWindow sets the window's
 * own brushes at once and defers the rest to the Loaded event. On Loaded the title gets a prefix,
 * a large label is retitled with a smaller notice under it, and a support row with a hyperlink is
 * appended to a grid. Last, every locally set solid brush in the visual tree is remapped to the
 * current theme. The tree searches use FindDescendants, a lazy depth-first walk over visual
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.OptionPayoff;
using Localization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;
using BELVEMEX.AI.Licensing.Desktop;

namespace App.Core
{
    /// <summary>
    /// Applies the theme colours to a window, recolours its locally set brushes and adds the
    /// product's Persian name and a support link row once the window has loaded.
    /// </summary>
    internal static class WindowSetup
    {
        public const string LatinName = "Options Lab";
        public const string SupportId = "@optionslab_help";
        public const string SupportUrl = "https://t.me/optionslab_help";

        // Locally set brush properties and the theme role each one is mapped to.
        private static readonly (DependencyProperty Property, ThemeRole Role)[] Brushes =
        [
            (Control.BackgroundProperty,   ThemeRole.Window),
            (Panel.BackgroundProperty,     ThemeRole.Window),
            (Border.BackgroundProperty,    ThemeRole.Window),
            (TextBlock.BackgroundProperty, ThemeRole.Window),
            (Control.ForegroundProperty,   ThemeRole.Text),
            (TextBlock.ForegroundProperty, ThemeRole.Text),
            (TextElement.ForegroundProperty, ThemeRole.Text),
            (Control.BorderBrushProperty,  ThemeRole.Line),
            (Border.BorderBrushProperty,   ThemeRole.Line),

        ];

        public static void ThemeWindow(Window window)
        {
            window.Background = CreateBrush(ThemePalette.Window);
            window.Foreground = CreateBrush(ThemePalette.Text);
            // The remaining steps wait for Loaded because they search and edit the window's visual
            // tree.
            window.Loaded += delegate
            {
                // The prefix is added only when the title does not already start with the same
                // text that InsertPersianLabel puts into the label.
                if (!window.Title.StartsWith(StringTable.StringEntry049(), StringComparison.Ordinal)) window.Title = StringTable.StringEntry688() + window.Title;
                InsertPersianLabel(window);
                AddSupportRow(window);
                // Recolouring runs last so that it also visits the notice and support row inserted
                // just before.
                ApplyThemeRecursively(window);
            };
        }

        /// <summary>
        /// Finds the large label showing the Persian display name, gives it the title text and
        /// inserts the Persian name as a smaller notice right below it.
        /// </summary>
        public static void InsertPersianLabel(DependencyObject root)
        {
            var persian = LicensedApp.IranOption.DisplayName;
            // The first text block in depth-first order whose text equals the display name and
            // whose font size is at least 18 is taken; a match with a smaller size is passed over.
            var label = FindDescendants<TextBlock>(root).FirstOrDefault(candidate => candidate.Text == persian && candidate.FontSize >= 18);
            // Nothing changes when no such label exists or its visual parent is not a Panel,
            // because the notice is inserted into that panel's children.
            if (label == null || VisualTreeHelper.GetParent(label) is not Panel parent) return;

            label.Text = StringTable.StringEntry049(); label.FlowDirection = FlowDirection.LeftToRight;
            label.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            var notice = new TextBlock
            {
                Text = persian,
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 2, 0, 0)
            };
            AutomationProperties.SetAutomationId(notice, StringTable.StringEntry057());
            // Inserting at the label's index plus one places the notice directly after it: a label
            // at index 0 gets the notice at index 1, and later children shift down.
            parent.Children.Insert(parent.Children.IndexOf(label) + 1, notice);
        }

        /// <summary>
        /// Adds a support row with a link to the grid that holds the matched label, unless the grid already has one.
        /// </summary>
        public static void AddSupportRow(DependencyObject root)
        {
            var developerTerm = FindDescendants<TextBlock>(root).FirstOrDefault(candidate => candidate.Text == StringTable.StringEntry687());
            // Returns early when the matched text block is missing, when its parent is not a Grid,
            // or when the grid already holds the support term, so repeated calls add at most one
            // row to that grid.
            if (developerTerm == null || VisualTreeHelper.GetParent(developerTerm) is not Grid grid || grid.Children.OfType<TextBlock>().Any(candidate => candidate.Text == StringTable.StringEntry058())) return;

            // The row count read before adding is the new row's index: a grid with three rows gets
            // its support row at index 3.
            var newRow = grid.RowDefinitions.Count; grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var term = new TextBlock { Text = StringTable.StringEntry058(), Margin = developerTerm.Margin, Foreground = developerTerm.Foreground };
            Grid.SetRow(term, newRow);
            var link = new Hyperlink(new Run(StringTable.StringEntry059())) { NavigateUri = new Uri(StringTable.StringEntry060()) };
            // Win32Exception and InvalidOperationException raised while opening the link are
            // swallowed, and the event is marked handled in every case.
            link.RequestNavigate += (_, args) => { try { OptionChainStatusViewModel.OpenLink(args.Uri.AbsoluteUri); } catch (Exception error) when (
                error is System.ComponentModel.Win32Exception or InvalidOperationException) { } args.Handled = true; };
            var value = new TextBlock(link) { FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                FontWeight = FontWeights.SemiBold
            };
            AutomationProperties.SetAutomationId(value, StringTable.StringEntry061());
            // The term keeps the default column 0, so the link sits beside it in column 1.
            Grid.SetRow(value, newRow); Grid.SetColumn(value, 1);
            grid.Children.Add(term); grid.Children.Add(value);
        }

        /// <summary>Maps every locally set solid brush in the visual tree to the current theme.</summary>
        public static void ApplyThemeRecursively(DependencyObject element)
        {
            // DistinctBy keeps the first entry for each property object, so a property shared by
            // several owner types is read and set once per element, using the first listed role.
            foreach (var entry in Brushes.DistinctBy(candidate => candidate.Property))
            {
                // Only values set locally on the element are read, not styled or inherited ones,
                // and the window itself is skipped because ThemeWindow already set its brushes.
                if (element.ReadLocalValue(entry.Property) is SolidColorBrush brush && !ReferenceEquals(element, Window.GetWindow(element)))
                    element.SetValue(entry.Property, CreateBrush(MapColor(brush.Color, entry.Role)));
            }
            // Inline foregrounds are mapped only for text blocks with non-empty text that
            // TextBlockWatcher.IsTextBound reports as not bound.
            if (element is TextBlock textBlock && !TextBlockWatcher.IsTextBound(textBlock) && !string.IsNullOrEmpty(textBlock.Text))
            {
                foreach (var inline in textBlock.Inlines)
                {
                    if (inline.ReadLocalValue(TextElement.ForegroundProperty) is SolidColorBrush inlineBrush)
                        inline.Foreground = CreateBrush(MapColor(inlineBrush.Color, ThemeRole.Text));
                }
            }
            var n = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < n; i++) ApplyThemeRecursively(VisualTreeHelper.GetChild(element, i));
        }

        /// <summary>
        /// A light theme adjusts the colour for its role, and a dark theme maps it onto the role.
        /// </summary>
        private static Color MapColor(Color color, ThemeRole role) =>
            ThemeManager.IsLight ? ThemePalette.AdjustForRole(color, role) : ThemePalette.MapToRole(color, role);

        private static SolidColorBrush CreateBrush(Color color)
        {
            var brush = new SolidColorBrush(color); brush.Freeze(); return brush;
        }

        /// <summary>
        /// Yields each match before its descendants and keeps searching inside matches, so nested
        /// instances are found too; results are produced lazily as the caller enumerates.
        /// </summary>
        private static IEnumerable<T> FindDescendants<T>(DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match) yield return match;
                foreach (var descendant in FindDescendants<T>(child)) yield return descendant;
            }
        }
    }
}
