/*
 * Builds and drives a category menu for picking option strategies. The constructor hides the given
 * strategy list, puts one chip button per help category in its grid cell, and floats a collapsed
 * panel on a canvas above a named layer grid. Clicking a chip toggles that category open, and
 * Render fills the panel with row buttons from GetRows. GetRows draws on favorites, a search over
 * all rows, or one category, always narrowed by the shared direction filter. Choosing a row writes
 * the strategy to the builder view model and closes the panel, while star clicks edit the
 * favorites, save them to settings when present and call Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using Geometry = System.Windows.Media.Geometry;
using Path = System.Windows.Shapes.Path;
using WMediaColor = System.Windows.Media.Color;
using WMediaPenLineCap = System.Windows.Media.PenLineCap;
using WMediaPenLineJoin = System.Windows.Media.PenLineJoin;
using WMediaSolidColorBrush = System.Windows.Media.SolidColorBrush;
using WMediaStretch = System.Windows.Media.Stretch;
using System.Globalization;
using App.Core;
using Localization;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;

namespace App.OptionPayoff;

internal sealed partial class OptionStrategyMenu
{
    public const string SearchKey = "search";
    public const double PanelWidth = 452.0;
    public const string NoFavoritesText = "هنوز استراتژی\u200Cای به منتخب\u200Cها اضافه نشده است. در هر دسته، ستارهٔ کنار نام استراتژی را بزنید تا اینجا بیاید.";
    public const string NoMatchText = "استراتژی\u200Cای با این کلمه\u200Cها پیدا نشد.";
    public const string TagLine = "برچسب بازار: ";

    /// <summary>
    /// Weak tables let GetOrCreate reuse one menu per view and let callers holding only the view
    /// model find it; an entry does not keep its key object alive.
    /// </summary>
    private static readonly ConditionalWeakTable<OptionStrategyView, OptionStrategyMenu> ByView = new();
    private static readonly ConditionalWeakTable<OptionStrategyBuilderViewModel, OptionStrategyMenu> ByBuilder = new();
    /// <summary>
    /// Parsed once when the type initializes and shared by every button ButtonRow creates.
    /// </summary>
    private static readonly ControlTemplate FlatTemplate = (ControlTemplate)XamlReader.Parse(StringTable.StringEntry1370());

    public StackPanel Menu { get; }

    public Border Panel { get; }

    public Button CloseButton { get; }

    public string? OpenCategory { get; private set; }

    public bool IsOpen => OpenCategory is not null;

    /// <summary>
    /// Rows last shown by Render; Close resets it to empty.
    /// </summary>
    public IReadOnlyList<HelpSection> VisibleRows { get; private set; } = Array.Empty<HelpSection>();

    public IReadOnlyList<string> Favorites => _favorites;

    private readonly OptionStrategyView _view;
    private readonly OptionStrategyBuilderViewModel _builder;
    private readonly DeskSettings? _settings;
    /// <summary>
    /// Working copy of the favorite keys; ToggleFavorite edits it and writes it back to settings
    /// when there are any.
    /// </summary>
    private readonly List<string> _favorites;
    private readonly Grid _workspace;
    private readonly Canvas _layer;
    /// <summary>
    /// Chip button and count label for each category key, filled by CategoryButton while the
    /// constructor builds the chips, so Refresh and HighlightOpenCategory can update them later.
    /// </summary>
    private readonly Dictionary<string, (Button Button, TextBlock Count)> _items = new(StringComparer.Ordinal);
    private readonly StackPanel _rows;
    private readonly TextBlock _title;
    private readonly TextBlock _english;
    private readonly TextBlock _count;
    private readonly Path _icon;
    private readonly ScrollViewer _body;

    /// <summary>
    /// The category chips take the strategy list's place in its grid; the open category's rows
    /// float over the view on its layer grid.
    /// </summary>
    private OptionStrategyMenu(OptionStrategyView view, OptionStrategyBuilderViewModel builder, System.Windows.Controls.ListBox currentList,
        Grid workspace, Grid layer, DeskSettings? settings)
    {
        _view = view;
        _builder = builder;
        _settings = settings;
        _workspace = workspace;
        _layer = new Canvas();
        // ToList makes a separate list, so favorite edits reach settings only through
        // SetStrategyFavorites; with no settings the list starts empty.
        _favorites = settings?.StrategyFavorites.ToList() ?? [];

        Menu = new StackPanel();
        foreach (var category in HelpBuilder.Categories)
        {
            Menu.Children.Add(CategoryButton(category));
        }
        // The chip stack takes the hidden list's row and column so it appears where the list was.
        System.Windows.Controls.Grid.SetRow(Menu, System.Windows.Controls.Grid.GetRow(currentList));
        System.Windows.Controls.Grid.SetColumn(Menu, System.Windows.Controls.Grid.GetColumn(currentList));
        currentList.Visibility = Visibility.Collapsed;
        workspace.Children.Add(Menu);

        // The header icon, titles and count are placeholders here; Render sets their text and
        // geometry when a category opens.
        _icon = SvgRw(HelpBuilder.StarIcon, StringTable.StringEntry063(), 18.0);
        _title = Tb(14.0, FontWeights.SemiBold, StringTable.StringEntry072());
        _english = Tb(11.0, FontWeights.Normal, StringTable.StringEntry073());
        _english.FlowDirection = FlowDirection.LeftToRight;
        _count = Tb(12.0, FontWeights.SemiBold, StringTable.StringEntry063());
        _count.Margin = new Thickness(8.0, 0.0, 8.0, 0.0);
        // The close button reuses the glyph helper with a simple cross path.
        CloseButton = ButtonRow(SvgRw("M6 6L18 18 M18 6L6 18", StringTable.StringEntry073(), 12.0), null);
        CloseButton.Click += delegate { Close(); };
        var names = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10.0, 0.0, 0.0, 0.0) };
        names.Children.Add(_title);
        names.Children.Add(_english);
        // Dock order matters: the icon docks left, close and then count dock right, and the name
        // stack, added last, fills the remaining space because DockPanel fills with its last child
        // by default.
        var header = new DockPanel { Margin = new Thickness(0.0, 0.0, 0.0, 8.0) };
        DockPanel.SetDock(_icon, Dock.Left);
        DockPanel.SetDock(CloseButton, Dock.Right);
        DockPanel.SetDock(_count, Dock.Right);
        header.Children.Add(_icon);
        header.Children.Add(CloseButton);
        header.Children.Add(_count);
        header.Children.Add(names);
        _rows = new StackPanel();
        // Only the scroller holds the rows, so a long list scrolls under a fixed header once
        // SizeToWorkspace caps the panel's height.
        _body = new ScrollViewer { Content = _rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        var content = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        content.Children.Add(header);
        content.Children.Add(_body);
        // Starts collapsed until Open shows it; with no Canvas.Left or Canvas.Top set it sits at
        // the canvas origin.
        Panel = new Border
        {
            Child = content,
            Width = PanelWidth,
            Padding = new Thickness(10.0),
            CornerRadius = new CornerRadius(6.0),
            BorderThickness = new Thickness(1.0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Visibility = Visibility.Collapsed,
        };
        // Resource references make the panel follow changes to the named theme brushes.
        Panel.SetResourceReference(Border.BackgroundProperty, StringTable.StringEntry070());
        Panel.SetResourceReference(Border.BorderBrushProperty, StringTable.StringEntry071());
        _layer.Children.Add(Panel);
        // A grid with no definitions still has one implicit row and column, hence the floor of 1;
        // spanning them all lets the canvas cover the whole layer, and z-index 50 puts it over
        // siblings with lower z-index.
        System.Windows.Controls.Grid.SetRowSpan(_layer, Math.Max(1, layer.RowDefinitions.Count));
        System.Windows.Controls.Grid.SetColumnSpan(_layer, Math.Max(1, layer.ColumnDefinitions.Count));
        System.Windows.Controls.Panel.SetZIndex(_layer, 50);
        layer.Children.Add(_layer);

        // A strategy chosen elsewhere is highlighted in the open list too.
        builder.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(OptionStrategyBuilderViewModel.SelectedStrategy)) HighlightSelectedStrategy();
        };
        // Fills the chip counts and, if a query is already set, opens the search list at once.
        Refresh();
    }

    public static OptionStrategyMenu? FindByView(OptionStrategyView view) => ByView.TryGetValue(view, out var result) ? result : null;

    public static OptionStrategyMenu? FindByBuilder(OptionStrategyBuilderViewModel builder) =>
        ByBuilder.TryGetValue(builder, out var result) ? result : null;

    /// <summary>
    /// Returns the menu already made for this view, or builds one only when the list's visual
    /// parent is a Grid and the view has the named layer Grid; otherwise it returns null and
    /// changes nothing. The list must already be in the visual tree for GetParent to find its grid.
    /// </summary>
    public static OptionStrategyMenu? GetOrCreate(OptionStrategyView view, OptionStrategyBuilderViewModel builder, System.Windows.Controls.ListBox currentList, DeskSettings? settings)
    {
        if (FindByView(view) is { } existing)
        {
            return existing;
        }

        if (VisualTreeHelper.GetParent(currentList) is not Grid workspace ||
            view.FindName(StringTable.StringEntry1237()) is not Grid layer)
        {
            return null;
        }

        // Both tables point at the same instance, so lookups by view and by view model agree.
        var controller = new OptionStrategyMenu(view, builder, currentList, workspace, layer, settings);
        ByView.AddOrUpdate(view, controller);
        ByBuilder.AddOrUpdate(builder, controller);
        return controller;
    }

    /// <summary>
    /// One key yields the favorite rows, another yields every row containing all terms of the
    /// shared query, and any other key yields that category's rows. Every branch then passes
    /// through the direction filter, and each call returns a new list.
    /// </summary>
    public IReadOnlyList<HelpSection> GetRows(string key)
    {
        IEnumerable<HelpSection> rows = key == StringTable.StringEntry1035()
            ? HelpBuilder.From(_favorites)
            : key == StringTable.StringEntry1238()
                ? HelpBuilder.Rows.Where((HelpSection row) => OptionSearchHelper.ContainsAllTermsInFields(row, OptionStrategyViewHelpers.Query))
                : HelpBuilder.Of(key);
        return rows.Where(MatchesDirectionFilter).ToList();
    }

    /// <summary>
    /// Builds the whole filtered list just to count it, so chip counts match what Render would show
    /// for the same key.
    /// </summary>
    public int CountRows(string key) => GetRows(key).Count;

    /// <summary>
    /// OpenCategory is set before Render, which does nothing while it is null. Opening a different
    /// key replaces the shown rows without closing first.
    /// </summary>
    public void Open(string key)
    {
        OpenCategory = key;
        Panel.Visibility = Visibility.Visible;
        SizeToWorkspace();
        Render();
        HighlightOpenCategory();
    }

    /// <summary>
    /// Clicking the open chip again closes the panel; any other key switches to it.
    /// </summary>
    public void Toggle(string key)
    {
        if (OpenCategory == key)
        {
            Close();
            return;
        }

        Open(key);
    }

    /// <summary>
    /// Row buttons are removed, not hidden, so the next Open rebuilds them; with OpenCategory null
    /// no chip key matches, so every chip loses its highlight.
    /// </summary>
    public void Close()
    {
        OpenCategory = null;
        VisibleRows = Array.Empty<HelpSection>();
        Panel.Visibility = Visibility.Collapsed;
        _rows.Children.Clear();
        HighlightOpenCategory();
    }

    /// <summary>
    /// Prefers the builder's own filtered definition with the same Kind, so the selection is an
    /// item the view model already lists, and falls back to the row's definition when none matches.
    /// Setting SelectedStrategy raises the change the constructor's handler uses for highlighting,
    /// then the panel closes.
    /// </summary>
    public void SelectRow(HelpSection row)
    {
        ArgumentNullException.ThrowIfNull(row, StringTable.StringEntry1239());
        var definition = _builder.FilteredStrategies.FirstOrDefault(candidate =>
            candidate.Kind == row.Kind) ?? row.Definition;
        _builder.SelectedStrategy = definition;
        Close();
    }

    public bool IsFavorite(string key) => _favorites!.Contains(key, StringComparer.Ordinal);

    /// <summary>
    /// Keys HelpBuilder cannot resolve are ignored. Remove returns false when the key is absent, so
    /// the same call adds it at the end, and a key is never held twice.
    /// </summary>
    public void ToggleFavorite(string key)
    {
        if (HelpBuilder.From(key) is null)
        {
            return;
        }

        if (!_favorites.Remove(key))
        {
            _favorites.Add(key);
        }

        // Without settings the change lives only in this menu; Refresh then re-renders an open
        // list so its stars and counts update.
        _settings?.SetStrategyFavorites(_favorites);
        Refresh();
    }

    /// <summary>
    /// Recounts every chip, then lets the shared query drive the panel: a query that splits into at
    /// least one term opens the search list, and a query that does not closes the search list if it
    /// was open. Any other open category is re-rendered so filter and favorite changes show.
    /// </summary>
    public void Refresh()
    {
        foreach (var (key, item) in _items)
        {
            item.Count.Text = CountRows(key).ToString(CultureInfo.InvariantCulture);
        }

        if (OptionStrategyViewHelpers.Query.Length > 0 && OptionSearchHelper.SplitQueryTerms(OptionStrategyViewHelpers.Query).Count > 0)
        {
            Open(StringTable.StringEntry1238());
        }
        else if (OpenCategory == StringTable.StringEntry1238())
        {
            Close();
        }
        else if (IsOpen)
        {
            Render();
        }
    }

    /// <summary>
    /// With no direction chosen every row passes; otherwise the row's direction label must equal it
    /// exactly.
    /// </summary>
    private bool MatchesDirectionFilter(HelpSection row)
    {
        var direction = OptionStrategyViewHelpers.Direction;
        return direction is null || OptionStrategyViewHelpers.GetDirectionLabel(row.Definition) == direction;
    }

    /// <summary>
    /// Skipped before layout, while ActualHeight is 0. Example: a 500-high workspace caps the panel
    /// at 492, while a 120-high one still allows 160.
    /// </summary>
    private void SizeToWorkspace()
    {
        if (_workspace.ActualHeight > 0)
        {
            Panel.MaxHeight = Math.Max(160.0, _workspace.ActualHeight - 8.0);
        }
    }

    /// <summary>
    /// Title, subtitle and icon come from the matching category, falling back to the key itself and
    /// fixed table entries, and the search key has its own. Rows are rebuilt from scratch on every
    /// call.
    /// </summary>
    private void Render()
    {
        if (OpenCategory is not { } key)
        {
            return;
        }

        var isSearch = key == StringTable.StringEntry1238();
        var category = HelpBuilder.Categories.FirstOrDefault(candidate => candidate.Key == key);
        _title.Text = isSearch ? StringTable.StringEntry1240() : category?.Persian ?? key;
        _english.Text = isSearch ? StringTable.StringEntry1241() : category?.English ?? string.Empty;
        _icon.Data = Geometry.Parse(isSearch ? StringTable.StringEntry1243() : category?.Icon ?? StringTable.StringEntry1242());
        var rows = GetRows(key);
        VisibleRows = rows;
        _count.Text = rows.Count.ToString(CultureInfo.InvariantCulture);
        _rows.Children.Clear();
        foreach (var row in rows)
        {
            _rows.Children.Add(RowButton(row, isSearch));
        }

        // With no rows, a wrapped message takes their place, with separate text for the favorites
        // key; it is a TextBlock, so HighlightSelectedStrategy passes over it.
        if (rows.Count == 0)
        {
            var empty = Tb(12.5, FontWeights.Normal, StringTable.StringEntry073());
            empty.Text = key == StringTable.StringEntry1035() ? StringTable.StringEntry1245() : StringTable.StringEntry1244();
            empty.TextWrapping = TextWrapping.Wrap;
            empty.Margin = new Thickness(4.0, 8.0, 4.0, 8.0);
            AutomationProperties.SetAutomationId(empty, StringTable.StringEntry1246());
            _rows.Children.Add(empty);
        }

        // A new list starts at the top rather than at the last list's scroll offset, then the
        // current selection is marked.
        _body.ScrollToTop();
        HighlightSelectedStrategy();
    }

    /// <summary>
    /// The open category's chip takes the resource brush and every other chip goes transparent.
    /// </summary>
    private void HighlightOpenCategory()
    {
        foreach (var (key, item) in _items)
        {
            if (key == OpenCategory)
            {
                item.Button.SetResourceReference(Control.BackgroundProperty, StringTable.StringEntry077());
            }
            else
            {
                item.Button.Background = Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// Rows are matched by Kind against the builder's selection, using the HelpSection that
    /// RowButton stores in each button's Tag.
    /// </summary>
    private void HighlightSelectedStrategy()
    {
        var selected = _builder.SelectedStrategy?.Kind;
        foreach (var button in _rows.Children.OfType<Button>())
        {
            if (button.Tag is HelpSection row && row.Kind == selected)
            {
                button.SetResourceReference(Control.BackgroundProperty, StringTable.StringEntry076());
            }
            else
            {
                button.Background = Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// Lays out icon, names in two languages, count and caret in four columns, with the names
    /// taking the spare width. The count label starts empty and Refresh fills it; assigning into
    /// _items by key means a repeated key keeps only the later chip.
    /// </summary>
    private Button CategoryButton(Category category)
    {
        var icon = SvgRw(category.Icon, StringTable.StringEntry063(), 18.0);
        icon.Margin = new Thickness(0.0, 0.0, 10.0, 0.0);
        var persian = Tb(13.5, FontWeights.SemiBold, StringTable.StringEntry072());
        persian.Text = category.Persian;
        var english = Tb(11.0, FontWeights.Normal, StringTable.StringEntry073());
        english.Text = category.English;
        english.FlowDirection = FlowDirection.LeftToRight;
        english.HorizontalAlignment = HorizontalAlignment.Left;
        var text = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Children.Add(persian);
        text.Children.Add(english);
        var count = Tb(12.0, FontWeights.SemiBold, StringTable.StringEntry063());
        count.VerticalAlignment = VerticalAlignment.Center;
        count.Margin = new Thickness(8.0, 0.0, 6.0, 0.0);
        AutomationProperties.SetAutomationId(count, StringTable.StringEntry1247() + category.Key);
        var caret = SvgRw(StringTable.StringEntry1352(), StringTable.StringEntry073(), 10.0);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        System.Windows.Controls.Grid.SetColumn(text, 1);
        System.Windows.Controls.Grid.SetColumn(count, 2);
        System.Windows.Controls.Grid.SetColumn(caret, 3);
        grid.Children.Add(icon);
        grid.Children.Add(text);
        grid.Children.Add(count);
        grid.Children.Add(caret);
        var button = ButtonRow(grid, category.Persian + StringTable.StringEntry1353() + category.English);
        button.Padding = new Thickness(8.0, 7.0, 8.0, 7.0);
        button.Margin = new Thickness(0.0, 0.0, 0.0, 4.0);
        button.Tag = category;
        AutomationProperties.SetAutomationId(button, StringTable.StringEntry1354() + category.Key);
        AutomationProperties.SetName(button, category.Persian);
        button.Click += delegate { Toggle(category.Key); };
        _items[category.Key] = (button, count);
        return button;
    }

    /// <summary>
    /// Builds one selectable row: a star button at the left, names with optional notes in the
    /// middle, and badges at the right.
    /// </summary>
    private Button RowButton(HelpSection row, bool isSearch)
    {
        var definition = row.Definition;
        var isFavourite = IsFavorite(row.Key);
        // The first category's icon is drawn filled gold for a favorite, and otherwise only
        // outlined with a theme brush.
        var star = SvgRw(HelpBuilder.Categories[0].Icon, isFavourite ? null : StringTable.StringEntry073(), 16.0, isFavourite);
        var starButton = ButtonRow(star, isFavourite ? StringTable.StringEntry1356() : StringTable.StringEntry1355());
        starButton.Padding = new Thickness(4.0);
        starButton.Margin = new Thickness(0.0, 0.0, 6.0, 0.0);
        starButton.VerticalAlignment = VerticalAlignment.Center;
        AutomationProperties.SetAutomationId(starButton, StringTable.StringEntry1357() + row.Key);
        // Marking the click handled stops it bubbling to the enclosing row button, so starring a
        // row does not also select it and close the panel.
        starButton.Click += delegate (object _, RoutedEventArgs eventArgs)
        {
            ToggleFavorite(row.Key);
            eventArgs.Handled = true;
        };
        var text = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        var persian = Tb(13.0, FontWeights.SemiBold, StringTable.StringEntry072());
        persian.Text = row.Persian;
        persian.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(persian, StringTable.StringEntry1358() + row.Key);
        text.Children.Add(persian);
        var english = Tb(11.0, FontWeights.Normal, StringTable.StringEntry073());
        english.Text = row.English;
        english.FlowDirection = FlowDirection.LeftToRight;
        english.HorizontalAlignment = HorizontalAlignment.Left;
        text.Children.Add(english);
        // Search results show the row's category ahead of any note; null parts are dropped so the
        // separator appears only between two present parts.
        if (row.Note is not null || isSearch)
        {
            var notes = Tb(11.0, FontWeights.Normal, StringTable.StringEntry073());
            notes.Text = string.Join(StringTable.StringEntry297(), new string?[]
            {
                isSearch ? StringTable.StringEntry1359() + HelpBuilder.CategoryTitle(row.Category) : null,
                row.Note
            }.Where(value => value is not null));
            notes.TextWrapping = TextWrapping.Wrap;
            text.Children.Add(notes);
        }

        var badges = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8.0, 0.0, 0.0, 0.0)
        };
        // The cached tag text both labels the chip and picks its colour through GetTrendColor.
        var direction = StrategyClassifier.GetCachedTag(definition);
        var meaning = new TextBlock
        {
            Text = direction,
            FontSize = 11.0,
            FontWeight = FontWeights.SemiBold,
            Foreground = Brushes.White
        };
        TextBlockWatcher.MarkWatched(meaning);
        var chip = new Border
        {
            Child = meaning,
            CornerRadius = new CornerRadius(9.0),
            Padding = new Thickness(7.0, 1.0, 7.0, 2.0),
            Background = Solid(direction),
            ToolTip = StringTable.StringEntry1360(),
            VerticalAlignment = VerticalAlignment.Center
        };
        AutomationProperties.SetAutomationId(chip, StringTable.StringEntry1361() + row.Key);
        badges.Children.Add(chip);
        // The extra coral badge appears only for definitions the classifier reports as skewed.
        if (StrategyClassifier.IsSkewed(definition))
        {
            var profit = new TextBlock
            {
                Text = StringTable.StringEntry198(),
                FontSize = 11.0,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(6.0, 0.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center
            };
            profit.Foreground = Solid(ThemePalette.Coral);
            profit.ToolTip = StringTable.StringEntry1362();
            TextBlockWatcher.MarkWatched(profit);
            AutomationProperties.SetAutomationId(profit, StringTable.StringEntry1363() + row.Key);
            badges.Children.Add(profit);
        }

        var explain = Tb(12.0, FontWeights.SemiBold, StringTable.StringEntry063());
        explain.Text = StringTable.StringEntry1364();
        explain.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
        explain.VerticalAlignment = VerticalAlignment.Center;
        explain.Cursor = Cursors.Help;
        explain.ToolTip = new TextBlock
        {
            Text = BuildRowTooltip(row),
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 380.0
        };
        // 60000 ms keeps the long tooltip text up for a minute.
        ToolTipService.SetShowDuration(explain, 60000);
        AutomationProperties.SetAutomationId(explain, StringTable.StringEntry1365() + row.Key);
        badges.Children.Add(explain);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        System.Windows.Controls.Grid.SetColumn(text, 1);
        System.Windows.Controls.Grid.SetColumn(badges, 2);
        grid.Children.Add(starButton);
        grid.Children.Add(text);
        grid.Children.Add(badges);
        // Tag lets HighlightSelectedStrategy map the button back to its row.
        var button = ButtonRow(grid, null);
        button.Tag = row;
        button.Padding = new Thickness(4.0, 6.0, 6.0, 6.0);
        button.Margin = new Thickness(0.0, 0.0, 0.0, 2.0);
        AutomationProperties.SetAutomationId(button, StringTable.StringEntry1366() + row.Key);
        AutomationProperties.SetName(button, row.Persian);
        button.Click += delegate
        {
            SelectRow(row);
        };
        return button;
    }

    /// <summary>
    /// Joins, one per line, the name line, the note when present, the translated structure, the
    /// translated guidance on when to use the strategy, and the tag line.
    /// </summary>
    public static string BuildRowTooltip(HelpSection row)
    {
        var definition = row.Definition;
        var lines = new List<string> { row.Persian + StringTable.StringEntry301() + row.English + StringTable.StringEntry289() };
        if (row.Note is { } note)
        {
            lines.Add(note);
        }

        lines.Add(StringTable.StringEntry1367() + OptionTextLocalizer.Translate(definition.Structure));
        lines.Add(OptionTextLocalizer.Translate(definition.WhenToUse));
        lines.Add(StringTable.StringEntry1368() + StrategyClassifier.GetCachedTag(definition) + StringTable.StringEntry1369());
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// One table value gets its own colour before trend parsing; otherwise Up and Down each map to
    /// a fixed colour and every other result to a neutral one.
    /// </summary>
    public static WMediaColor GetTrendColor(string direction) => direction == StringTable.StringEntry1023()
        ? WMediaColor.FromRgb(106, 75, 176)
        : StrategyClassifier.ParseTrend(direction) switch
        {
            TrendDirection.Up => WMediaColor.FromRgb(46, 125, 79),
            TrendDirection.Down => WMediaColor.FromRgb(161, 58, 53),
            _ => WMediaColor.FromRgb(74, 93, 107)
        };

    private static Brush Solid(string direction) => Solid(GetTrendColor(direction));

    /// <summary>
    /// A frozen brush can no longer change and can be shared freely, which suits these fixed
    /// colours.
    /// </summary>
    private static WMediaSolidColorBrush Solid(WMediaColor color)
    {
        var brush = new WMediaSolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The foreground is a resource reference, so text recolours when the named theme resource
    /// changes; the text itself is left for the caller to set.
    /// </summary>
    private static TextBlock Tb(double size, FontWeight weight, System.String source)
    {
        var text = new TextBlock
        {
            FontSize = size,
            FontWeight = weight
        };
        text.SetResourceReference(TextBlock.ForegroundProperty, source);
        TextBlockWatcher.MarkWatched(text);
        return text;
    }

    /// <summary>
    /// Parses path markup into a fixed-size, uniformly stretched glyph with round joins and caps;
    /// LeftToRight keeps right-to-left layout from mirroring it. Gold paints fill and stroke amber,
    /// with a separate shade in the light theme; otherwise the stroke follows the named resource,
    /// and a null name leaves the path without a stroke.
    /// </summary>
    private static Path SvgRw(string data, System.String? source, double size, bool gold = false)
    {
        var path = new Path
        {
            Data = Geometry.Parse(data),
            Width = size,
            Height = size,
            Stretch = WMediaStretch.Uniform,
            StrokeThickness = 1.4,
            StrokeLineJoin = WMediaPenLineJoin.Round,
            StrokeStartLineCap = WMediaPenLineCap.Round,
            StrokeEndLineCap = WMediaPenLineCap.Round,
            VerticalAlignment = VerticalAlignment.Center,
            FlowDirection = FlowDirection.LeftToRight
        };
        if (gold)
        {
            var color = ThemeManager.IsLight ? WMediaColor.FromRgb(224, 164, 0) : ThemePalette.Amber;
            path.Fill = Solid(color);
            path.Stroke = Solid(color);
        }
        else if (source is not null)
        {
            path.SetResourceReference(Shape.StrokeProperty, source);
        }

        return path;
    }

    /// <summary>
    /// Every button shares the flat template, starts transparent so the highlight methods can set
    /// or clear its background, and cannot take keyboard focus; a null tip leaves it without a
    /// tooltip.
    /// </summary>
    private static Button ButtonRow(object content, string? tip)
    {
        var button = new Button
        {
            Content = content,
            Template = FlatTemplate,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0.0),
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
            Cursor = Cursors.Hand,
            Focusable = false
        };
        if (tip is not null)
        {
            button.ToolTip = tip;
        }

        return button;
    }
}
