/*
 * Adds in-grid editing to the strategy builder's legs table. AttachLegGrid finds the named
 * DataGrid on the view and swaps the quantity and entry columns for LegCellTextBox cells and the
 * strike column for LegStepper cells. It also adds a ContextMenuButton column and opens the same
 * leg menu on right-click. Every cell gets the builder view model and its field kind through the
 * attached Builder and Kind properties. Edits are built by a short-lived OptionLegEditorViewModel
 * and applied through ApplyLegEdit, which checks the row against the workspace first. An
 * unfinished edit is parked on the grid's Pending property, so a recreated cell for the same leg
 * can take it over within five seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using Localization;
using WpfBrush = System.Windows.Media.Brush;
using WpfColor = System.Windows.Media.Color;
using WpfColors = System.Windows.Media.Colors;
using WpfCursors = System.Windows.Input.Cursors;
using WpfSolidColorBrush = System.Windows.Media.SolidColorBrush;
using WpfVisualTreeHelper = System.Windows.Media.VisualTreeHelper;

namespace App.OptionPayoff;

/// <summary>
/// ویرایش ردیف‌های بازوی استراتژی در خود جدول: حجم و قیمت ورود با یک کلیک
/// ویرایش می‌شوند، استرایک با ▾/▴ جابه‌جا می‌شود و قلب، خارج از محاسبه،
/// تعویض قرارداد و حذف از دکمهٔ ⋯ یا راست‌کلیک روی ردیف در دسترس است.
/// </summary>
internal static partial class StrategyBuilderHelpers
{
    public const string QuantityHint = "حجم باید عدد صحیح مثبت باشد.";

    public const string EntryHint = "قیمت ورود باید عدد مثبت باشد (خالی = قیمت بازار).";

    public const string RowTip = "حجم یا ورود را همین\u200Cجا عوض کنید و Enter بزنید (Esc: انصراف). قلب، خارج از محاسبه، تعویض قرارداد و حذف: دکمهٔ ⋯ یا راست\u200Cکلیک روی ردیف.";

    public const string ActionsHeader = "";

    public const string ActionsText = "⋯";

    public const string StrikeHeader = "استرایک";

    /// <summary>مقدار یک سلول برای ویرایشگر: حجم، یا قیمت ورود سفارشی/مؤثر (خالی اگر قیمتی نیست).</summary>
    public static string LegValueText(OptionWorkspaceLeg leg, OrderField kind) =>
        kind == OrderField.Quantity
            ? leg.Quantity.ToString(StringTable.StringEntry991(), CultureInfo.InvariantCulture)
            : leg.CustomEntryPrice is { } price ? price.ToString(StringTable.StringEntry991(), CultureInfo.InvariantCulture)
                : leg.HasEntryPrice ? leg.EffectiveEntry.ToString(StringTable.StringEntry991(), CultureInfo.InvariantCulture)
                    : string.Empty;

    /// <summary>ارقام فارسی و عربی را لاتین می‌کند و فاصله و جداکننده‌ها را حذف می‌کند.</summary>
    public static string NormalizeNumberInput(string text) =>
        new string((text ?? string.Empty).Trim().Select(MapDigit).Where(IsSignificantChar).ToArray());

    /// <summary>
    /// Returns default, meaning no result and no hint, when nothing changed. Returns a hint alone
    /// when the text is rejected, and a result alone when the leg should change. A caller must
    /// handle all three cases; a quiet no-op counts as a successful commit.
    /// </summary>
    public static LegEditOutcome ValidateLegEdit(OptionWorkspaceLeg leg, OrderField kind, string text, string? startText = null)
    {
        ArgumentNullException.ThrowIfNull(leg);
        string normalized = NormalizeNumberInput(text);
        // The text counts as unchanged if it matches the leg's current value or the text the edit
        // started from. Matching the start text covers a leg that was refreshed while the user
        // typed: pressing Enter on untouched text then does not write the old value back.
        if (string.Equals(normalized, LegValueText(leg, kind), StringComparison.Ordinal)
            || startText != null && string.Equals(normalized, NormalizeNumberInput(startText), StringComparison.Ordinal))
            return default;

        // The editor gets no alternatives. Here it only parses, validates and builds the result;
        // it is never shown.
        var editor = new OptionLegEditorViewModel(leg, Array.Empty<OptionLegAlternative>());
        if (kind == OrderField.Quantity)
        {
            editor.QuantityText = normalized;
            // Quantity must pass the editor's own check, allow confirmation and be a whole number.
            // For example, "۲.۵" normalizes to "2.5", and 2.5 % 1 = 0.5, so the quantity hint is
            // returned.
            if (editor.QuantityIsValid != true || !editor.CanConfirm || editor.Current.Quantity % 1m != 0m)
                return new LegEditOutcome(null, StringTable.StringEntry993());
            // Text that differs from the shown value but parses to the leg's current quantity
            // produces no edit.
            if (editor.Current.Quantity == leg.Quantity)
                return default;
        }
        else
        {
            editor.CustomEntryText = normalized;
            // Only an explicit false from CustomEntryIsValid rejects the text; a null state passes
            // this check.
            if (editor.CustomEntryIsValid == false || !editor.CanConfirm)
                return new LegEditOutcome(null, StringTable.StringEntry994());
            // A custom entry equal to the current one, including both being null, is not an edit.
            if (editor.Current.CustomEntryPrice == leg.CustomEntryPrice)
                return default;
        }

        return new LegEditOutcome(editor.BuildResult(), null);
    }

    /// <summary>
    /// Builds the result of flipping the leg's side without touching the workspace. ApplyLegEdit
    /// applies it.
    /// </summary>
    public static OptionLegEditorResult FlipLeg(OptionWorkspaceLeg leg)
    {
        var editor = new OptionLegEditorViewModel(leg, Array.Empty<OptionLegAlternative>());
        editor.Flip();
        return editor.BuildResult();
    }

    public static OptionLegEditorResult ApplyAlternative(OptionWorkspaceLeg leg, OptionLegAlternative alternative)
    {
        // The editor's alternative list holds just the chosen alternative, so PickAlternative can
        // select it.
        var editor = new OptionLegEditorViewModel(leg, new[] { alternative });
        editor.PickAlternative(alternative);
        return editor.BuildResult();
    }

    /// <summary>
    /// Builds the menu label from call or put type, the expiry formatted by TsetmcJalali, and the
    /// market premium. The separators come from StringTable.
    /// </summary>
    public static string AlternativeLabel(OptionLegAlternative alternative)
    {
        OptionWorkspaceLeg leg = alternative.Leg;
        return (leg.Type == OptionType.Call ? StringTable.StringEntry223() : StringTable.StringEntry225())
            + StringTable.StringEntry297() + TsetmcJalali.Format(leg.Expiry)
            + StringTable.StringEntry995() + leg.MarketPremium.ToString(StringTable.StringEntry328(), CultureInfo.InvariantCulture);
    }

    /// <summary>ستون‌های حجم، ورود و استرایک جدول بازوها را با نسخهٔ ویرایشی عوض می‌کند و ستون ⋯ را می‌افزاید.</summary>
    public static void AttachLegGrid(OptionStrategyView view, OptionStrategyBuilderViewModel builder)
    {
        // If the view has no grid with this name, nothing is attached and the editor-on-click flag
        // stays as it was.
        if (view.FindName(StringTable.StringEntry996()) is not DataGrid grid)
            return;
        // This is set before the marker check, so every call turns off the click-to-open editor,
        // even when the grid was wired earlier.
        view.OpensLegEditorOnClick = false;
        // The marker in Tag makes attaching happen once per grid. Without it, a second call would
        // add another ⋯ column and another right-click handler. Any Tag value already on the grid
        // is replaced.
        if (grid.Tag is GridAttachedMarker)
            return;
        grid.Tag = new GridAttachedMarker();

        // Columns are found by their header text; a column whose header is not found is left
        // unchanged.
        ReplaceEditableColumn(grid, StringTable.StringEntry997(), OrderField.Quantity, builder);
        ReplaceEditableColumn(grid, StringTable.StringEntry998(), OrderField.Entry, builder);
        ReplaceStrikeColumn(grid, builder);

        // The ⋯ column's kind is not read by ContextMenuButton, so the factory default is passed.
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = StringTable.StringEntry171(),
            Width = 36,
            CellTemplate = new DataTemplate { VisualTree = CellFactory(typeof(ContextMenuButton), builder, OrderField.Quantity) },
        });
        AutomationProperties.SetName(grid, StringTable.StringEntry999());

        // The new style is based on the existing row style, so its setters stay and only the
        // tooltip is added. A grid with no row style gets no row tooltip.
        Style? rowStyle = grid.RowStyle;
        if (rowStyle != null)
        {
            var style = new Style(typeof(DataGridRow), rowStyle);
            style.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, StringTable.StringEntry1000()));
            grid.RowStyle = style;
        }

        // Maps the clicked element to its row container. Only builder rows open the menu. The menu
        // opens at the mouse, and the event is marked handled so nothing else acts on the click.
        grid.MouseRightButtonUp += (sender, e) =>
        {
            if (e.OriginalSource is not DependencyObject source
                || ItemsControl.ContainerFromElement(grid, source) is not DataGridRow gridRow
                || gridRow.Item is not OptionBuilderLegRow row)
                return;
            ContextMenu menu = BuildLegContextMenu(builder, row);
            menu.PlacementTarget = gridRow;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
            e.Handled = true;
        };
    }

    /// <summary>
    /// Every element the template creates gets the same builder and kind as attached values. Cells
    /// read them through GetValue, not through bindings.
    /// </summary>
    private static FrameworkElementFactory CellFactory(Type type, OptionStrategyBuilderViewModel builder, OrderField kind = OrderField.Quantity)
    {
        var factory = new FrameworkElementFactory(type);
        factory.SetValue(BuilderProperty, builder);
        factory.SetValue(KindProperty, kind);
        return factory;
    }

    /// <summary>
    /// The replacement keeps the old column's header, width, minimum width, visibility and
    /// position. Removing and inserting at the same index keeps the column order.
    /// </summary>
    private static void ReplaceEditableColumn(DataGrid grid, string header, OrderField kind, OptionStrategyBuilderViewModel builder)
    {
        DataGridColumn? old = grid.Columns.FirstOrDefault(column => object.Equals(column.Header, header));
        if (old == null)
            return;
        var replacement = new DataGridTemplateColumn
        {
            Header = header,
            Width = old.Width,
            MinWidth = old.MinWidth,
            Visibility = old.Visibility,
            CellTemplate = new DataTemplate { VisualTree = CellFactory(typeof(LegCellTextBox), builder, kind) },
        };
        int index = grid.Columns.IndexOf(old);
        grid.Columns.RemoveAt(index);
        grid.Columns.Insert(index, replacement);
    }

    /// <summary>
    /// The new strike column reuses the header that HasStrikeHeader looks for, so the column can
    /// still be found by header later. Its width is fixed instead of copied.
    /// </summary>
    private static void ReplaceStrikeColumn(DataGrid grid, OptionStrategyBuilderViewModel builder)
    {
        DataGridColumn? old = grid.Columns.FirstOrDefault(HasStrikeHeader);
        if (old == null)
            return;
        var replacement = new DataGridTemplateColumn
        {
            Header = StringTable.StringEntry195(),
            Width = 124,
            MinWidth = old.MinWidth,
            Visibility = old.Visibility,
            CellTemplate = new DataTemplate { VisualTree = CellFactory(typeof(LegStepper), builder, OrderField.Quantity) },
        };
        int index = grid.Columns.IndexOf(old);
        grid.Columns.RemoveAt(index);
        grid.Columns.Insert(index, replacement);
    }

    /// <summary>استرایک بازو را به استرایک فهرست‌شدهٔ بعدی یا قبلی می‌برد.</summary>
    internal static bool DragLeg(OptionStrategyBuilderViewModel builder, OptionBuilderLegRow row, int direction)
    {
        // Returns false when the row no longer matches the workspace, the builder does not allow
        // the move, or FindNearestStrike finds no listed strike in the requested direction (-1 or
        // +1).
        OptionWorkspaceLeg? leg = ResolveLeg(builder, row);
        if (leg == null || !builder.CanDragLeg(row.Index))
            return false;
        if (OptionPayoffRail.FindNearestStrike(builder.ListedStrikes(row.Index), leg.Strike, direction) is not { } strike)
            return false;
        builder.MoveLeg(row.Index, strike);
        return true;
    }

    /// <summary>
    /// A new menu is built every time it opens. The exclude check mark therefore shows leg.Excluded
    /// at that moment. Flip goes through ApplyLegEdit, which re-checks the row; exclude and remove
    /// pass the row straight to the builder.
    /// </summary>
    internal static ContextMenu BuildLegContextMenu(OptionStrategyBuilderViewModel builder, OptionBuilderLegRow row)
    {
        var menu = new ContextMenu();
        OptionWorkspaceLeg leg = row.Leg;

        var flip = new MenuItem { Header = StringTable.StringEntry1001() };
        flip.Click += (_, _) => ApplyLegEdit(builder, row, FlipLeg);
        menu.Items.Add(flip);

        var exclude = new MenuItem { Header = StringTable.StringEntry1002(), IsCheckable = true, IsChecked = leg.Excluded };
        exclude.Click += (_, _) => builder.ToggleLegExcluded(row);
        menu.Items.Add(exclude);

        // Alternatives are split by their Kind value into a call submenu and a put submenu. An
        // alternative whose Kind matches neither test appears in neither.
        List<OptionLegAlternative> alternatives = builder.BuildAlternatives(leg);
        menu.Items.Add(BuildAlternativesMenu(StringTable.StringEntry1003(), alternatives.Where(IsCallAlternative), builder, row));
        menu.Items.Add(BuildAlternativesMenu(StringTable.StringEntry1004(), alternatives.Where(IsPutAlternative), builder, row));
        menu.Items.Add(new Separator());

        var remove = new MenuItem { Header = StringTable.StringEntry1005() };
        remove.Click += (_, _) => builder.RemoveLeg(row);
        menu.Items.Add(remove);
        return menu;
    }

    /// <summary>
    /// Each choice captures its own alternative. Clicking it applies ApplyAlternative to the leg as
    /// re-checked at click time.
    /// </summary>
    private static MenuItem BuildAlternativesMenu(string header, IEnumerable<OptionLegAlternative> alternatives, OptionStrategyBuilderViewModel builder, OptionBuilderLegRow row)
    {
        var item = new MenuItem { Header = header };
        foreach (OptionLegAlternative alternative in alternatives)
        {
            var choice = new MenuItem { Header = AlternativeLabel(alternative) };
            choice.Click += (_, _) => ApplyLegEdit(builder, row, leg => ApplyAlternative(leg, alternative));
            item.Items.Add(choice);
        }
        // An empty submenu is disabled. It still shows its tooltip, because disabled items hide
        // tooltips unless ShowOnDisabled is set.
        if (item.Items.Count == 0)
        {
            item.IsEnabled = false;
            item.ToolTip = StringTable.StringEntry1006();
            ToolTipService.SetShowOnDisabled(item, true);
        }
        return item;
    }

    /// <summary>بازوی کارگاه متناظر با ردیف، اگر هنوز همان نماد و سمت را دارد.</summary>
    internal static OptionWorkspaceLeg? ResolveLeg(OptionStrategyBuilderViewModel builder, OptionBuilderLegRow row)
    {
        IReadOnlyList<OptionWorkspaceLeg> legs = builder.Workspace.Legs;
        if (row.Index < 0 || row.Index >= legs.Count)
            return null;
        OptionWorkspaceLeg leg = legs[row.Index];
        if (!string.Equals(leg.Symbol, row.Leg.Symbol, StringComparison.OrdinalIgnoreCase) || leg.Side != row.Leg.Side)
            return null;
        return leg;
    }

    /// <summary>
    /// make can return null to mean there is nothing to apply. The builder is then not called.
    /// </summary>
    internal static void ApplyLegEdit(OptionStrategyBuilderViewModel builder, OptionBuilderLegRow row, Func<OptionWorkspaceLeg, OptionLegEditorResult?> make)
    {
        OptionWorkspaceLeg? leg = ResolveLeg(builder, row);
        if (leg == null)
            return;
        OptionLegEditorResult? result = make(leg);
        if (result == null)
            return;
        builder.ApplyLegEditor(row.Index, leg, result);
    }

    private static char MapDigit(char c) => c switch
    {
        >= '\u06F0' and <= '\u06F9' => (char)('0' + (c - '\u06F0')),
        >= '\u0660' and <= '\u0669' => (char)('0' + (c - '\u0660')),
        '\u066B' => '.',
        _ => c,
    };

    /// <summary>
    /// Drops spaces, no-break spaces, ASCII commas, the Arabic thousands separator U+066C,
    /// zero-width non-joiners and the pencil glyph. Commas are therefore treated as grouping, so
    /// "۱٬۲۵۰" and "1,250" both become "1250".
    /// </summary>
    private static bool IsSignificantChar(char c) =>
        c is not (' ' or ',' or '\u00A0' or '\u066C' or '\u200C' or '✏');

    private static bool HasStrikeHeader(DataGridColumn column) =>
        object.Equals(column.Header, StringTable.StringEntry195());

    private static bool IsCallAlternative(OptionLegAlternative alternative) =>
        alternative.Kind == StringTable.StringEntry1376();

    private static bool IsPutAlternative(OptionLegAlternative alternative) =>
        alternative.Kind == StringTable.StringEntry1377();

    /// <summary>
    /// These theme brushes are read through their ThemedValue holders. Controls that assign them
    /// keep the brush they got at that time.
    /// </summary>
    private static WpfBrush EditBack => EditBackThemed.Value;

    private static WpfBrush Accent => AccentThemed.Value;

    private static WpfBrush Coral => CoralThemed.Value;

    private static WpfBrush Ink => InkThemed.Value;

    private static WpfBrush HintBack => HintBackThemed.Value;

    /// <summary>
    /// Freezing makes the brush immutable, so one instance can be shared by every cell.
    /// </summary>
    private static WpfBrush Frozen(WpfSolidColorBrush brush)
    {
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Holds the builder view model for each cell created by CellFactory; it is read back by the
    /// cells' Builder properties.
    /// </summary>
    public static readonly DependencyProperty BuilderProperty =
        DependencyProperty.RegisterAttached(StringTable.StringEntry1007(), typeof(OptionStrategyBuilderViewModel), typeof(StrategyBuilderHelpers));

    /// <summary>
    /// Chooses which value a LegCellTextBox edits; Quantity is the default.
    /// </summary>
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.RegisterAttached(StringTable.StringEntry1008(), typeof(OrderField), typeof(StrategyBuilderHelpers), new PropertyMetadata(OrderField.Quantity));

    /// <summary>
    /// A transparent brush, not null, so an idle box keeps its layout and can still be hit by the
    /// mouse without showing a background or border.
    /// </summary>
    private static readonly WpfBrush NoBrush = Frozen(new WpfSolidColorBrush(WpfColors.Transparent));

    private static readonly ThemedValue<WpfBrush> EditBackThemed =
        new ThemedValue<WpfBrush>(() => Frozen(new WpfSolidColorBrush(ThemePalette.Raised)));

    private static readonly ThemedValue<WpfBrush> AccentThemed =
        new ThemedValue<WpfBrush>(() => Frozen(new WpfSolidColorBrush(ThemePalette.Accent)));

    private static readonly ThemedValue<WpfBrush> CoralThemed =
        new ThemedValue<WpfBrush>(() => Frozen(new WpfSolidColorBrush(ThemePalette.Coral)));

    private static readonly ThemedValue<WpfBrush> InkThemed =
        new ThemedValue<WpfBrush>(() => Frozen(new WpfSolidColorBrush(ThemePalette.Text)));

    /// <summary>
    /// Fixed colours for the hint popup background, given to ThemedValue as two factories.
    /// </summary>
    private static readonly ThemedValue<WpfBrush> HintBackThemed = new ThemedValue<WpfBrush>(
        () => Frozen(new WpfSolidColorBrush(WpfColor.FromRgb(74, 31, 34))),
        () => Frozen(new WpfSolidColorBrush(WpfColor.FromRgb(253, 236, 234))));

    /// <summary>
    /// Set on the DataGrid, not on a cell, so it outlives the cell that wrote it. Each grid has one
    /// slot, and the latest SavePending from any cell replaces the earlier one.
    /// </summary>
    public static readonly DependencyProperty PendingProperty =
        DependencyProperty.RegisterAttached(StringTable.StringEntry1009(), typeof(PendingLegEdit), typeof(StrategyBuilderHelpers));

    /// <summary>
    /// A parked edit older than this is not restored.
    /// </summary>
    private static readonly TimeSpan PendingLife = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Only the type matters; an instance in Tag marks a grid as already wired.
    /// </summary>
    private sealed class GridAttachedMarker
    {
    }

    /// <summary>
    /// سلول استرایک با دکمه‌های ▾/▴: هر کلیک استرایک بازو را به استرایک
    /// فهرست‌شدهٔ مجاور می‌برد. کلیک رویداد را مصرف می‌کند تا انتخاب ردیف عوض نشود.
    /// </summary>
    internal sealed partial class LegStepper : DockPanel
    {
        private readonly Button _down;
        private readonly Button _up;
        private readonly TextBlock _text;

        public LegStepper()
        {
            // Fixed left-to-right direction keeps the down button on the left in a right-to-left
            // window.
            FlowDirection = FlowDirection.LeftToRight;
            LastChildFill = true;
            Margin = new Thickness(2, 0, 2, 0);
            _down = Spin(StringTable.StringEntry750(), StringTable.StringEntry1359(), direction: -1);
            _up = Spin(StringTable.StringEntry751(), StringTable.StringEntry1360(), direction: 1);
            DockPanel.SetDock(_down, Dock.Left);
            DockPanel.SetDock(_up, Dock.Right);
            _text = new TextBlock
            {
                Foreground = Ink,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Typography.SetNumeralAlignment(_text, FontNumeralAlignment.Tabular);
            Children.Add(_down);
            Children.Add(_up);
            Children.Add(_text);
            AutomationProperties.SetAutomationId(this, StringTable.StringEntry1361());
            // Strike text and button states are recomputed only when the row changes.
            DataContextChanged += delegate { Refresh(); };
        }

        private OptionStrategyBuilderViewModel? Builder
            => GetValue(BuilderProperty) as OptionStrategyBuilderViewModel;

        internal Button Down => _down;
        internal Button Up => _up;

        /// <summary>Shows the row's strike; each button is enabled only when a listed strike lies its way.</summary>
        private void Refresh()
        {
            var builder = Builder;
            if (DataContext is not OptionBuilderLegRow row)
            {
                _text.Text = string.Empty;
                return;
            }
            _text.Text = row.StrikeText;
            // When the leg cannot move, the && short-circuits before builder! is used. Both
            // buttons are then disabled.
            bool movable = builder != null && builder.CanDragLeg(row.Index);
            _down.IsEnabled = movable && OptionPayoffRail.FindNearestStrike(builder!.ListedStrikes(row.Index), row.Leg.Strike, -1) is not null;
            _up.IsEnabled = movable && OptionPayoffRail.FindNearestStrike(builder!.ListedStrikes(row.Index), row.Leg.Strike, 1) is not null;
        }

        private Button Spin(string text, string tip, int direction)
        {
            // The button cannot take focus, so a click leaves keyboard focus where it is.
            var button = new Button
            {
                Content = text,
                ToolTip = tip,
                Width = 20,
                Height = 20,
                Padding = new Thickness(0, -2, 0, 0),
                FontSize = 13,
                Focusable = false,
                VerticalAlignment = VerticalAlignment.Center,
            };
            AutomationProperties.SetName(button, tip);
            button.Click += delegate (object sender, RoutedEventArgs e)
            {
                // Handling the click stops it bubbling, which keeps the grid's row selection from
                // changing.
                e.Handled = true;
                var builder = Builder;
                if (builder != null && DataContext is OptionBuilderLegRow row)
                    DragLeg(builder, row, direction);
            };
            return button;
        }
    }

    /// <summary>ویرایش نیمه‌کاره‌ای که روی جدول نگه داشته می‌شود تا پس از بازسازی سلول برگردد.</summary>
    internal sealed record PendingLegEdit(
        LegCellTextBox Owner,
        int Index,
        string Symbol,
        int Side,
        OrderField Kind,
        string Text,
        int Caret,
        string StartText,
        string? Hint,
        DateTime SavedAtUtc);

    /// <summary>جعبهٔ سلول حجم یا ورود: با یک کلیک ویرایش، Enter تأیید و Esc انصراف.</summary>
    internal sealed class LegCellTextBox : TextBox
    {
        /// <summary>
        /// _editing is true between BeginEdit and EndEdit. _grid caches the parent grid. _restoring
        /// mutes SavePending while a parked edit is copied in. _startText holds the value shown
        /// when editing began.
        /// </summary>
        private readonly Popup _hint;
        private readonly TextBlock _hintText;
        private bool _editing;
        private DataGrid? _grid;
        private bool _restoring;
        private string _startText = string.Empty;

        public LegCellTextBox()
        {
            Style = null;
            Background = NoBrush;
            BorderBrush = NoBrush;
            BorderThickness = new Thickness(1);
            Foreground = Ink;
            CaretBrush = Ink;
            Padding = new Thickness(2, 0, 2, 0);
            Margin = new Thickness(2, 1, 2, 1);
            FlowDirection = FlowDirection.LeftToRight;
            TextAlignment = TextAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Cursor = WpfCursors.IBeam;
            System.Windows.Documents.Typography.SetNumeralAlignment(this, FontNumeralAlignment.Tabular);
            SetResourceReference(FontFamilyProperty, StringTable.StringEntry729());
            AutomationProperties.SetAutomationId(this, StringTable.StringEntry1368());

            _hintText = new TextBlock { Foreground = Ink, FontSize = 12, TextWrapping = TextWrapping.Wrap, MaxWidth = 260 };
            _hintText.SetResourceReference(TextBlock.FontFamilyProperty, StringTable.StringEntry729());
            // StaysOpen keeps the popup open until code closes it in ShowValue, OnTextChanged or
            // OnUnloaded.
            _hint = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                AllowsTransparency = true,
                StaysOpen = true,
                Focusable = false,
                Child = new Border
                {
                    Background = HintBack,
                    BorderBrush = Coral,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 4, 8, 4),
                    FlowDirection = FlowDirection.RightToLeft,
                    Child = _hintText,
                },
            };

            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private OrderField Kind => (OrderField)GetValue(KindProperty);

        private OptionStrategyBuilderViewModel? Builder => GetValue(BuilderProperty) as OptionStrategyBuilderViewModel;

        private OptionBuilderLegRow? Row => DataContext as OptionBuilderLegRow;

        public bool IsEditing => _editing;

        public string HintText => _hint.IsOpen ? _hintText.Text : string.Empty;

        /// <summary>
        /// Returns the box to display mode and closes any hint. Builder rows stay editable;
        /// OptionLegRow cells are read-only; anything else is blank and read-only.
        /// </summary>
        private void ShowValue()
        {
            _editing = false;
            _hint.IsOpen = false;
            BorderBrush = NoBrush;
            Background = NoBrush;
            switch (DataContext)
            {
                case OptionBuilderLegRow row:
                    IsReadOnly = false;
                    Focusable = true;
                    Text = Kind == OrderField.Quantity ? row.QuantityText : row.EntryText;
                    ToolTip = string.Concat(
                        Kind == OrderField.Entry ? string.Concat(row.EntrySourceText, StringTable.StringEntry1369()) : string.Empty,
                        StringTable.StringEntry1370(),
                        Kind == OrderField.Entry ? StringTable.StringEntry1371() : string.Empty);
                    break;
                case OptionLegRow legRow:
                    IsReadOnly = true;
                    Focusable = false;
                    Text = Kind == OrderField.Quantity ? legRow.QuantityText : legRow.EntryText;
                    ToolTip = Kind == OrderField.Entry ? legRow.EntrySourceText : null;
                    break;
                default:
                    IsReadOnly = true;
                    Focusable = false;
                    Text = string.Empty;
                    ToolTip = null;
                    break;
            }
            Cursor = IsReadOnly ? WpfCursors.Arrow : WpfCursors.IBeam;
        }

        /// <summary>
        /// Edit mode starts from the leg's raw value, not the row's display text. For entry that is
        /// the custom price, else the effective entry, else blank. Selecting all lets the first
        /// keystroke replace it. Saving at once lets a recreated cell resume even before typing.
        /// </summary>
        public void BeginEdit()
        {
            OptionBuilderLegRow? row = Row;
            if (row == null || _editing)
                return;
            _editing = true;
            _startText = LegValueText(row.Leg, Kind);
            Text = _startText;
            Background = EditBack;
            BorderBrush = Accent;
            SelectAll();
            SavePending();
        }

        /// <summary>
        /// Validates against the live leg when ResolveLeg finds one, else against the row's own
        /// copy. On a hint, the box stays in edit mode with the text selected. Otherwise it returns
        /// true, including when nothing changed.
        /// </summary>
        public bool TryCommitEdit()
        {
            if (Row is not { } row || Builder is not { } builder || !_editing)
                return false;

            LegEditOutcome outcome = ValidateLegEdit(ResolveLeg(builder, row) ?? row.Leg, Kind, Text, _startText);
            if (outcome.Hint is { } hint)
            {
                ShowHint(hint);
                SelectAll();
                SavePending();
                return false;
            }

            // Kind, text and start text are copied before EndEdit, because ShowValue there resets
            // Text.
            OrderField kind = Kind;
            string text = Text;
            string start = _startText;
            EndEdit();
            if (outcome.Result != null)
                Dispatcher.BeginInvoke(
                    new Action(() => ApplyLegEdit(builder, row, leg => ValidateLegEdit(leg, kind, text, start).Result)),
                    DispatcherPriority.Input);
            return true;
        }

        public void FinishEditing() => EndEdit();

        private void ShowHint(string hint)
        {
            _hintText.Text = hint;
            _hint.IsOpen = true;
            BorderBrush = Coral;
        }

        /// <summary>
        /// Focus moves to the grid because a box that keeps focus would get no new
        /// GotKeyboardFocus. A later click would then not begin an edit. _editing is already false
        /// by then, so OnLostKeyboardFocus does nothing.
        /// </summary>
        private void EndEdit()
        {
            ClearPending();
            ShowValue();
            if (IsKeyboardFocusWithin)
                FindGrid()?.Focus();
        }

        /// <summary>
        /// Stores the owner, leg identity, text, caret, start text, any open hint and a UTC
        /// timestamp. Nothing is stored outside edit mode, during a restore, or without a row or
        /// grid.
        /// </summary>
        private void SavePending()
        {
            if (!_editing || _restoring || Row is not { } row || (_grid ??= FindGrid()) is not { } grid)
                return;
            grid.SetValue(PendingProperty, new PendingLegEdit(
                this, row.Index, row.Leg.Symbol, (int)row.Leg.Side, Kind, Text, CaretIndex, _startText,
                _hint.IsOpen ? _hintText.Text : null, DateTime.UtcNow));
        }

        private void ClearPending()
        {
            // Clears the slot only when this box owns it, so ending one cell's edit never discards
            // another cell's parked edit.
            DataGrid? grid = _grid ??= FindGrid();
            if (grid?.GetValue(PendingProperty) is PendingLegEdit pending && ReferenceEquals(pending.Owner, this))
                grid.ClearValue(PendingProperty);
        }

        private bool TryRestorePending()
        {
            if (_editing || Row is not { } row || (_grid ??= FindGrid()) is not { } grid)
                return false;
            // Restores only an edit parked by a different box whose owner is no longer loaded in a
            // presentation source. The edit must also be younger than PendingLife.
            if (grid.GetValue(PendingProperty) is not PendingLegEdit pending || ReferenceEquals(pending.Owner, this))
                return false;
            if (pending.Owner.IsConnected || DateTime.UtcNow - pending.SavedAtUtc > PendingLife)
                return false;
            if (pending.Index != row.Index || pending.Kind != Kind || pending.Side != (int)row.Leg.Side
                || !string.Equals(pending.Symbol, row.Leg.Symbol, StringComparison.OrdinalIgnoreCase))
                return false;

            // _restoring keeps OnTextChanged and OnSelectionChanged from saving half-copied state
            // while Text and CaretIndex are set.
            _restoring = true;
            try
            {
                _editing = true;
                _startText = pending.StartText;
                Text = pending.Text;
                // Caps the saved caret at the text length.
                CaretIndex = Math.Min(pending.Caret, Text.Length);
                Background = EditBack;
                BorderBrush = Accent;
                if (pending.Hint is { } hint)
                    ShowHint(hint);
            }
            finally
            {
                _restoring = false;
            }
            // Saving again makes this box the owner. Focus then triggers OnGotKeyboardFocus, where
            // BeginEdit returns early because _editing is already true.
            SavePending();
            Focus();
            return true;
        }

        /// <summary>
        /// A box counts as connected when it is loaded and belongs to a presentation source. A
        /// parked edit is restored only after its owner is no longer connected.
        /// </summary>
        internal bool IsConnected => PresentationSource.FromVisual(this) != null && IsLoaded;

        private DataGrid? FindGrid()
        {
            for (DependencyObject? node = this; node != null; node = WpfVisualTreeHelper.GetParent(node))
            {
                if (node is DataGrid grid)
                    return grid;
            }
            return null;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The first click on an editable box only gives focus, which starts the edit with all
            // text selected. Handling it stops the click from placing the caret and clearing that
            // selection. Later clicks go through normally.
            if (!IsReadOnly && !IsKeyboardFocusWithin)
            {
                Focus();
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            BeginEdit();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Losing focus cancels the edit instead of committing it. A disconnected box is
            // skipped so that its parked edit survives for the recreated cell.
            if (!_editing || !IsConnected)
                return;
            ClearPending();
            ShowValue();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!_editing || _restoring)
                return;
            // Typing closes the validation hint and sets the border back to the accent colour.
            if (_hint.IsOpen)
            {
                _hint.IsOpen = false;
                BorderBrush = Accent;
            }
            SavePending();
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Caret and selection moves are saved so a restore puts the caret where it was.
            if (_editing && !_restoring)
                SavePending();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_editing && e.Key == Key.Enter)
            {
                // Enter is handled even when the commit fails, so the grid does not also act on
                // the key.
                TryCommitEdit();
                e.Handled = true;
                return;
            }
            if (_editing && e.Key == Key.Escape)
            {
                // Escape drops the typed text without validating it.
                FinishEditing();
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While editing, a new row object does not replace the typed text.
            if (_editing)
                return;
            ShowValue();
            // Restoring waits until Loaded priority, after the recycled cell has finished layout
            // under its new row.
            Dispatcher.BeginInvoke(new Func<bool>(TryRestorePending), DispatcherPriority.Loaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _grid = FindGrid();
            if (!_editing)
                ShowValue();
            // If the first attempt fails, for example because the previous owner still counts as
            // connected, one more attempt is queued.
            if (!TryRestorePending())
                Dispatcher.BeginInvoke(new Func<bool>(TryRestorePending), DispatcherPriority.Loaded);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The popup stays open even when its target leaves the tree, so it is closed
            // explicitly.
            _hint.IsOpen = false;
        }
    }

    /// <summary>دکمهٔ ⋯ ردیف که منوی عملیات بازو را باز می‌کند.</summary>
    internal sealed class ContextMenuButton : Button
    {
        public ContextMenuButton()
        {
            Content = StringTable.StringEntry1372();
            Padding = new Thickness(6, 0, 6, 0);
            Margin = new Thickness(2, 1, 2, 1);
            MinHeight = 0;
            FontSize = 14;
            Background = NoBrush;
            BorderBrush = NoBrush;
            Foreground = Ink;
            Cursor = WpfCursors.Hand;
            // The button cannot take focus, so opening the menu does not pull focus out of an
            // editing cell.
            Focusable = false;
            ToolTip = StringTable.StringEntry1373();
            AutomationProperties.SetAutomationId(this, StringTable.StringEntry1374());
            AutomationProperties.SetName(this, StringTable.StringEntry1375());
            DataContextChanged += OnDataContextChanged;
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (DataContext is not OptionBuilderLegRow row
                || GetValue(BuilderProperty) is not OptionStrategyBuilderViewModel builder)
                return;
            // The menu is built for the row at click time and opens below the button.
            ContextMenu menu = BuildLegContextMenu(builder, row);
            menu.PlacementTarget = this;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The button shows only on builder rows; other rows collapse it.
            Visibility = DataContext is OptionBuilderLegRow ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
