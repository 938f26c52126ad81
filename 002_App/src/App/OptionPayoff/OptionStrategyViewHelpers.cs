/*
 * Reworks an already-built strategy view by walking its visual tree, finding controls by their
 * bound source, binding path, header text or tag, and then inserting, rebinding or hiding them.
 * BindStrategyView is the entry point and runs the install steps in a fixed order. Several steps
 * check for a marker tag, a sentinel converter or an existing column, so binding the same view
 * again does not add controls twice. Direction and search filtering share the static Direction and
 * Query properties, and ApplyFilter rebuilds the Filter predicate of the default collection view
 * over the builder's strategy list from both. Handlers hooked to the builder, the returns model
 * and the figures model run their work on the view's dispatcher.
 */
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using Localization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.OptionPayoff;

/// <summary>
/// Display polish for <see cref="OptionStrategyView"/>: strategy grouping, direction and search
/// filters, the leg table's extra columns and rows, the returns card and the matrix entry.
/// </summary>
internal static class OptionStrategyViewHelpers
{
    public const double NarrowWidth = 1150d;

    public const string TheoreticalHeader = "بلک‌شولز";

    public const string MatrixButtonText = "▦ ماتریس سود و زیان";

    public const string MatrixTip = "سود و زیان تخمینی همین استراتژی در یک جدول: هر ردیف یک قیمت فرضی سهم پایه، هر ستون یک روز از امروز تا سررسید. در پنجرهٔ جدا، با راهنمای خواندن آن. تا ساختار پایه نداشته باشد خاموش است.";

    public const string PrimaryStyle = "LabPrimaryButton";

    /// <summary>
    /// Returns the kind's title, trimmed by HelpBuilder.TrimTitle, together with its numeric order.
    /// The title becomes the group key through StrategyTitleConverter and the order drives
    /// StrategyOrderComparer, so strategies of the same kind share one group.
    /// </summary>
    public static (string, int) GetTitleAndOrder(OptionStrategyDefinition definition)
    {
        var (title, order) = HelpBuilder.DescribeKind(definition.Kind);
        return (HelpBuilder.TrimTitle(title), order);
    }

    /// <summary>
    /// Maps the classifier's trend onto one of three localized labels, and anything other than Up
    /// or Down gets the third label. ApplyFilter compares this string by value with Direction, so
    /// the radio choices in InstallDirectionFilter must carry these same three entries.
    /// </summary>
    public static string GetDirectionLabel(OptionStrategyDefinition definition) =>
        StrategyClassifier.ClassifyStrategy(definition) switch
        {
            TrendDirection.Up => StringTable.StringEntry1015(),
            TrendDirection.Down => StringTable.StringEntry1016(),
            _ => StringTable.StringEntry1022(),
        };

    public static IEnumerable<OptionStrategyKind> TableKinds => HelpBuilder.TableKinds;

