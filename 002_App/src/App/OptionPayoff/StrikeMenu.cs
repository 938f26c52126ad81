/*
 * Builds the item template for a list of strike slots and works out the label shown for each
 * strike choice in it. Each row shows the slot's label beside a combo box of its choices, and
 * every choice in that box is drawn by a StrikeLabelPanel that asks the shared menu for a
 * StrikeLabel. When the view model's payoff or the lens's figures change, Changed is raised on the
 * control's dispatcher, and every loaded panel redraws. Install keeps at most one menu per
 * control.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace App.OptionPayoff;

/// <summary>
/// Draws each strike choice's row for the selected strategy: its label and a box to pick the
/// contract with.
/// </summary>
internal sealed class StrikeMenu {
    private readonly OptionStrategyBuilderViewModel _builder;
    private readonly OptionChainFiguresModel _lens;

    /// <summary>
    /// Raised on the rows' dispatcher when the payoff or the chain figures change.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// Wires one list of strike rows, once per control.
    /// </summary>
    public static void Install(ItemsControl strikeRows, OptionStrategyBuilderViewModel viewModel, OptionChainFiguresModel lens) {
        // A new menu is built even when the control is already wired; in that case it is dropped
        // and the existing template stays in place.
        var menu = new StrikeMenu(viewModel, lens);
        if (Installed.TryGetValue(strikeRows, out _)) {
            return;
        }
        Installed.Add(strikeRows, menu);
        // BeginInvoke queues the raise on the control's dispatcher, so panel refreshes touch their
        // elements on the UI thread, after the current work finishes.
        viewModel.PayoffChanged += () => strikeRows.Dispatcher.BeginInvoke(new Action(menu.RaiseChanged));
        lens.FiguresChanged += () => strikeRows.Dispatcher.BeginInvoke(new Action(menu.RaiseChanged));
        strikeRows.ItemTemplate = menu.CreateItemTemplate();
    }

    private StrikeMenu(OptionStrategyBuilderViewModel viewModel, OptionChainFiguresModel lens) {
        _builder = viewModel;
        _lens = lens;
    }

    private void RaiseChanged() => Changed?.Invoke();

    /// <summary>
    /// The single place a strike's rendered value comes from. Returns nothing where no strategy
    /// is selected, or where no strike slot of it holds this choice.
    /// </summary>
    public StrikeLabel? CreateLabel(OptionStrikeChoice choice) {
        OptionStrategyDefinition? strategy = _builder.SelectedStrategy;
        if (strategy is null)
            return null;
        // The slot is the first one whose Choices contains this exact choice.
        var slot = _builder.StrikeSlots.FirstOrDefault(s => s.Choices.Contains(choice));
        if (slot is null)
            return null;
        // The expiry index comes from the first leg on this strike slot, or 0 when no leg uses it.
        // Example: slot 1 with a leg whose ExpirySlot is 2 gives 2; with only two expiry slots, 2
        // < 2 fails and the date is null.
        int expiry = strategy.Legs.FirstOrDefault(leg => leg.StrikeSlot == slot.Index)?.ExpirySlot ?? 0;
        DateOnly? expiryDate = expiry < _builder.ExpirySlots.Count ? _builder.ExpirySlots[expiry].Value : null;
        return _lens.BuildStrategyLegs(strategy, slot.Index, expiryDate, choice.Strike, choice.IsAtm);
    }

    private DataTemplate CreateItemTemplate() {
        var row = new FrameworkElementFactory(typeof(DockPanel));
        row.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 6));
        row.SetValue(DockPanel.LastChildFillProperty, true);

        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new Binding(nameof(OptionStrategyStrikeSlot.Label)));
        label.SetValue(FrameworkElement.WidthProperty, 132.0);
        label.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 8, 0));
        label.SetValue(TextBlock.FontSizeProperty, 11.5);
        label.SetResourceReference(TextBlock.ForegroundProperty, "OptionTextSecondaryBrush");
        label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        label.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
        label.SetValue(DockPanel.DockProperty, Dock.Left);
        row.AppendChild(label);

        var box = new FrameworkElementFactory(typeof(StrikeLabelPanel));
        // Every panel made from this template shares this one menu, and assigning it triggers the
        // panel's first Refresh through the property callback.
        box.SetValue(StrikeLabelPanel.MenuProperty, this);

        var itemTemplate = new DataTemplate { VisualTree = box };
        // Sealing makes the inner template immutable before every combo box created from the row
        // template shares it.
        itemTemplate.Seal();

        var combo = new FrameworkElementFactory(typeof(ComboBox));
        combo.SetValue(Control.FontSizeProperty, 12.0);
        combo.SetValue(FrameworkElement.FlowDirectionProperty, FlowDirection.RightToLeft);
        combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(OptionStrategyStrikeSlot.Choices)));
        // TwoWay writes the user's pick back to the slot's Selected.
        combo.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(OptionStrategyStrikeSlot.Selected)) { Mode = BindingMode.TwoWay });
        combo.SetValue(ItemsControl.ItemTemplateProperty, itemTemplate);
        combo.SetValue(AutomationProperties.AutomationIdProperty, "StrategyStrikeContractComboBox");
        row.AppendChild(combo);

        var template = new DataTemplate { VisualTree = row };
        template.Seal();
        return template;
    }

    /// <summary>
    /// The weak table holds the menu only as long as the control is alive, so wiring does not keep
    /// a discarded list in memory.
    /// </summary>
    private static readonly ConditionalWeakTable<ItemsControl, StrikeMenu> Installed = new();
}

/// <summary>
/// Draws one strike choice's label as a row of text pieces.
/// </summary>
internal sealed class StrikeLabelPanel : StackPanel {
    public StrikeLabelPanel() {
        Orientation = global::System.Windows.Controls.Orientation.Horizontal;
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    /// <summary>
    /// The change callback redraws the panel as soon as the template assigns its menu.
    /// </summary>
    public static readonly DependencyProperty MenuProperty
        = DependencyProperty.Register(nameof(Menu), typeof(StrikeMenu), typeof(StrikeLabelPanel), new PropertyMetadata(null, static (d, _) => ((StrikeLabelPanel) d).Refresh()));

    /// <summary>
    /// The menu that works out this row's label.
    /// </summary>
    public StrikeMenu? Menu {
        get => (StrikeMenu?) GetValue(MenuProperty);
        set => SetValue(MenuProperty, value);
    }

    /// <summary>
    /// The label as it was last drawn.
    /// </summary>
    public StrikeLabel? Item { get; private set; }

    private void Refresh() {
        // Anything other than a strike choice, such as a null context, leaves the current children
        // untouched.
        if (DataContext is not OptionStrikeChoice choice) {
            return;
        }
        var resolved = Menu is { } menu ? menu.CreateLabel(choice) : null;
        if (resolved is null) {
            // Without a menu or a resolved label, the label has no contracts, so Parts holds just
            // the strike and, when at the money, the ATM mark.
            resolved = new StrikeLabel([], OptionSymbol.FormatStrike(choice.Strike), choice.IsAtm);
        }
        // Record equality compares Contracts by reference, so the Text comparison also catches new
        // labels with identical content and skips a needless rebuild.
        if (resolved == Item || Item is not null && resolved.Text == Item.Text) {
            return;
        }
        Item = resolved;
        base.Children.Clear();
        bool first = true;
        // Groups are split by "-" with wider margins. Example: contracts A and B at strike 1,000
        // render as A - B - 1,000 - پرمیوم pA - pB.
        foreach (var groups in resolved.Parts) {
            if (!first) {
                base.Children.Add(CreateText("-", new Thickness(6, 0, 6, 0)));
            }
            first = false;
            foreach (string part in groups) {
                // The " - " pieces from Interleave are trimmed to "-" and given 4-unit margins on
                // both sides.
                base.Children.Add(CreateText(part.Trim(), part == " - " ? new Thickness(4, 0, 4, 0) : part.EndsWith(' ') ? new Thickness(0, 0, 4, 0) : new Thickness(0)));
            }
        }
        ToolTip = resolved.Text;
        AutomationProperties.SetName(this, resolved.Text);
    }

    private static TextBlock CreateText(string text, Thickness margin) {
        var result = new TextBlock { Text = text, Margin = margin, VerticalAlignment = VerticalAlignment.Center };
        TextBlockWatcher.MarkWatched(result);
        return result;
    }

    private void OnDataContextChanged(object _, DependencyPropertyChangedEventArgs e) {
        Refresh();
    }

    private void OnLoaded(object _, RoutedEventArgs e) {
        if (Menu is { } menu) {
            // Refresh on load picks up any changes raised while the panel was unloaded.
            menu.Changed += Refresh;
        }
        Refresh();
    }

    private void OnUnloaded(object _, RoutedEventArgs e) {
        if (Menu is { } menu) {
            // Unsubscribing stops the menu's event from keeping unloaded panels alive and
            // redrawing them.
            menu.Changed -= Refresh;
        }
    }
}
