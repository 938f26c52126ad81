/*
 * Shows a margin box for each sold leg of the strategy builder beneath the strike slot where that
 * leg stands. ApplyItemsTemplate wraps a table's item template so that each group item shows its
 * original content followed by an ItemsControl, and SlotRowsConverter feeds that control the
 * collection GetSlotRows keeps for the slot's index. RebuildRows runs on each PayoffChanged and
 * edits those collections in place, while Recompute runs on each returns change and fills each
 * box's placeholder and detail from the returns model. Amounts typed into the boxes go to the
 * returns model's book through LegRowViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace App.Core
{
    /// The margin boxes of sold legs, grouped under the strike slots of the strategy builder.
    internal sealed partial class StrategyRowsController
    {
        private readonly BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionStrategyBuilderViewModel
            _builder;
        private readonly ReturnsModel _returns;
        private readonly Func<string> _unit;

        private const string BoxXaml =
            "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n" +
            "              xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">\r\n" +
            "    <Grid Margin=\"0,2,0,8\" ToolTip=\"{Binding Tip}\">\r\n" +
            "        <Grid.ColumnDefinitions>\r\n" +
            "            <ColumnDefinition Width=\"140\"/>\r\n" +
            "            <ColumnDefinition Width=\"*\"/>\r\n" +
            "        </Grid.ColumnDefinitions>\r\n" +
            "        <TextBlock Text=\"{Binding Title}\" FontSize=\"11.5\" TextWrapping=\"Wrap\" VerticalAlignment=\"Top\" Margin=\"0,6,8,0\"\r\n" +
            "                   Foreground=\"{DynamicResource Lab.TextSoftBrush}\"/>\r\n" +
            "        <StackPanel Grid.Column=\"1\">\r\n" +
            "            <Grid>\r\n" +
            "                <TextBox x:Name=\"Box\" Text=\"{Binding Text, UpdateSourceTrigger=PropertyChanged}\" FontSize=\"12.5\"\r\n" +
            "                         Style=\"{DynamicResource NumBoxBase}\" FlowDirection=\"LeftToRight\" HorizontalContentAlignment=\"Left\"\r\n" +
            "                         AutomationProperties.AutomationId=\"LabMarginBox\" AutomationProperties.Name=\"وجه تضمین\"/>\r\n" +
            "                <TextBlock Text=\"{Binding Placeholder}\" FontSize=\"12\" IsHitTestVisible=\"False\" VerticalAlignment=\"Center\"\r\n" +
            "                           HorizontalAlignment=\"Right\" Margin=\"0,0,10,0\" FlowDirection=\"RightToLeft\"\r\n" +
            "                           Foreground=\"{DynamicResource Lab.TextSoftBrush}\"\r\n" +
            "                           AutomationProperties.AutomationId=\"LabMarginPlaceholder\">\r\n" +
            "                    <TextBlock.Style>\r\n" +
            "                        <Style TargetType=\"TextBlock\">\r\n" +
            "                            <Setter Property=\"Visibility\" Value=\"Collapsed\"/>\r\n" +
            "                            <Style.Triggers>\r\n" +
            "                                <DataTrigger Binding=\"{Binding Text}\" Value=\"\">\r\n" +
            "                                    <Setter Property=\"Visibility\" Value=\"Visible\"/>\r\n" +
            "                                </DataTrigger>\r\n" +
            "                            </Style.Triggers>\r\n" +
            "                        </Style>\r\n" +
            "                    </TextBlock.Style>\r\n" +
            "                </TextBlock>\r\n" +
            "            </Grid>\r\n" +
            "            <TextBlock Text=\"{Binding Detail}\" FontSize=\"11\" Margin=\"0,4,0,0\" TextWrapping=\"Wrap\"\r\n" +
            "                       Foreground=\"{DynamicResource Lab.TextSoftBrush}\"/>\r\n" +
            "        </StackPanel>\r\n" +
            "    </Grid>\r\n" +
            "</DataTemplate>";

        /// <summary>
        /// Slot index to its rows. Each collection is created once and never replaced, so an
        /// ItemsControl bound to it through the converter sees every later insert, move and
        /// removal.
        /// </summary>
        private readonly Dictionary<int, ObservableCollection<LegRowViewModel>> _bySlot =
            new Dictionary<int, ObservableCollection<LegRowViewModel>>();

        public StrategyRowsController(BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionStrategyBuilderViewModel builder,
            ReturnsModel returns, Func<string> unit)
        {
            _builder = builder;
            _returns = returns;
            _unit = unit;
            builder.PayoffChanged += RebuildRows;
            returns.Changed += Recompute;
        }

        /// The collection of one strike slot, keeping it if it is asked for again.
        public ObservableCollection<LegRowViewModel> GetSlotRows(int slot)
        {
            // Creates the collection on first request, whether that comes from the converter while
            // rendering or from RebuildRows. Both callers therefore share the same instance.
            if (!_bySlot.TryGetValue(slot, out ObservableCollection<LegRowViewModel> list))
                _bySlot[slot] = list = new ObservableCollection<LegRowViewModel>();
            return list;
        }

        /// <summary>
        /// Rows in ascending slot order, and within a slot in collection order.
        /// </summary>
        public IEnumerable<LegRowViewModel> All => _bySlot.OrderBy(kvp => kvp.Key).SelectMany(kvp => kvp.Value);

        /// Rewrites all the cells without touching the remembered values.
        public void RefreshAll()
        {
            // Reloads every box from the book with the current factor, then refreshes the
            // placeholders and details.
            foreach (LegRowViewModel row in All)
                row.RefreshText();
            Recompute();
        }

        /// The builder reports a new payoff: place a box for each sold leg under its own strike slot.
        public void RebuildRows()
        {
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionStrategyWorkspace active = _builder.Workspace;

            // Each sold leg, under the strike slot it stands at, or else under the last one.
            List<BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models.OptionStrategyStrikeSlot> slots =
                _builder.StrikeSlots.ToList();

            // Slot index to the sold symbols that belong under it, each with its display title.
            var want =
                new Dictionary<int, List<(string Symbol, string Name)>>();
            foreach (BELVEMEX.AI.Enterprise.Library.Models.Options.OptionWorkspaceLeg leg in active.ActiveLegs
                         .Where(x => x.Side == BELVEMEX.AI.Enterprise.Library.Enums.OrderSide.Sell))
            {
                // A leg whose strike matches no slot goes under the last slot. With no slots at
                // all it goes under key 0.
                var slot = slots.FirstOrDefault(x => x.Value == leg.Strike);
                int key = slot != null ? slot.Index : slots.Count > 0 ? slots[slots.Count - 1].Index : 0;
                if (!want.TryGetValue(key, out List<(string Symbol, string Name)> list))
                    want[key] = list = new List<(string Symbol, string Name)>();
                // The same symbol is added to a slot only once, compared without regard to case.
                if (list.All(x => !string.Equals(x.Symbol, leg.Symbol, StringComparison.OrdinalIgnoreCase)))
                    list.Add((leg.Symbol, global::Localization.StringTable.StringEntry334() + Name(leg)));
            }

            // Cleared from tables that no longer need them.
            foreach (int slot in _bySlot.Keys.Union(want.Keys).ToList())
            {
                // The key list is copied first because GetSlotRows can add keys to _bySlot, which
                // would break an enumeration of its live key collection. A slot that is no longer
                // wanted receives an empty list, so its rows are removed but its collection stays.
                ObservableCollection<LegRowViewModel> rows = GetSlotRows(slot);
                List<(string Symbol, string Name)> desired =
                    want.TryGetValue(slot, out List<(string, string)> w)
                        ? w
                        : new List<(string, string)>();

                // What is no longer sold leaves its slot.
                for (int i = rows.Count - 1; i >= 0; i--)
                {
                    // Walks backwards so that each RemoveAt leaves the indices still to be visited
                    // unchanged.
                    string symbol = rows[i].Symbol;
                    if (desired.All(x => !string.Equals(x.Symbol, symbol, StringComparison.OrdinalIgnoreCase)))
                        rows.RemoveAt(i);
                }

                // The same members as what is sold now, in the same order.
                for (int i = 0; i < desired.Count; i++)
                {
                    // By this point rows hold only desired symbols, and positions before i already
                    // match. Example: rows [B, A] and desired [A, B, C]; i=0 moves A from 1 to 0,
                    // i=1 finds B already in place, and i=2 inserts C at 2. Existing row objects
                    // are moved rather than recreated, so their text and bindings carry over.
                    int found = rows.ToList().FindIndex(x =>
                        string.Equals(x.Symbol, desired[i].Symbol, StringComparison.OrdinalIgnoreCase));
                    if (found < 0)
                        rows.Insert(Math.Min(i, rows.Count),
                            new LegRowViewModel(desired[i].Symbol, desired[i].Name, _returns.Book, Factor));
                    else if (found != i && i < rows.Count)
                        rows.Move(found, i);
                }
            }

            // New rows need their placeholder and detail filled.
            Recompute();
        }

        /// <summary>
        /// Rounds half away from zero, so 2.5 becomes 3, then formats with the StringEntry328
        /// pattern in the invariant culture.
        /// </summary>
        private static string WholeNumber(decimal v) =>
            Math.Round(v, 0, MidpointRounding.AwayFromZero)
                .ToString(global::Localization.StringTable.StringEntry328(), CultureInfo.InvariantCulture);

        private static string DecimalNumber(decimal v) =>
            v.ToString(global::Localization.StringTable.StringEntry330(), CultureInfo.InvariantCulture);

        private string Name(BELVEMEX.AI.Enterprise.Library.Models.Options.OptionWorkspaceLeg leg)
        {
            // Matches the builder's leg row by reference or by exact, case-sensitive symbol.
            var row = _builder.LegRows.FirstOrDefault(x =>
                ReferenceEquals(x.Leg, leg) || x.Leg.Symbol == leg.Symbol);
            string name = row == null ? null : row.NameText;
            // A missing name, or one equal to StringEntry329, falls back to one of two fixed texts
            // chosen by whether the leg is a call.
            if (name == null || name == global::Localization.StringTable.StringEntry329())
                return leg.Type == BELVEMEX.AI.Enterprise.Library.Models.OptionType.Call
                    ? global::Localization.StringTable.StringEntry223()
                    : global::Localization.StringTable.StringEntry225();
            return name;
        }

        /// Wraps the group template of a table once, adding the margin boxes of each strike slot under it.
        public void ApplyItemsTemplate(ItemsControl table)
        {
            DataTemplate template = table.ItemTemplate;
            // The Tag marks a table that is already wrapped. Wrapping again would nest the wrapped
            // template inside another one. A table with no item template is left alone.
            if (table.Tag is StrategyRowsController || template == null) return;
            table.Tag = this;

            // A panel that shows the original group template first and then the boxes of that strike slot.
            var stack = new FrameworkElementFactory(typeof(StackPanel));

            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            // Renders the group item with its original template. The empty Binding passes the item
            // itself as content.
            header.SetValue(ContentPresenter.ContentTemplateProperty, template);
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            stack.AppendChild(header);

            var items = new FrameworkElementFactory(typeof(ItemsControl));
            // The same group item goes through the converter, which turns it into that slot's row
            // collection.
            items.SetBinding(ItemsControl.ItemsSourceProperty, new Binding
            {
                Converter = new SlotRowsConverter(this)
            });
            items.SetValue(ItemsControl.ItemTemplateProperty,
                (DataTemplate)XamlReader.Parse(global::Localization.StringTable.StringEntry345()));
            AutomationProperties.SetAutomationId(table, global::Localization.StringTable.StringEntry346());
            stack.AppendChild(items);

            // Replaces the table's template. RebuildRows then fills the collections that the new
            // template binds to.
            table.ItemTemplate = new DataTemplate { VisualTree = stack };
            RebuildRows();
        }

        /// <summary>
        /// Read on every call, so the current unit applies.
        /// </summary>
        private decimal Factor() => _returns.UnitFactor;

        /// Each box's placeholder is the exchange margin of one contract of its leg in the display unit; its detail, the same in rial.
        private void Recompute()
        {
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionStrategyWorkspace workspace = _builder.Workspace;
            decimal factor = Factor();
            foreach (LegRowViewModel row in All)
            {
                // Placeholder is the margin in the display unit, rounded half away from zero.
                // Detail divides by the factor and rounds midpoints to even: a margin of 1500 with
                // factor 10 gives 150. A missing margin clears both, and a factor of zero or less
                // clears only the detail.
                decimal? margin = _returns.MarginPerContract(workspace, row.Symbol);
                row.Placeholder = margin is { } m ? WholeNumber(m) : string.Empty;
                row.Detail = margin is { } r && factor > 0 ? DecimalNumber(Math.Round(r / factor, 0)) : string.Empty;
            }
        }

        /// Gives the box collection of the strike slot a group item stands for.
        private sealed class SlotRowsConverter : IValueConverter
        {
            private readonly StrategyRowsController _owner;

            public SlotRowsConverter(StrategyRowsController owner)
            {
                _owner = owner;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var slot = value as BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models.OptionStrategyStrikeSlot;
                // Anything that is not a strike slot gets no collection, so its box list stays
                // empty.
                if (slot == null) return null;
                return _owner.GetSlotRows(slot.Index);
            }

            /// <summary>
            /// One-way only; nothing is written back from the box list.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }
    }
}