    /// <summary>
    /// Order matters here. The price column is inserted before StyleLegGrids hides columns.
    /// InstallStockRows replaces the leg grid's ItemsSource, so later identity lookups against
    /// builder.LegRows no longer match that grid. Optional parts are skipped when their argument is
    /// null, and a missing unit falls back to an empty string.
    /// </summary>
    public static void BindStrategyView(OptionStrategyView view, OptionStrategyBuilderViewModel builder, OptionChainFiguresModel lens, Action? openMatrix = null,
        Func<string>? unit = null, StrategyRowsController? rows = null, ReturnsModel? returns = null, OptionMarginCard? marginCard = null,
        DeskSettings? settings = null)
    {
        marginCard?.AttachCard(view);
        InstallLegPriceColumn(view, lens);
        if (openMatrix is not null)
            InstallMatrixEntry(view, openMatrix);
        InstallStockRows(view, builder, unit ?? (static () => string.Empty));

        // The strike menu is skipped when the slots control's Tag already holds a
        // StrategyRowsController.
        var strikeSlots = Descendants<ItemsControl>(view).FirstOrDefault(items => ReferenceEquals(items.ItemsSource, builder.StrikeSlots));
        if (strikeSlots is not null && strikeSlots.Tag is not StrategyRowsController)
            StrikeMenu.Install(strikeSlots, builder, lens);

        if (rows is not null)
        {
            var slots = Descendants<ItemsControl>(view).FirstOrDefault(items => ReferenceEquals(items.ItemsSource, builder.StrikeSlots));
            if (slots is not null && slots.Tag is not StrategyRowsController)
            {
                rows.ApplyItemsTemplate(slots);
                // Deferred to Loaded priority so it runs after the new item template has generated
                // its elements; it is also applied synchronously further down.
                view.Dispatcher.BeginInvoke(() => SpacingAdjuster.Apply(view), DispatcherPriority.Loaded);
            }
        }

        if (returns is not null)
            InstallReturnsCard(view, builder, returns, unit ?? (static () => string.Empty));

        HidePricingChoice(view, builder);

        // Centers every text column whose header matches the leg header entry. The reference check
        // avoids reassigning the shared sealed style.
        foreach (var grid in Descendants<DataGrid>(view))
        {
            foreach (var column in grid.Columns.OfType<DataGridTextColumn>())
            {
                if (column.Header is string header && header == StringTable.StringEntry1286() && column.ElementStyle != Centered)
                    column.ElementStyle = Centered;
            }
        }

        StyleLegGrids(view);
        StrategyBuilderHelpers.AttachLegGrid(view, builder);
        SpacingAdjuster.Apply(view);
        ChartLayout.RebuildLegendRows(view);

        // The list is found by identity with FilteredStrategies. If it is absent, or a menu
        // already exists for this view, the remaining list wiring is skipped, which keeps filters
        // and handlers from being attached twice.
        var list = Descendants<ListBox>(view).FirstOrDefault(box => ReferenceEquals(box.ItemsSource, builder.FilteredStrategies));
        if (list is null || OptionStrategyMenu.FindByView(view) is not null)
            return;

        BindSelectionToFilter(list, builder);
        if (CollectionViewSource.GetDefaultView(builder.FilteredStrategies) is ListCollectionView strategies)
            ConfigureSorting(strategies);
        InstallDirectionFilter(list, builder);
        InstallStrategySearch(view, builder, list);
        OptionStrategyMenu.GetOrCreate(view, builder, list, settings);
    }

    /// <summary>
    /// Any existing group description counts as already configured, so a view grouped elsewhere is
    /// left untouched. CustomSort orders by kind order. The group description has a null property
    /// path, so the whole item reaches StrategyTitleConverter and groups are keyed by trimmed
    /// title.
    /// </summary>
    public static void ConfigureSorting(ListCollectionView strategies)
    {
        if (strategies.GroupDescriptions.Count > 0)
            return;

        strategies.CustomSort = new StrategyOrderComparer();
        strategies.GroupDescriptions.Add(new PropertyGroupDescription(null, new StrategyTitleConverter()));
    }

    /// <summary>
    /// Replaces the SelectedItem binding with a two-way binding on the same path through
    /// PassThroughConverter. That converter doubles as a marker, so a second call returns early,
    /// and a selector with no SelectedItem binding is left as is. Because ConvertBack turns a null
    /// selection into Binding.DoNothing, the view model keeps its selection when filtering drops
    /// the selected item.
    /// </summary>
    public static void BindSelectionToFilter(Selector selector, OptionStrategyBuilderViewModel builder)
    {
        var property = Selector.SelectedItemProperty;
        var binding = BindingOperations.GetBinding(selector, property);
        if (binding is null || binding.Converter is PassThroughConverter)
            return;

        selector.SetBinding(property, new Binding(binding.Path.Path) { Mode = BindingMode.TwoWay, Converter = PassThroughConverter.Instance });

        INotifyCollectionChanged? strategies = CollectionViewSource.GetDefaultView(builder.FilteredStrategies);
        if (strategies is not null)
        {
            // After each change of the filtered view, such as a filter refresh, the target is
            // re-read at DataBind priority. The list then shows the view model's selection again
            // once that item is visible.
            strategies.CollectionChanged += (_, _) => selector.Dispatcher.BeginInvoke(
                () => BindingOperations.GetBindingExpression(selector, property)?.UpdateTarget(),
                DispatcherPriority.DataBind);
        }
    }

