/*
 * Builds a WPF card that shows an estimated margin breakdown for the option strategy being edited,
 * and places it inside an existing strategy view. AttachCard finds an anchor heading in the view's
 * visual tree and copies its styling. It then builds the figures panel and four rule text boxes,
 * and calls Fill and then Refresh. Payoff and returns changes queue Refresh on the card's
 * dispatcher, while the margin model's Changed event only refills the boxes. Edits in the boxes
 * are parsed into new rules and pushed to the model, and the _writing flag stops Fill's own writes
 * from feeding back. Every row drawn in the figures panel is also recorded as a label/value pair
 * in Lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views;
using Localization;

namespace App.Core;

internal sealed class OptionMarginCard
{
    public const string Title = "وجه تضمین · قاعدهٔ بورس تهران";

    public const string Note =
        "برآورد با فرمول بورس تهران (فرمول کال طبق اصلاحیهٔ ۹ تیر ۱۴۰۴). عدد سامانهٔ کارگزاری ملاک است؛ تخفیف استراتژی فقط وقتی است که کارگزاری آن را بشناسد. وجه تضمین در عمر قرارداد تغییر می\u200Cکند و زیان فروش بدون پوشش ممکن است از آن بیشتر شود.";

    /// <summary>
    /// Shared marker set as the card Border's Tag. AttachCard looks for it among the column's
    /// borders, so a second call on the same view does not insert a duplicate card.
    /// </summary>
    private static readonly object CardTag = new();

    private readonly OptionStrategyBuilderViewModel _builder;
    private readonly ReturnsModel _returns;
    private readonly MarginModel _model;
    private readonly Func<string> _unit;
    /// <summary>
    /// Mirrors each row drawn in _figures as a (label, value) pair. Section headings, messages and
    /// the basis line carry an empty value, and the list is cleared together with the panel at each
    /// Refresh.
    /// </summary>
    private readonly List<(string Label, string Value)> _lines = new();
    /// <summary>
    /// Holds the four rule inputs in a fixed order: A, B, rounding and maintenance ratio. That
    /// order must match the values array in Fill and the constructor arguments in ApplyBoxes. The
    /// entries stay null until Controls runs.
    /// </summary>
    private readonly TextBox?[] _boxes = new TextBox[4];

    private StackPanel? _figures;
    /// <summary>
    /// True only while Fill writes box text. The TextChanged handlers then return early from
    /// ApplyBoxes instead of pushing the same rules back into the model.
    /// </summary>
    private bool _writing;

    public OptionMarginCard(
        OptionStrategyBuilderViewModel builder,
        ReturnsModel returns,
        MarginModel model,
        Func<string> unit)
    {
        _builder = builder;
        _returns = returns;
        _model = model;
        _unit = unit;

        // Payoff and returns changes go through ScheduleRefresh, which queues Refresh instead of
        // running it inside the event. Model changes only refill the boxes, because Refresh reads
        // the rules through Compute each time it runs.
        builder.PayoffChanged += ScheduleRefresh;
        returns.Changed += ScheduleRefresh;
        model.Changed += Fill;
    }

    public Border? Card { get; private set; }
    public IReadOnlyList<(string Label, string Value)> Lines => _lines;
    public IReadOnlyList<TextBox?> Boxes => _boxes;

    /// <summary>
    /// Uses Card's dispatcher, so nothing is queued before AttachCard has built the card. Events
    /// that arrive earlier are dropped, and the Refresh at the end of AttachCard draws the current
    /// state.
    /// </summary>
    private void ScheduleRefresh() =>
        Card?.Dispatcher.BeginInvoke(new Action(Refresh));

    public void AttachCard(OptionStrategyView view)
    {
        // The column heading is the anchor this card copies its typography and
        // margin from.
        var anchor = Descendants<TextBlock>(view)
            .FirstOrDefault(a => a.Text == StringTable.StringEntry1317());

        // Requires the exact chain heading → StackPanel → Border → StackPanel column. If the
        // layout differs, or a tagged card already sits in that column, the method returns and
        // changes nothing.
        if (anchor?.Parent is not StackPanel side ||
            side.Parent is not Border card ||
            card.Parent is not StackPanel column ||
            column.Children.OfType<Border>().Any(a => a.Tag == CardTag))
            return;

        var heading = new TextBlock
        {
            Text = StringTable.StringEntry279(), Style = anchor.Style, Margin = anchor.Margin,
        };

        var panel = new StackPanel();
        panel.Children.Add(heading);

        _figures = new StackPanel();
        AutomationProperties.SetAutomationId(_figures, StringTable.StringEntry280());

        panel.Children.Add(_figures);
        panel.Children.Add(Controls());

        var caption = Line(StringTable.StringEntry281(), 11);
        caption.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(caption);

        Card = new Border
        {
            Tag = CardTag,
            Child = panel,
            Style = card.Style,
            Margin = card.Margin,
        };

        AutomationProperties.SetAutomationId(Card, StringTable.StringEntry282());
        // Placed at the index just after the anchor's border, so the card sits directly below that
        // panel in the column.
        column.Children.Insert(column.Children.IndexOf(card) + 1, Card);

        // Controls has already created the boxes by this point, so Fill can populate them.
        // _figures is also set, so Refresh draws instead of returning early.
        Fill();
        Refresh();
    }

    public void Refresh()
    {
        // _figures is null until AttachCard runs, so a Refresh before that does nothing.
        if (_figures is null) return;

        _figures.Children.Clear();
        _lines.Clear();

        var workspace = _builder.Workspace;
        var unit = _unit();

        // Without any active leg, or without at least one sell leg, a single message is shown and
        // Compute is never called.
        if (workspace.ActiveLegs.Count == 0)
        {
            Message(StringTable.StringEntry283());
            return;
        }

        if (!workspace.ActiveLegs.Any(a => a.Side == OrderSide.Sell))
        {
            Message(StringTable.StringEntry284());
            return;
        }

        var result = _model.Compute(workspace);
        var margin = result.Margin;

        // A null margin shows result.Why placed between two fixed strings, and no figures are
        // drawn.
        if (margin is null)
        {
            Message(string.Concat(StringTable.StringEntry285(), result.Why, StringTable.StringEntry286()));
            return;
        }

        // Every amount shown passes through Money, which multiplies by margin.Factor before
        // formatting in the current unit. For example, a factor of 0.1 turns an amount of
        // 1,000,000 into 100,000.
        var factor = margin.Factor;
        string Money(decimal amount) => ReturnsModel.FormatMoney(amount * factor, unit);

        Append(StringTable.StringEntry287(), Money(margin.Rial.Total), true);
        Append(
            string.Concat(StringTable.StringEntry288(), RuleFormatter.Percent(margin.Rules.MaintenanceRatio), StringTable.StringEntry289()),
            Money(margin.Rial.Maintenance), false);
        Append(StringTable.StringEntry290(), Money(margin.Rial.NetOfPremium), false);

        // The all-naked figure appears only when it is strictly greater than Total. When the two
        // are equal it is not shown.
        if (margin.Rial.IfEveryShortNaked > margin.Rial.Total)
        {
            Append(StringTable.StringEntry291(), Money(margin.Rial.IfEveryShortNaked), false);
        }

        // Counts sell legs whose pair key the returns model marks satisfied, matching by symbol.
        var satisfied = workspace.ActiveLegs.Count(a =>
            a.Side == OrderSide.Sell &&
            _returns.IsSatisfied(new OptionPairKey(a.Symbol)));

        // The message appears only when at least one sell leg counts as satisfied.
        if (satisfied > 0)
        {
            Message(string.Concat(
                StringTable.StringEntry292(),
                RuleFormatter.Localize(satisfied.ToString(CultureInfo.InvariantCulture)),
                StringTable.StringEntry293()));
        }

        Section(StringTable.StringEntry294());

        // Each part becomes one message line with its short key, an optional paired key, the rule,
        // its percent, the contract count and the amount.
        foreach (var part in margin.Rial.Parts)
        {
            var with = part.WithKey;
            var paired = with != null
                ? string.Concat(StringTable.StringEntry295(), DisplayName(with))
                : string.Empty;

            Message(
                $"{StringTable.StringEntry296()}{DisplayName(part.ShortKey)}{paired}" +
                $"{StringTable.StringEntry297()}{RuleFormatter.Localize(part.Rule)}" +
                $"{StringTable.StringEntry035()}{RuleFormatter.Percent(part.Rule)}" +
                $"{StringTable.StringEntry297()}{DecimalNumber(part.Contracts)}" +
                $"{StringTable.StringEntry298()}{Money(part.Amount)}");
        }

        if (margin.Rial.Simplified)
        {
            Message(StringTable.StringEntry299());
        }

        foreach (var leg in workspace.ActiveLegs.Where(a => a.Side == OrderSide.Sell))
        {
            // Sell legs that have no entry in NakedPerContract are skipped without a section.
            if (!margin.Rial.NakedPerContract.TryGetValue(leg.Symbol, out var naked)) continue;

            Section(
                $"{StringTable.StringEntry300()}{DisplayName(leg.Symbol)}" +
                $"{StringTable.StringEntry301()}{(leg.Type == OptionType.Call ? StringTable.StringEntry223() : StringTable.StringEntry225())}" +
                $"{StringTable.StringEntry302()}{StringTable.StringEntry303()}{WholeNumber(leg.Strike)}" +
                $"{StringTable.StringEntry304()}{WholeNumber(leg.EffectiveEntry)}{StringTable.StringEntry289()}");

            Append(StringTable.StringEntry305(), Money(naked.I1), false);
            Append(StringTable.StringEntry306(), Money(naked.I2), false);
            Append(StringTable.StringEntry307(), Money(naked.Base), false);
            Append(StringTable.StringEntry308(), Money(naked.ContractValue), false);
            Append(StringTable.StringEntry309(), Money(naked.PerContract), false);
        }

        var basis = Line(
            string.Concat(
                margin.Basis.IsBasePrice
                    ? string.Concat(StringTable.StringEntry311(), Money(margin.Basis.Rial))
                    : string.Concat(StringTable.StringEntry310(), Money(margin.Basis.Rial)),
                StringTable.StringEntry312(),
                WholeNumber(margin.ContractSize),
                StringTable.StringEntry313()),
            11.5);
        basis.Margin = new Thickness(0, 8, 0, 0);
        _figures.Children.Add(basis);
        _lines.Add((basis.Text, string.Empty));
    }

    private FrameworkElement Controls()
    {
        // Lays out four label-and-box cells in one row, with a reset button below them. Every cell
        // except the last gets an 8-unit right gap.
        var grid = new UniformGrid { Columns = 4 };

        string[] labels =
        {
            StringTable.StringEntry314(), StringTable.StringEntry315(),
            StringTable.StringEntry316(), StringTable.StringEntry317(),
        };
        string[] ids =
        {
            StringTable.StringEntry318(), StringTable.StringEntry319(),
            StringTable.StringEntry320(), StringTable.StringEntry321(),
        };

        for (int index = 0; index < 4; index++)
        {
            var cell = new StackPanel { Margin = new Thickness(0, 0, index == 3 ? 0 : 8, 0) };
            cell.Children.Add(Line(labels[index], 11));

            var box = new TextBox
            {
                FontSize = 12,
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 4, 0, 0),
            };
            box.SetResourceReference(FrameworkElement.StyleProperty, StringTable.StringEntry322());
            AutomationProperties.SetAutomationId(box, ids[index]);
            AutomationProperties.SetName(box, labels[index]);
            box.TextChanged += OnBoxChanged;

            _boxes[index] = box;
            cell.Children.Add(box);
            grid.Children.Add(cell);
        }

        var reset = new Button
        {
            Content = StringTable.StringEntry323(),
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            ToolTip = StringTable.StringEntry324(),
        };
        reset.SetResourceReference(FrameworkElement.StyleProperty, StringTable.StringEntry325());
        AutomationProperties.SetAutomationId(reset, StringTable.StringEntry326());
        reset.Click += OnReset;

        var panel = new StackPanel();

        var heading = Line(StringTable.StringEntry327(), 11.5);
        heading.Margin = new Thickness(0, 12, 0, 0);
        panel.Children.Add(heading);

        grid.Margin = new Thickness(0, 4, 0, 0);
        panel.Children.Add(grid);
        panel.Children.Add(reset);

        return panel;
    }

    private void Fill() => Fill(false);

    private void Fill(bool overwrite)
    {
        // All four boxes are created together in Controls, so checking the first one is enough to
        // know whether the controls exist yet.
        if (_boxes[0] is null) return;

        var rules = _model.Rules;
        var percent = StringTable.StringEntry277();

        // The three ratios are stored as fractions and shown multiplied by 100, so an A of 0.2 is
        // written from 20. RoundingRial is written without scaling.
        var values = new[]
        {
            (rules.A * 100).ToString(percent, CultureInfo.InvariantCulture),
            (rules.B * 100).ToString(percent, CultureInfo.InvariantCulture),
            rules.RoundingRial.ToString(StringTable.StringEntry328(), CultureInfo.InvariantCulture),
            (rules.MaintenanceRatio * 100).ToString(percent, CultureInfo.InvariantCulture),
        };

        _writing = true;
        try
        {
            for (int position = 0; position < _boxes.Length; position++)
            {
                // Unless overwrite is set, a box that holds keyboard focus keeps the user's text
                // rather than being replaced in mid-edit. Reset passes true so that all four boxes
                // are rewritten.
                if (!overwrite && _boxes[position]!.IsKeyboardFocusWithin) continue;

                _boxes[position]!.Text = values[position];
            }
        }
        finally
        {
            _writing = false;
        }
    }

    private void ApplyBoxes()
    {
        if (_writing) return;

        // All four boxes must parse. If any one fails, for example while the user is halfway
        // through typing, the model keeps its current rules. The three ratio boxes are divided by
        // 100, so typing 25 gives 0.25, which reverses the scaling done in Fill.
        var values = _boxes.Select(a => LegRowViewModel.ParseAmount(a!.Text)).ToArray();
        if (values.Any(a => !a.HasValue)) return;

        _model.Update(new TsetmcMarginRules(
            values[0]!.Value / 100,
            values[1]!.Value / 100,
            values[2]!.Value,
            values[3]!.Value / 100));
    }

    private string DisplayName(string symbol)
    {
        // Matches the leg symbol ignoring case and takes the first row found. It falls back to the
        // raw symbol when there is no row, the name is null, or the name equals the placeholder
        // entry.
        var row = _builder.LegRows.FirstOrDefault(a =>
            string.Equals(a.Leg.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        var name = row?.NameText;

        return name != null && name != StringTable.StringEntry329() ? name : symbol;
    }

    private void Append(string label, string value, bool strong = false)
    {
        // The value is docked to the right and the label fills the rest of the row and wraps. A
        // strong row gets a larger bold figure and extra bottom spacing. Every row is also
        // recorded in _lines.
        var row = new DockPanel
        {
            Margin = new Thickness(0, strong ? 2 : 1, 0, strong ? 6 : 1),
            LastChildFill = true,
        };

        var figure = new TextBlock
        {
            Text = value,
            FontSize = strong ? 16 : 12,
            FontWeight = strong ? FontWeights.Bold : FontWeights.SemiBold,
            Margin = new Thickness(12, 0, 0, 0),
        };
        figure.SetResourceReference(
            TextBlock.ForegroundProperty,
            strong ? StringTable.StringEntry063() : StringTable.StringEntry072());
        DockPanel.SetDock(figure, Dock.Right);
        row.Children.Add(figure);

        var caption = new TextBlock
        {
            Text = label,
            FontSize = strong ? 13 : 12,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        caption.SetResourceReference(
            TextBlock.ForegroundProperty,
            strong ? StringTable.StringEntry072() : StringTable.StringEntry073());
        row.Children.Add(caption);

        _figures!.Children.Add(row);
        _lines.Add((label, value));
    }

    private void Section(string text)
    {
        var heading = new TextBlock
        {
            Text = text,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 10, 0, 4),
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry063());

        _figures!.Children.Add(heading);
        _lines.Add((text, string.Empty));
    }

    private void Message(string text)
    {
        var line = Line(text, 11.5);
        line.Margin = new Thickness(0, 2, 0, 2);

        _figures!.Children.Add(line);
        _lines.Add((text, string.Empty));
    }

    private static TextBlock Line(string text, double size)
    {
        var line = new TextBlock { Text = text, FontSize = size, TextWrapping = TextWrapping.Wrap };
        line.SetResourceReference(TextBlock.ForegroundProperty, StringTable.StringEntry073());
        return line;
    }

    /// <summary>
    /// Rounds half away from zero before formatting, so 2.5 shows as 3 and -2.5 as -3, not 2 and -2
    /// as banker's rounding would give.
    /// </summary>
    private static string WholeNumber(decimal value) =>
        Math.Round(value, 0, MidpointRounding.AwayFromZero)
            .ToString(StringTable.StringEntry328(), CultureInfo.InvariantCulture);

    private static string DecimalNumber(decimal value) =>
        value.ToString(StringTable.StringEntry330(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Walks the visual tree depth-first, yielding each parent before its children, and does so
    /// lazily so FirstOrDefault can stop at the first match. Elements that are not yet in the
    /// visual tree are not found.
    /// </summary>
    private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        int count = VisualTreeHelper.GetChildrenCount(root);

        for (int index = 0; index < count; index++)
        {
            var child = VisualTreeHelper.GetChild(root, index);

            if (child is T match)
                yield return match;

            foreach (var nested in Descendants<T>(child))
                yield return nested;
        }
    }

    private void OnBoxChanged(object sender, TextChangedEventArgs e) => ApplyBoxes();

    /// <summary>
    /// Replaces the rules with the exchange defaults, then overwrites every box, including a
    /// focused one. Fill sets _writing while it writes, so these writes are not applied back to the
    /// model.
    /// </summary>
    private void OnReset(object sender, RoutedEventArgs e)
    {
        _model.Update(TsetmcMarginRules.Exchange);
        Fill(true);
    }
}