    /// <summary>
    /// Static, so it is shared by every view. Null means no direction filter; otherwise it holds
    /// one of the labels from GetDirectionLabel.
    /// </summary>
    public static string? Direction { get; private set; }

    public static void SetDirectionFilter(OptionStrategyBuilderViewModel builder, string? direction)
    {
        Direction = direction;
        ApplyFilter(builder);
    }

    public static void SetQueryFilter(OptionStrategyBuilderViewModel builder, string? query)
    {
        // Null is normalized to empty, so Query itself is never null.
        Query = query ?? string.Empty;
        ApplyFilter(builder);
    }

    /// <summary>
    /// Builds one predicate from both filters. With no direction and no query terms, Filter is set
    /// to null and everything shows. Otherwise an item passes if its label equals Direction (when
    /// one is set), and either the definition contains all query terms or any HelpBuilder row of
    /// the same kind does. Assigning Filter refreshes the view, which raises the CollectionChanged
    /// handled in BindSelectionToFilter.
    /// </summary>
    private static void ApplyFilter(OptionStrategyBuilderViewModel builder)
    {
        if (CollectionViewSource.GetDefaultView(builder.FilteredStrategies) is ListCollectionView strategies)
        {
            // The locals freeze the current values inside the predicate; every later change goes
            // through this method and builds a new one.
            var direction = Direction;
            var terms = OptionSearchHelper.SplitQueryTerms(Query);
            var query = Query;
            strategies.Filter = direction is null && terms.Count == 0
                ? null
                : item => item is OptionStrategyDefinition definition
                    && (direction is null || GetDirectionLabel(definition) == direction)
                    && (OptionSearchHelper.ContainsAllTerms(definition, query)
                        || HelpBuilder.Rows.Any(row => row.Kind == definition.Kind && OptionSearchHelper.ContainsAllTermsInFields(row, query)));
        }

        // The menu for this builder, if any, is refreshed even when no list collection view
        // exists.
        OptionStrategyMenu.FindByBuilder(builder)?.Refresh();
    }

    /// <summary>
    /// Takes over the search box found by its binding path and redirects typing to SetQueryFilter
    /// instead of the view model. Because Query is static, emptying it here also resets the search
    /// seen by any other view.
    /// </summary>
    private static void InstallStrategySearch(OptionStrategyView view, OptionStrategyBuilderViewModel builder, ListBox list)
    {
        var box = Descendants<TextBox>(view).FirstOrDefault(text =>
            BindingOperations.GetBinding(text, TextBox.TextProperty)?.Path.Path == StringTable.StringEntry1378());
        if (box is null)
            return;

        // Cleared first so that writing box.Text below, and later typing, no longer flow into the
        // view model.
        BindingOperations.ClearBinding(box, TextBox.TextProperty);
        builder.SearchText = string.Empty;
        box.Text = string.Empty;
        SetQueryFilter(builder, string.Empty);
        AutomationProperties.SetAutomationId(box, StringTable.StringEntry1287());
        box.ToolTip = StringTable.StringEntry1288();
        box.TextChanged += (_, _) => SetQueryFilter(builder, box.Text);

        if (CollectionViewSource.GetDefaultView(builder.FilteredStrategies) is not ListCollectionView strategies)
            return;

        // The count text is rebound only when it shares a parent with the list. It then reads a
        // property of the filtered collection view, keeping the original StringFormat.
        var count = Descendants<TextBlock>(view).FirstOrDefault(block =>
            BindingOperations.GetBinding(block, TextBlock.TextProperty)?.Path.Path == StringTable.StringEntry1379());
        if (count is null || VisualTreeHelper.GetParent(count) != VisualTreeHelper.GetParent(list))
            return;

        // Not null here, since the lookup above matched on this binding's path.
        var binding = BindingOperations.GetBinding(count, TextBlock.TextProperty);
        count.SetBinding(TextBlock.TextProperty, new Binding(StringTable.StringEntry1289())
        {
            Source = strategies,
            Mode = BindingMode.OneWay,
            StringFormat = binding.StringFormat,
        });
    }

    /// <summary>
    /// Inserts an auto-height row at the list's row index in its parent Grid and shifts each child
    /// at or below that row down by one. For example, with the list in row 2, the list and anything
    /// in rows 2 and up move to 3 and higher, and the filter panel takes row 2. A WrapPanel tagged
    /// with FilterTag marks a grid that has already been handled.
    /// </summary>
    private static void InstallDirectionFilter(ListBox list, OptionStrategyBuilderViewModel builder)
    {
        if (VisualTreeHelper.GetParent(list) is not Grid host || host.Children.OfType<WrapPanel>().Any(panel => panel.Tag == FilterTag))
            return;

        var row = Grid.GetRow(list);
        host.RowDefinitions.Insert(row, new RowDefinition { Height = GridLength.Auto });
        foreach (UIElement child in host.Children)
        {
            if (Grid.GetRow(child) >= row)
                Grid.SetRow(child, Grid.GetRow(child) + 1);
        }

        WrapPanel filter = new() { Tag = FilterTag, Margin = new Thickness(0, 0, 0, 8) };
        AutomationProperties.SetAutomationId(filter, StringTable.StringEntry1290());

        (string Label, string? Direction)[] choices =
        [
            (StringTable.StringEntry1291(), null),
            (StringTable.StringEntry1292(), StringTable.StringEntry1015()),
            (StringTable.StringEntry1293(), StringTable.StringEntry1016()),
            (StringTable.StringEntry1294(), StringTable.StringEntry1022()),
        ];
        // The first choice has a null direction and starts checked, matching the
        // SetDirectionFilter(null) call at the end.
        foreach (var (label, direction) in choices)
        {
            RadioButton radio = new()
            {
                Content = label,
                GroupName = StringTable.StringEntry1295(),
                IsChecked = direction is null,
                Margin = new Thickness(0, 0, 8, 4),
                Cursor = Cursors.Hand,
            };
            radio.SetResourceReference(FrameworkElement.StyleProperty, StringTable.StringEntry1296());
            // Only Checked is handled: in a radio group a new choice is always reported by its own
            // Checked event.
            radio.Checked += (_, _) => SetDirectionFilter(builder, direction);
            filter.Children.Add(radio);
        }

        Grid.SetRow(filter, row);
        host.Children.Add(filter);
        // Resets the static direction, so installing on a new view also clears a direction chosen
        // in another view.
        SetDirectionFilter(builder, null);
    }

    /// <summary>
    /// Collapses each button whose text contains the entry and inserts a matrix button right after
    /// it. A parent panel that already holds a LabMatrixTag button gets none, and the inserted
    /// buttons are skipped by their Tag. ToList materializes the lazy tree walk before the loop
    /// inserts buttons into that tree.
    /// </summary>
    private static void InstallMatrixEntry(OptionStrategyView view, Action openMatrix)
    {
        foreach (var button in Descendants<Button>(view).ToList())
        {
            if (button.Content is not string content || !content.Contains(StringTable.StringEntry1297(), StringComparison.Ordinal) || button.Tag == LabMatrixTag)
                continue;

            button.Visibility = Visibility.Collapsed;
            if (VisualTreeHelper.GetParent(button) is not Panel panel || panel.Children.OfType<Button>().Any(other => other.Tag == LabMatrixTag))
                continue;

            Button entry = new()
            {
                Content = StringTable.StringEntry1298(),
                Tag = LabMatrixTag,
                Margin = new Thickness(0),
                ToolTip = StringTable.StringEntry1299(),
            };
            entry.SetResourceReference(FrameworkElement.StyleProperty, StringTable.StringEntry093());
            AutomationProperties.SetAutomationId(entry, StringTable.StringEntry1300());
            AutomationProperties.SetName(entry, StringTable.StringEntry1301());
            // The enabled state comes from a path on the inherited DataContext, not from the
            // action.
            entry.SetBinding(UIElement.IsEnabledProperty, new Binding(StringTable.StringEntry1302()));
            entry.Click += (_, _) => openMatrix();
            panel.Children.Insert(panel.Children.IndexOf(button) + 1, entry);
            panel.Margin = new Thickness(16, 0, 0, 0);
        }
    }

    /// <summary>
    /// Places a card two children after the first TextBlock whose text equals either summary title,
    /// clamped to the panel's end. For example, a title at index 3 in a panel of 4 children gives
    /// min(5, 4) = 4, the end. A Border tagged ReturnsTag marks a panel that has already been
    /// handled.
    /// </summary>
    private static void InstallReturnsCard(OptionStrategyView view, OptionStrategyBuilderViewModel builder, ReturnsModel returns, Func<string> unit)
    {
        var title = Descendants<TextBlock>(view).FirstOrDefault(block => SummaryTitles.Contains(block.Text));
        if (title is null || VisualTreeHelper.GetParent(title) is not StackPanel panel || panel.Children.OfType<Border>().Any(border => border.Tag == ReturnsTag))
            return;

        TextBlock text = new() { TextWrapping = TextWrapping.Wrap, FontSize = 12, FontWeight = FontWeights.SemiBold };
        text.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry072());
        AutomationProperties.SetAutomationId(text, StringTable.StringEntry1303());

        Border card = new()
        {
            Tag = ReturnsTag,
            Child = text,
            CornerRadius = new CornerRadius(5),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 8, 0, 8),
            ToolTip = StringTable.StringEntry1304(),
        };
        card.SetResourceReference(Border.BackgroundProperty, StringTable.StringEntry068());
        card.SetResourceReference(Border.BorderBrushProperty, StringTable.StringEntry071());
        panel.Children.Insert(Math.Min(panel.Children.IndexOf(title) + 2, panel.Children.Count), card);

        // Recomputed from the current workspace, metrics and unit: once now, then after each
        // payoff or returns change, deferred to the view's dispatcher.
        void UpdateText() => text.Text = returns.Describe(builder.Workspace, builder.Metrics, unit());

        builder.PayoffChanged += () => view.Dispatcher.BeginInvoke(new Action(UpdateText));
        returns.Changed += () => view.Dispatcher.BeginInvoke(new Action(UpdateText));
        UpdateText();
    }

    /// <summary>
    /// Frozen when created, so the one brush can be shared by every grid and read from any thread.
    /// </summary>
    private static SolidColorBrush LegsInk => LegsInkThemed.Value;

    private static SolidColorBrush CreateLegsInk()
    {
        SolidColorBrush brush = new(ThemePalette.Text);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// For each grid that has the leg header, sets the foreground, renames one header, and then
    /// collapses columns listed in LegsHidden. The hidden check reads the header after renaming, so
    /// the new name is what gets compared.
    /// </summary>
    private static void StyleLegGrids(OptionStrategyView view)
    {
        foreach (var grid in Descendants<DataGrid>(view).Where(grid =>
                     grid.Columns.Any(column => column.Header is string header && header == StringTable.StringEntry1286())))
        {
            grid.Foreground = LegsInk;
            foreach (var column in grid.Columns)
            {
                if (column.Header is string header && header == StringTable.StringEntry1305())
                    column.Header = StringTable.StringEntry1306();

                if (column.Header is string shown && LegsHidden.Contains(shown))
                    column.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Forces the builder's Pricing to its default. It then collapses the whole parent panel of
    /// each radio bound to the matching path, so this view offers no other pricing mode.
    /// </summary>
    private static void HidePricingChoice(OptionStrategyView view, OptionStrategyBuilderViewModel builder)
    {
        builder.Pricing = default;
        foreach (var radio in Descendants<RadioButton>(view))
        {
            if (BindingOperations.GetBinding(radio, ToggleButton.IsCheckedProperty)?.Path.Path == StringTable.StringEntry1307() &&
                VisualTreeHelper.GetParent(radio) is Panel panel)
            {
                panel.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Wraps the leg grid's source in a CompositeCollection: the builder's legs first, then a local
    /// collection holding the stock row.
    /// </summary>
    private static void InstallStockRows(OptionStrategyView view, OptionStrategyBuilderViewModel builder, Func<string> unit)
    {
        var grid = Descendants<DataGrid>(view).FirstOrDefault(candidate => ReferenceEquals(candidate.ItemsSource, builder.LegRows));
        if (grid is null)
            return;

        ObservableCollection<OptionLegRow> stockRows = [];
        grid.ItemsSource = new CompositeCollection
        {
            new CollectionContainer { Collection = builder.LegRows },
            new CollectionContainer { Collection = stockRows },
        };

        // Keeps stockRows at zero or one entry. It is empty when the workspace has no stock or no
        // active legs, and otherwise holds one row for the current stock. A row for the same stock
        // object is left in place; a different stock replaces it, using the unit at that moment.
        void RefreshStockRow()
        {
            var stock = builder.Workspace.Stock;
            if (stock is null || builder.Workspace.ActiveLegs.Count == 0)
            {
                if (stockRows.Count > 0)
                    stockRows.Clear();
                return;
            }

            if (stockRows.Count == 1 && stockRows[0].Stock == stock)
                return;

            stockRows.Clear();
            stockRows.Add(new OptionLegRow(stock, unit()));
        }

        // Invoke is synchronous, so the code raising PayoffChanged waits until the stock row is
        // updated on the grid's thread.
        builder.PayoffChanged += () => grid.Dispatcher.Invoke(RefreshStockRow);
        RefreshStockRow();
    }

    /// <summary>
    /// For each grid that has the leg header and no price column yet, inserts a one-way text column
    /// after the anchor column, or at the end when the anchor is missing. The column takes the
    /// style of the template column, falling back to the anchor's. The header check makes repeated
    /// calls harmless.
    /// </summary>
    private static void InstallLegPriceColumn(OptionStrategyView view, OptionChainFiguresModel lens)
    {
        foreach (var grid in Descendants<DataGrid>(view))
        {
            var columns = grid.Columns.OfType<DataGridTextColumn>().ToList();
            if (!columns.Any(column => column.Header is string header && header == StringTable.StringEntry1286()))
                continue;
            if (columns.Any(column => column.Header is string header && header == StringTable.StringEntry125()))
                continue;

            var anchor = columns.FirstOrDefault(column => column.Header is string header && header == StringTable.StringEntry998());
            var template = columns.FirstOrDefault(column => column.Header is string header && header == StringTable.StringEntry1305());

            DataGridTextColumn price = new()
            {
                Header = StringTable.StringEntry125(),
                Width = 86,
                Binding = new Binding(StringTable.StringEntry552()) { Mode = BindingMode.OneWay, Converter = new LegPriceConverter(lens) },
                ElementStyle = template?.ElementStyle ?? anchor?.ElementStyle,
            };
            grid.Columns.Insert(anchor is null ? grid.Columns.Count : grid.Columns.IndexOf(anchor) + 1, price);

            // Refreshed ensures each grid subscribes to FiguresChanged only once, and the refresh
            // is skipped while the grid is not loaded.
            if (Refreshed.Add(grid))
            {
                lens.FiguresChanged += () => grid.Dispatcher.BeginInvoke(() =>
                {
                    if (grid.IsLoaded)
                        grid.Items.Refresh();
                });
            }
        }
    }

    /// <summary>
    /// Collapsing sets the first two column widths to 0 and MinWidth to 720; expanding restores
    /// 252, 16 and 996. A fourth column, when present, is set to 16 either way. Children in column
    /// 0 are hidden or shown to match, and collapsing also closes this view's strategy menu. A grid
    /// that is not found by name, or has fewer than two columns, is left alone.
    /// </summary>
    public static void SetLegsPanelCollapsed(OptionStrategyView view, bool collapsed)
    {
        if (view.FindName(StringTable.StringEntry1237()) is not Grid grid || grid.ColumnDefinitions.Count < 2)
            return;

        grid.ColumnDefinitions[0].Width = new GridLength(collapsed ? 0 : 252);
        grid.ColumnDefinitions[1].Width = new GridLength(collapsed ? 0 : 16);
        if (grid.ColumnDefinitions.Count > 3)
            grid.ColumnDefinitions[3].Width = new GridLength(16);
        grid.MinWidth = collapsed ? 720 : 996;
        foreach (UIElement child in grid.Children)
        {
            if (Grid.GetColumn(child) == 0)
                child.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        if (collapsed)
            OptionStrategyMenu.FindByView(view)?.Close();
    }

    /// <summary>
    /// Sealed, so the one shared instance cannot change; BindStrategyView checks by reference
    /// whether a column already uses it.
    /// </summary>
    private static Style CreateCenteredStyle()
    {
        Style style = new(typeof(TextBlock));
        style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(4, 0, 4, 0)));
        style.Seal();
        return style;
    }

    /// <summary>
    /// Lazy depth-first, pre-order walk over visual children only. A match's own descendants are
    /// still searched, so nested matches are returned too. Elements not yet in the visual tree are
    /// not found, and callers that change the tree while iterating must materialize the sequence
    /// first.
    /// </summary>
    private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is T match)
                yield return match;

            foreach (var nested in Descendants<T>(child))
                yield return nested;
        }
    }

    /// <summary>
    /// Grids already subscribed to FiguresChanged, so each gets one handler however often
    /// InstallLegPriceColumn runs.
    /// </summary>
    private static readonly HashSet<DataGrid> Refreshed = [];

    /// <summary>
    /// Static and shared like Direction; empty means no text filter.
    /// </summary>
    public static string Query { get; private set; } = string.Empty;

    /// <summary>
    /// Identity-only markers stored in Tag and compared by reference to detect controls this class
    /// added.
    /// </summary>
    private static readonly object FilterTag = new();

    private static readonly object LabMatrixTag = new();

    /// <summary>
    /// Texts of the title blocks that InstallReturnsCard anchors on; either one matches.
    /// </summary>
    private static readonly string[] SummaryTitles =
    [
        StringTable.StringEntry174(),
        StringTable.StringEntry175(),
    ];

    private static readonly object ReturnsTag = new();

    private static readonly ThemedValue<SolidColorBrush> LegsInkThemed = new(CreateLegsInk);

    /// <summary>
    /// Headers collapsed by StyleLegGrids, compared after the header rename.
    /// </summary>
    public static readonly string[] LegsHidden =
    [
        StringTable.StringEntry121(),
        StringTable.StringEntry183(),
        StringTable.StringEntry184(),
        StringTable.StringEntry1308(),
    ];

    /// <summary>
    /// Shared by every centered column.
    /// </summary>
    private static readonly Style Centered = CreateCenteredStyle();

    /// <summary>
    /// Passes values through unchanged, except that a null coming back from the target becomes
    /// Binding.DoNothing. Its type also marks a selector binding that BindSelectionToFilter has
    /// already replaced.
    /// </summary>
    private sealed class PassThroughConverter : IValueConverter
    {
        public static readonly PassThroughConverter Instance = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value ?? Binding.DoNothing;
    }

    /// <summary>
    /// Prices a leg from its strike, expiry and call flag through the figures model and formats the
    /// result with the invariant culture. A value that is not a row, or a missing price, yields the
    /// same placeholder entry. The binding is one-way.
    /// </summary>
    private sealed class LegPriceConverter(OptionChainFiguresModel lens) : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not OptionBuilderLegRow row)
                return StringTable.StringEntry329();

            var leg = row.Leg;
            var price = lens.ComputeTheoreticalPrice(leg.Strike, leg.Expiry, leg.Type == OptionType.Call);
            if (price is not { } figure)
                return StringTable.StringEntry329();

            return figure.ToString(StringTable.StringEntry328(), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Group key: a definition maps to its trimmed title and anything else to an empty string, so
    /// non-definitions fall into one unnamed group.
    /// </summary>
    private sealed class StrategyTitleConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is OptionStrategyDefinition strategy
                ? GetTitleAndOrder(strategy).Item1
                : string.Empty;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Orders definitions by kind order alone; equal orders and pairs that are not definitions
    /// compare as 0. For example, orders 2 and 5 give a negative result, so the first one sorts
    /// ahead.
    /// </summary>
    private sealed class StrategyOrderComparer : System.Collections.IComparer
    {
        public int Compare(object? x, object? y)
        {
            if (x is not OptionStrategyDefinition first || y is not OptionStrategyDefinition second)
                return 0;

            return GetTitleAndOrder(first).Item2.CompareTo(GetTitleAndOrder(second).Item2);
        }
    }
}
