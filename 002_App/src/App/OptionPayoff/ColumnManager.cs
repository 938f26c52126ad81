/*
 * Builds and governs the option chain grid's column set. It takes the columns the grid already
 * defines, keyed by their binding paths, clones the call and put templates into extra figure
 * columns, and registers every column as a ColumnVisibilityItem in Choices. A layout saved in
 * DeskSettings is merged in on creation, and later user reorders are written back through
 * SaveLayout. The _restoring flag and the _lastGoodOrder snapshot keep programmatic moves from
 * being saved, and snap back any drag that would mix the call, strike and put bands. Figure
 * columns sort through FigureComparer, the others through the grid's own property sort.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.ManagementCenter .WPF.Helpers;
using BELVEMEX.AI.Enterprise.ManagementCenter .WPF.MVVM.Models;
using BELVEMEX.AI.IranOption.Desk;
using App.Core;
using Localization;

namespace App.OptionPayoff
{
    // Owns the option chain grid's column layout: its order, visibility and sort live with
    // the desk and are remembered in its own settings.
    internal sealed class ColumnManager
    {
        // A two-row header from a data template: a caption that does not fit wraps into
        // a tidy centred block instead of being squeezed out of the cell.
        private const string WrappedHeader =
            "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">\r\n" +
            "    <TextBlock Text=\"{Binding}\" TextWrapping=\"Wrap\" TextAlignment=\"Center\" " +
            "LineHeight=\"15\" LineStackingStrategy=\"BlockLineHeight\"/>\r\n" +
            "</DataTemplate>";

        public const string BandId = "LabBand";
        public const string OpenInterestHeader = "موقعیت باز";
        public const string ChangeHeader = "درصد تغییر";

        /// <summary>
        /// The grid whose Columns collection supplies the designer columns and templates and also
        /// receives the cloned columns.
        /// </summary>
        private readonly DataGrid _grid;
        /// <summary>
        /// Handed to every converter and comparer: figures are rebuilt from the model per row at
        /// each conversion, not stored in the columns.
        /// </summary>
        private readonly OptionChainFiguresModel _model;
        /// <summary>
        /// Supplies the remembered columns once during BuildColumns and receives the whole layout
        /// on every SaveLayout.
        /// </summary>
        private readonly DeskSettings _settings;
        /// <summary>
        /// True while this class itself moves or shows columns; SaveLayout and HandleReorder return
        /// early while it is set, so intermediate states are neither saved nor checked. Every place
        /// that sets it clears it in a finally block.
        /// </summary>
        private bool _restoring;

        /// <summary>
        /// Reverse lookup from grid column to its choice. It also defines which grid columns are
        /// managed, since OrderedColumns filters on it.
        /// </summary>
        private readonly Dictionary<DataGridColumn, ColumnVisibilityItem> _byColumn =
            new Dictionary<DataGridColumn, ColumnVisibilityItem>();
        /// <summary>
        /// Columns whose cells come from a FigureConverter over the whole row and carry no
        /// SortMemberPath; OnSorting takes over sorting only for these.
        /// </summary>
        private readonly HashSet<DataGridColumn> _byFigure = new HashSet<DataGridColumn>();
        /// <summary>
        /// The last managed-column order that passed IsOrdered; HandleReorder restores it when a
        /// drag breaks the bands. It is empty until BuildColumns takes its snapshot.
        /// </summary>
        private IReadOnlyList<DataGridColumn> _lastGoodOrder = Array.Empty<DataGridColumn>();

        /// <summary>
        /// One entry per managed column in definition order: calls, the strike, then puts. That
        /// index is the default DisplayIndex and the tie-break when merging a saved layout.
        /// </summary>
        public ObservableCollection<ColumnVisibilityItem> Choices { get; } =
            new ObservableCollection<ColumnVisibilityItem>();

        /// <summary>
        /// Extra minimum width for a cloned figure column, matched on its heading;
        /// CreateFigureColumn takes the larger of this and the template's MinWidth. A heading that
        /// matches no case gets 0, so the template's value stands.
        /// </summary>
        private static double MinWidthFor(string value)
        {
            switch (value)
            {
                // For example, a heading equal to StringTable.HS() gives 86, so a clone of a
                // template with MinWidth 40 ends with MinWidth 86.
                case var text when text == StringTable.HS():
                    return 86;

                case var text when text == StringTable.Hs():
                    return 66;

                case var text when text == StringTable.HT():
                    return 56;

                case var text when text == StringTable.Ht():
                    return 88;

                case var text when text == StringTable.HU():
                    return 72;

                case var text when text == StringTable.Hu():
                    return 96;

                case var text when text == StringTable.HV():
                    return 52;

                case var text when text == StringTable.Hv():
                    return 52;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Private so that construction goes through Create, which builds the columns and wires the
        /// model's change event.
        /// </summary>
        private ColumnManager(DataGrid grid, OptionChainFiguresModel model, DeskSettings settings)
        {
            _grid = grid;
            _model = model;
            _settings = settings;
        }

        public static ColumnManager Create(DataGrid grid, OptionChainFiguresModel model, DeskSettings settings)
        {
            var manager = new ColumnManager(grid, model, settings);
            manager.BuildColumns();

            // The quote frame swaps only the cells' projection; the grid descriptor — column
            // identity, order and visibility — is untouched.
            model.FiguresChanged += () => grid.Dispatcher.BeginInvoke(() =>
            {
                // BeginInvoke queues the refresh on the grid's dispatcher whatever thread raised
                // the event. Items.Refresh makes the converters run again and read the new figures
                // from the model; a grid that is not loaded is left alone.
                if (grid.IsLoaded)
                    grid.Items.Refresh();
            });
            return manager;
        }

        // The designer's defaults — every column in desk order, the default-hidden ones
        // hidden — restored in place of the saved state.
        public void ApplyColumnState()
        {
            // The guard stops each DisplayIndex or IsVisible write from saving a half-reset
            // layout; a single save follows once the loop is done.
            _restoring = true;
            try
            {
                for (var index = 0; index < Choices.Count; index++)
                {
                    Choices[index].Column.DisplayIndex = index;
                    // A key in HiddenByDefault is hidden and every other key is shown, the same
                    // rule BuildColumns starts from.
                    Choices[index].IsVisible = !HiddenByDefault.Contains(Choices[index].Key);
                }
            }
            finally
            {
                _restoring = false;
            }
            // The snapshot is refreshed before saving; otherwise a later refused drag would snap
            // back to the order before the reset.
            _lastGoodOrder = OrderedColumns();
            SaveLayout();
        }

        private void BuildColumns()
        {
            // Keyed by the binding's source property, not by a tag: the path IS the identity.
            var existing = _grid.Columns.ToDictionary(column => BindingPathOf(column), column => column,
                StringComparer.Ordinal);
            // Fails loudly: a missing designer column stops construction with an
            // InvalidOperationException whose message includes the key, instead of leaving a gap
            // in a band.
            DataGridColumn require(string key)
            {
                if (!existing.TryGetValue(key, out var column))
                    throw new InvalidOperationException(StringTable.my() + key + StringTable.FQ());
                return column;
            }

            // The call and put delta columns double as the templates the figure columns are built from.
            var callTemplate = require(StringTable.HW());
            var putTemplate = require(StringTable.Hw());

            // Each entry is the layout key, the choice heading, the band and the column. The list
            // order is the default left-to-right order: call figures, the strike, then the put
            // figures mirrored back out. Clones are created here; designer columns come through
            // require and are only rebound or given a sort path.
            var columns = new List<(string Key, string Heading, OptionLeg Side, DataGridColumn Column)>
            {
                (StringTable.StringEntry041(), StringTable.HX(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.HS(), true, r => r.Ticker, OptionChainIntent.CallFigure)),
                (StringTable.Hx(), StringTable.HY(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.Hy(), true, r => r.Last, OptionChainIntent.CallFigure)),
                (StringTable.Gh(), StringTable.HZ(), OptionLeg.Call,
                    AddChangeTriggers(CreateFigureColumn(callTemplate, StringTable.Hz(), true, r => r.Change,
                        OptionChainIntent.CallFigure), true)),
                (StringTable.Gi(), StringTable.hA(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.Hs(), true, r => r.Volume, OptionChainIntent.CallFigure)),
                (StringTable.Gg(), StringTable.ha(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.hB(), true, r => r.OpenInterest, OptionChainIntent.CallFigure)),
                (StringTable.hb(), StringTable.hC(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.HU(), true, r => r.ValueTraded, OptionChainIntent.CallFigure)),
                (StringTable.hc(), StringTable.hD(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.Hu(), true, r => r.Average5, OptionChainIntent.CallFigure)),
                (StringTable.Gl(), StringTable.hd(), OptionLeg.Call,
                    AddMoneynessBadge(CreateFigureColumn(callTemplate, StringTable.HT(), true, r => r.Status,
                        OptionChainIntent.CallFigure), true)),
                (StringTable.hE(), StringTable.he(), OptionLeg.Call,
                    BindFigure(require(StringTable.HW()), true, r => r.Delta)),
                (StringTable.hF(), StringTable.hf(), OptionLeg.Call,
                    BindFigure(require(StringTable.hG()), true, r => r.Gamma)),
                (StringTable.hg(), StringTable.hH(), OptionLeg.Call,
                    BindFigure(require(StringTable.hh()), true, r => r.Theta)),
                (StringTable.hI(), StringTable.hi(), OptionLeg.Call,
                    BindFigure(require(StringTable.hJ()), true, r => r.Vega)),
                (StringTable.hj(), StringTable.hK(), OptionLeg.Call,
                    WithSortPath(require(StringTable.hk()), StringTable.hL())),
                (StringTable.hl(), StringTable.hM(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.hm(), true, r => r.TimeValue, OptionChainIntent.CallFigure)),
                (StringTable.Gj(), StringTable.hN(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.hn(), true, r => r.Intrinsic, OptionChainIntent.CallFigure)),
                (StringTable.Gk(), StringTable.hO(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.Ht(), true, r => r.BreakevenDistance,
                        OptionChainIntent.CallFigure)),
                (StringTable.ho(), StringTable.hP(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.hp(), true, r => r.Breakeven, OptionChainIntent.CallFigure)),
                (StringTable.hQ(), StringTable.hq(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.HV(), true, r => r.BidQuantity, OptionChainIntent.CallBid)),
                (StringTable.hR(), StringTable.hr(), OptionLeg.Call,
                    WithSortPath(require(StringTable.hS()), StringTable.hs())),
                (StringTable.hT(), StringTable.ht(), OptionLeg.Call,
                    BindTheoretical(require(StringTable.hU()), true)),
                (StringTable.hu(), StringTable.hV(), OptionLeg.Call,
                    WithSortPath(require(StringTable.hv()), StringTable.hW())),
                (StringTable.hw(), StringTable.hX(), OptionLeg.Call,
                    CreateFigureColumn(callTemplate, StringTable.Hv(), true, r => r.AskQuantity, OptionChainIntent.CallAsk)),

                (StringTable.StringEntry004(), StringTable.StringEntry196(), OptionLeg.Strike,
                    ConfigureStrike(require(StringTable.hx()), _model)),

                (StringTable.hY(), StringTable.hy(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.HV(), false, r => r.BidQuantity, OptionChainIntent.PutBid)),
                (StringTable.hZ(), StringTable.hz(), OptionLeg.Put,
                    WithSortPath(require(StringTable.IA()), StringTable.Ia())),
                (StringTable.IB(), StringTable.Ib(), OptionLeg.Put,
                    BindTheoretical(require(StringTable.IC()), false)),
                (StringTable.Ic(), StringTable.ID(), OptionLeg.Put,
                    WithSortPath(require(StringTable.Id()), StringTable.IE())),
                (StringTable.Ie(), StringTable.IF(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.Hv(), false, r => r.AskQuantity, OptionChainIntent.PutAsk)),
                (StringTable.If(), StringTable.IG(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.hp(), false, r => r.Breakeven, OptionChainIntent.PutFigure)),
                (StringTable.GL(), StringTable.Ig(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.Ht(), false, r => r.BreakevenDistance,
                        OptionChainIntent.PutFigure)),
                (StringTable.GK(), StringTable.IH(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.hn(), false, r => r.Intrinsic, OptionChainIntent.PutFigure)),
                (StringTable.Ih(), StringTable.II(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.hm(), false, r => r.TimeValue, OptionChainIntent.PutFigure)),
                (StringTable.Ii(), StringTable.IJ(), OptionLeg.Put,
                    WithSortPath(require(StringTable.Ij()), StringTable.IK())),
                (StringTable.Ik(), StringTable.IL(), OptionLeg.Put,
                    BindFigure(require(StringTable.Il()), false, r => r.Vega)),
                (StringTable.IM(), StringTable.Im(), OptionLeg.Put,
                    BindFigure(require(StringTable.IN()), false, r => r.Theta)),
                (StringTable.In(), StringTable.IO(), OptionLeg.Put,
                    BindFigure(require(StringTable.Io()), false, r => r.Gamma)),
                (StringTable.IP(), StringTable.Ip(), OptionLeg.Put,
                    BindFigure(require(StringTable.Hw()), false, r => r.Delta)),
                (StringTable.GM(), StringTable.IQ(), OptionLeg.Put,
                    AddMoneynessBadge(CreateFigureColumn(putTemplate, StringTable.HT(), false, r => r.Status,
                        OptionChainIntent.PutFigure), false)),
                (StringTable.Iq(), StringTable.IR(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.Hu(), false, r => r.Average5, OptionChainIntent.PutFigure)),
                (StringTable.Ir(), StringTable.IS(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.HU(), false, r => r.ValueTraded, OptionChainIntent.PutFigure)),
                (StringTable.GH(), StringTable.Is(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.hB(), false, r => r.OpenInterest, OptionChainIntent.PutFigure)),
                (StringTable.GJ(), StringTable.IT(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.Hs(), false, r => r.Volume, OptionChainIntent.PutFigure)),
                (StringTable.GI(), StringTable.It(), OptionLeg.Put,
                    AddChangeTriggers(CreateFigureColumn(putTemplate, StringTable.Hz(), false, r => r.Change,
                        OptionChainIntent.PutFigure), false)),
                (StringTable.IU(), StringTable.Iu(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.Hy(), false, r => r.Last, OptionChainIntent.PutFigure)),
                (StringTable.StringEntry042(), StringTable.IV(), OptionLeg.Put,
                    CreateFigureColumn(putTemplate, StringTable.HS(), false, r => r.Ticker, OptionChainIntent.PutFigure))
            };

            // Only clones are new to the grid. Designer columns fetched through require are
            // already in Columns and are skipped by the Contains check.
            foreach (var (_, _, _, column) in columns)
            {
                if (!_grid.Columns.Contains(column))
                    _grid.Columns.Add(column);
            }

            // Visibility starts from HiddenByDefault, and ApplySavedLayout may override it below.
            // Each choice gets SaveLayout as its callback.
            foreach (var (key, heading, side, column) in columns)
            {
                column.Visibility = HiddenByDefault.Contains(key) ? Visibility.Collapsed : Visibility.Visible;
                var choice = new ColumnVisibilityItem(key, heading, side, column, SaveLayout);
                Choices.Add(choice);
                _byColumn[column] = choice;
            }

            // Every managed column gets its definition position before the saved layout is
            // applied. If the saved layout is missing or rejected, this order remains in place.
            for (var index = 0; index < Choices.Count; index++)
            {
                Choices[index].Column.DisplayIndex = index;
            }

            // Each column wears the header bar of its side.
            foreach (var choice in Choices)
            {
                choice.Column.HeaderStyle = choice.Side switch
                {
                    OptionLeg.Call => CallHeader,
                    OptionLeg.Put => PutHeader,
                    _ => StrikeHeader
                };
            }

            // Reordering and sorting are switched on for every managed column, including designer
            // columns that may have been declared without them.
            _grid.CanUserReorderColumns = true;
            _grid.CanUserSortColumns = true;
            foreach (var choice in Choices)
                choice.Column.CanUserSort = true;

            // Minimum widths by figure, so no heading is clipped.
            foreach (var choice in Choices)
            {
                // The lookup key is the part after the first dot. A key with no dot has IndexOf
                // -1, so the slice starts at 0 and the whole key is used. A match replaces the
                // MinWidth set by CreateFigureColumn, even when its value is smaller.
                if (LabMinWidths.TryGetValue(choice.Key[(choice.Key.IndexOf('.') + 1) ..], out var width))
                    choice.Column.MinWidth = width;
            }

            _grid.Sorting += OnSorting;
            ApplySavedLayout();
            // The reorder handler is attached only after the restore and this snapshot, so the
            // snapshot is the fallback for the first refused drag.
            _lastGoodOrder = OrderedColumns();

            // Programmatic reorders run while restoring and are ignored; only a genuine
            // move is checked and saved.
            _grid.ColumnReordered += (_, _) => HandleReorder();
        }

        /// <summary>Applies a remembered arrangement. Order and visibility are independent:
        /// a remembered hidden flag hides, and columns the user chose are simply shown.</summary>
        private void ApplySavedLayout()
        {
            // ToDictionary throws if the stored layout holds the same key twice. An empty store
            // leaves the default order and visibility from BuildColumns untouched.
            var remembered = _settings.Columns.ToDictionary(column => column.Key, StringComparer.Ordinal);
            if (remembered.Count == 0)
            {
                return;
            }

            // Positions throughout are fractional: a column missing from the remembered layout
            // takes the place just after the column before it in definition order.
            _restoring = true;
            try
            {
                foreach (var column in Choices)
                {
                    if (remembered.TryGetValue(column.Key, out var saved))
                    {
                        // A remembered column takes its saved flag, except that a column whose
                        // CanHide is false is shown even when saved as hidden.
                        column.IsVisible = saved.Visible || !column.CanHide;
                        continue;
                    }

                    // A column added after the layout was remembered stays hidden unless it is
                    // one shown by default since version 4.
                    if (column.CanHide)
                        column.IsVisible = DeskSettings.ColumnsShownSinceVersion4.Contains(column.Key);
                }

                // Worked example: saved indices A=0 and C=1, with B between them in definition
                // order but not remembered. next goes from -1 to 0 for A, 0.001 for B and 1 for C,
                // so B sorts between A and C. A missing first column gets -0.999 and lands ahead
                // of saved index 0.
                var place = new Dictionary<ColumnVisibilityItem, double>();
                var next = -1.0;
                foreach (var column in Choices)
                {
                    next = remembered.TryGetValue(column.Key, out var saved) ? saved.Index : next + 1e-3;
                    place[column] = next;
                }

                var ordered = Choices
                    .OrderBy(column => place[column])
                    // The definition order only ever breaks a genuine tie.
                    .ThenBy(choice => Choices.IndexOf(choice))
                    .ToList();
                // If the merged order would put a band out of place, the whole saved order is
                // dropped and definition order stays. The saved visibility applied above is kept.
                if (!IsOrdered(ordered.Select(column => column.Side).ToList()))
                    return;
                for (var index = 0; index < ordered.Count; index++)
                {
                    ordered[index].Column.DisplayIndex = index;
                }
            }
            finally
            {
                _restoring = false;
            }
        }

        /// <summary> A reorder made anywhere but inside its own band is refused: the
        /// grid snaps straight back to the last arrangement that kept the bands intact.</summary>
        private void HandleReorder()
        {
            if (_restoring)
                return;

            var ordered = OrderedColumns();
            // Every column OrderedColumns returns is in _byColumn, so this side lookup cannot
            // miss.
            if (!IsOrdered(ordered.Select(column => _byColumn[column].Side).ToList()))
            {
                // Writing DisplayIndex from the snapshot, one column at a time, puts every managed
                // column back. The guard keeps any reorder notification raised by those writes
                // from running this check again or saving.
                _restoring = true;
                try
                {
                    for (var index = 0; index < _lastGoodOrder.Count; index++)
                        _lastGoodOrder[index].DisplayIndex = index;
                }
                finally
                {
                    _restoring = false;
                }
                return;
            }

            // Only an accepted order replaces the snapshot and is saved.
            _lastGoodOrder = ordered;
            SaveLayout();
        }

        /// <summary>True when no column's side comes before the side of the column to its left:
        /// calls, then the strike, then puts.</summary>
        internal static bool IsOrdered(IReadOnlyList<OptionLeg> order)
        {
            // Compares the enum's underlying integer values pairwise, so the allowed band order is
            // OptionLeg's numeric order. An empty or one-item list passes; any single step to a
            // smaller value fails the whole list.
            for (var index = 1; index < order.Count; index++)
            {
                if ((int)order[index] < (int)order[index - 1])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Restricts the result to managed columns, so any other column the grid holds is left out
        /// of checks, snapshots and saves.
        /// </summary>
        private IReadOnlyList<DataGridColumn> OrderedColumns() =>
            _grid.Columns
                .Where(_byColumn.ContainsKey)
                .OrderBy(column => column.DisplayIndex)
                .ToList();

        private void SaveLayout()
        {
            // Skipped while restoring, so a layout that is still being applied is not written
            // back.
            if (_restoring)
                return;

            var ordered = OrderedColumns();
            // Indices are rewritten as 0 to n-1 in current display order, so the fractional places
            // used when loading never reach the store. Visibility is read from the column itself.
            _settings.SetColumns(ordered
                .Select((column, index) =>
                    new DeskColumn(_byColumn[column].Key, index, column.Visibility == Visibility.Visible))
                .ToList());
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // Columns outside the managed set keep the grid's default sorting.
            if (!_byColumn.TryGetValue(e.Column, out var choice))
                return;
            // A figure column has no property to sort by, so the desk runs the cycle itself.
            if (!_byFigure.Contains(e.Column))
                return;

            // Handled stops the grid's own sort, which would find no SortMemberPath on a figure
            // column.
            e.Handled = true;
            var key = choice.Key;
            var current = e.Column.SortDirection;

            // Ascending becomes descending; no direction or descending becomes ascending. Repeated
            // clicks therefore alternate, starting with ascending.
            ApplySort(key, current == ListSortDirection.Ascending);
        }

        /// <summary>Sorts by the named column, descending when asked, and sets the heading
        /// tick itself, clearing it on every other column.</summary>
        internal void ApplySort(string key, bool descending)
        {
            // First throws InvalidOperationException for a key not in Choices.
            var column = Choices.First(item => item.Key == key).Column;
            // The other headers' arrows are cleared by hand, because the handled event skips the
            // grid's own arrow bookkeeping.
            foreach (var other in _grid.Columns)
            {
                if (other != column)
                    other.SortDirection = null;
            }
            column.SortDirection = descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // CustomSort is applied only when the default view is a ListCollectionView; for any
            // other source only the header arrow changes. A new comparer is built on each call
            // with the chosen key and direction.
            if (CollectionViewSource.GetDefaultView(_grid.ItemsSource) is ListCollectionView view)
                view.CustomSort = new FigureComparer(_model, key, descending);
        }

        /// <summary>
        /// Each property reads its ThemedValue's Value at the moment it is accessed.
        /// </summary>
        private static Style CallHeader => CallHeaderThemed.Value;
        private static Style PutHeader => PutHeaderThemed.Value;
        private static Style StrikeHeader => StrikeHeaderThemed.Value;

        // A header as a tinted band under a strong accent rule, a heavy label centred in the column.
        private static Style BuildHeaderStyle(Color background, Color foreground, Color border)
        {
            // The brushes are frozen and the style is sealed, so one style instance can serve
            // every header in its band.
            var style = new Style(typeof(DataGridColumnHeader));
            style.Setters.Add(new Setter(Control.BackgroundProperty, FrozenBrush(background)));
            style.Setters.Add(new Setter(Control.ForegroundProperty, FrozenBrush(foreground)));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, FrozenBrush(border)));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 2)));
            style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
            style.Setters.Add(new Setter(Control.FontSizeProperty, 11.5));
            // A DynamicResourceExtension in the setter keeps the font family looked up from
            // resources at runtime instead of fixing it now.
            style.Setters.Add(new Setter(Control.FontFamilyProperty,
                new DynamicResourceExtension(StringTable.Ha())));
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, 44.0));
            style.Setters.Add(new Setter(FrameworkElement.FlowDirectionProperty, FlowDirection.RightToLeft));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(4, 2, 4, 2)));
            style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // Parsing WrappedHeader builds a fresh DataTemplate for each style built.
            style.Setters.Add(new Setter(ContentControl.ContentTemplateProperty,
                (DataTemplate)XamlReader.Parse(WrappedHeader)));
            // Seal makes the style read-only; no setter can be added after this point.
            style.Seal();
            return style;
        }

        /// <summary>Colour-codes the band captions found under the given element by their text,
        /// for the current theme.</summary>
        public static void ApplyCellTheme(DependencyObject root)
        {
            // Walks the whole visual tree under root and looks only at Borders whose direct child
            // is a TextBlock; every other element is skipped.
            foreach (var cell in Descendants<Border>(root))
            {
                if (!(cell.Child is TextBlock caption))
                    continue;

                (Color Background, Color Foreground)? coded = caption.Text switch
                {
                    var text when text == StringTable.StringEntry222() || text == StringTable.StringEntry223() =>
                        ThemeManager.IsLight
                            ? (Color.FromRgb(200, 230, 201), Color.FromRgb(27, 94, 32))
                            : (Color.FromRgb(23, 69, 51), Color.FromRgb(154, 235, 194)),
                    var text when text == StringTable.StringEntry224() || text == StringTable.StringEntry225() =>
                        ThemeManager.IsLight
                            ? (Color.FromRgb(248, 215, 211), Color.FromRgb(142, 31, 31))
                            : (Color.FromRgb(74, 36, 43), Color.FromRgb(255, 184, 174)),
                    var text when text == StringTable.StringEntry195() || text == StringTable.StringEntry196() =>
                        ThemeManager.IsLight
                            ? (Color.FromRgb(216, 240, 242), Color.FromRgb(6, 94, 102))
                            : (Color.FromRgb(28, 74, 102), Color.FromRgb(156, 238, 244)),
                    _ => null
                };
                // A caption that matches none of the three text pairs yields null and is left
                // unstyled. Colours are chosen from ThemeManager.IsLight at call time, so a later
                // theme change reaches these cells only when this method runs again.
                if (coded is not { } colours)
                    continue;

                cell.Background = FrozenBrush(colours.Background);
                caption.Foreground = FrozenBrush(colours.Foreground);
                caption.FontSize = 12.0;
                // Every caption cell styled here gets the same automation id.
                AutomationProperties.SetAutomationId(cell, StringTable.IW());
            }
        }

        private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
        {
            // Recursive and pre-order: a match is yielded before its own descendants, and the
            // child count is read again on each pass.
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            {
                var child = VisualTreeHelper.GetChild(root, index);
                if (child is T match)
                    yield return match;

                foreach (var descendant in Descendants<T>(child))
                    yield return descendant;
            }
        }

        private static SolidColorBrush FrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            // A frozen brush can no longer change, which lets one instance be shared across
            // elements and threads.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Returns the path of a bound column's Binding. Template columns, unbound columns and
        /// bindings without a path all give the empty string.
        /// </summary>
        private static string BindingPathOf(DataGridColumn column) =>
            column is DataGridBoundColumn { Binding: Binding { Path: { } path } } ? path.Path : string.Empty;

        // Columns the XAML already provides need only their binding; the header, resize
        // bounds, style and context menu are the designer's, untouched.
        private DataGridColumn BindFigure(DataGridColumn column, bool isCall, Func<OptionQuote, string> text)
        {
            // A column that is not bound keeps its existing binding, but it still loses its sort
            // path and joins _byFigure.
            if (column is DataGridBoundColumn bound)
                bound.Binding = FigureBinding(isCall, text);
            // An empty SortMemberPath together with membership in _byFigure routes header clicks
            // to OnSorting and FigureComparer.
            column.SortMemberPath = string.Empty;
            _byFigure.Add(column);
            return column;
        }

        private DataGridColumn BindTheoretical(DataGridColumn column, bool isCall)
        {
            // Both sides get the same header text; the choice heading passed in BuildColumns is
            // kept separately in the choice.
            column.Header = StringTable.StringEntry125();
            return BindFigure(column, isCall, r => r.Theoretical);
        }

        private static DataGridColumn ConfigureStrike(DataGridColumn column, OptionChainFiguresModel model)
        {
            // The strike sorts through the grid's built-in property sort on SortMemberPath. This
            // static method does not add the column to _byFigure, so OnSorting passes it through.
            column.Header = StringTable.StringEntry196();
            column.SortMemberPath = StringTable.Iw();
            column.CanUserSort = true;
            if (column is DataGridBoundColumn bound)
                bound.Binding = new Binding(StringTable.FQ())
                    { Mode = BindingMode.OneWay, Converter = new StrikeTextConverter(model) };
            return column;
        }

        /// <summary>
        /// Read once, when AddChangeTriggers builds each change column's triggers.
        /// </summary>
        public static Color UpColor => ThemePalette.Green;

        public static Color DownColor => ThemePalette.Coral;

        private DataGridColumn AddChangeTriggers(DataGridColumn column, bool isCall)
        {
            // The column object is unchanged; only the element style gains the two direction
            // triggers, added to whatever style the column already has.
            var text = (DataGridTextColumn)column;
            // The cast assumes a text column, which CreateFigureColumn always returns. BasedOn
            // keeps the template's element style beneath the added triggers.
            var style = new Style(typeof(TextBlock), text.ElementStyle);
            // One binding object serves both triggers; each trigger compares the converter's label
            // with its own Value.
            var direction = new Binding(StringTable.FQ()) { Converter = new ChangeConverter(_model, isCall) };
            foreach (var (value, foreground) in new (string, Color)[]
                     { (StringTable.IX(), UpColor), (StringTable.Ix(), DownColor) })
            {
                // Trigger values must equal the strings ChangeDirectionLabel returns. For example,
                // a change of -0.5 gives Ix(), which matches the second trigger and paints
                // DownColor; an empty label matches neither and keeps the inherited foreground.
                var trigger = new DataTrigger { Binding = direction, Value = value };
                trigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, FrozenBrush(foreground)));
                style.Triggers.Add(trigger);
            }

            text.ElementStyle = style;
            return column;
        }

        // Up for a rise, down for a fall, nothing for no change or no figure.
        internal static string ChangeDirectionLabel(decimal? value) => value switch
        {
            > 0 => StringTable.IX(),
            < 0 => StringTable.Ix(),
            _ => string.Empty
        };

        private static DataGridColumn WithSortPath(DataGridColumn column, string path)
        {
            // The grid's own binding is kept; only the sort path is set.
            column.SortMemberPath = path;
            column.CanUserSort = true;
            return column;
        }

        private DataGridColumn CreateFigureColumn(DataGridColumn column, string heading, bool isCall,
            Func<OptionQuote, string> text, OptionChainIntent intent)
        {
            // The template must be a DataGridTextColumn, or the cast throws InvalidCastException.
            var bound = (DataGridTextColumn)column;
            // A new column is made on each call and the template is only read, so several clones
            // share the template's styles by reference.
            var added = new DataGridTextColumn();
            added.Header = heading;
            added.Binding = FigureBinding(isCall, text);
            added.Width = bound.Width;
            // Takes the larger of the template's minimum and MinWidthFor(heading); LabMinWidths in
            // BuildColumns may replace it later.
            added.MinWidth = Math.Max(bound.MinWidth, MinWidthFor(heading));
            added.CellStyle = bound.CellStyle;
            added.ElementStyle = bound.ElementStyle;
            added.HeaderStyle = bound.HeaderStyle;
            added.SortMemberPath = string.Empty;
            // The intent is stored on the column as an attached value for other code to read.
            OptionChainColumn.SetIntent(added, intent);
            _byFigure.Add(added);
            return added;
        }

        // The status cell is drawn as a badge whose background follows whether the side is in the money.
        private DataGridColumn AddMoneynessBadge(DataGridColumn column, bool isCall)
        {
            // As with the change triggers, a new element style is based on the existing one,
            // leaving the template's style unchanged.
            var text = (DataGridTextColumn)column;
            var style = new Style(typeof(TextBlock), text.ElementStyle);
            style.Setters.Add(new Setter(TextBlock.ForegroundProperty, System.Windows.Media.Brushes.White));
            style.Setters.Add(new Setter(TextBlock.FontSizeProperty, 11.0));
            style.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(6, 1, 6, 1)));
            style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
            // The background setter holds a binding, so its value is worked out per row: the
            // converter returns one string when this side's quote is in the money and another
            // otherwise.
            style.Setters.Add(new Setter(TextBlock.BackgroundProperty,
                new Binding(StringTable.FQ())
                {
                    Converter = new FigureConverter(_model, isCall,
                        r => r.InTheMoney ? StringTable.mx() : StringTable.mX())
                }));
            text.ElementStyle = style;
            return column;
        }

        /// <summary>
        /// Every figure binding is one-way over the row and carries its own FigureConverter for the
        /// given side and selector.
        /// </summary>
        private Binding FigureBinding(bool isCall, Func<OptionQuote, string> text) =>
            new Binding(StringTable.FQ()) { Mode = BindingMode.OneWay, Converter = new FigureConverter(_model, isCall, text) };

        /// <summary>
        /// Each base key is stored twice, once under each prefix, so the 11 base keys give 22
        /// entries. Ordinal comparison means stored keys must match exactly.
        /// </summary>
        public static readonly IReadOnlySet<string> HiddenByDefault = new HashSet<string>(
            new[]
            {
                StringTable.IY(), StringTable.Iy(), StringTable.IZ(), StringTable.Iz(), StringTable.iA(), StringTable.ia(),
                StringTable.iB(), StringTable.ib(), StringTable.iC(), StringTable.ic(), StringTable.iD()
            }.SelectMany(key => new[] { StringTable.mW() + key, StringTable.mY() + key }),
            StringComparer.Ordinal);

        /// <summary>Each column's minimum width, by figure, so its heading is never clipped.</summary>
        public static readonly IReadOnlyDictionary<string, double> LabMinWidths =
            new Dictionary<string, double>(StringComparer.Ordinal)
            {
                // Keys are the column names without their side prefix; width is a property of
                // the figure, not the side.
                [StringTable.id()] = 46,
                [StringTable.iE()] = 62,
                [StringTable.ie()] = 48,
                [StringTable.iF()] = 48,
                [StringTable.@if()] = 64,
                [StringTable.iG()] = 64,
                [StringTable.ig()] = 64,
                [StringTable.iH()] = 64,
                [StringTable.ih()] = 56,
                [StringTable.StringEntry004()] = 70
            };

        // One header style per theme, dark first and light second, so a header strip repaints
        // with the rest of the grid.
        private static readonly ThemedValue<Style> CallHeaderThemed = new ThemedValue<Style>(
            () => BuildHeaderStyle(Color.FromRgb(18, 54, 42), Color.FromRgb(191, 235, 211), Color.FromRgb(63, 209, 140)),
            () => BuildHeaderStyle(Color.FromRgb(232, 245, 233), Color.FromRgb(27, 94, 32), Color.FromRgb(46, 125, 50)));
        private static readonly ThemedValue<Style> PutHeaderThemed = new ThemedValue<Style>(
            () => BuildHeaderStyle(Color.FromRgb(56, 29, 35), Color.FromRgb(247, 208, 203), Color.FromRgb(255, 122, 107)),
            () => BuildHeaderStyle(Color.FromRgb(253, 236, 234), Color.FromRgb(142, 31, 31), Color.FromRgb(198, 40, 40)));
        private static readonly ThemedValue<Style> StrikeHeaderThemed = new ThemedValue<Style>(
            () => BuildHeaderStyle(Color.FromRgb(21, 48, 70), Color.FromRgb(127, 227, 236), Color.FromRgb(12, 182, 196)),
            () => BuildHeaderStyle(Color.FromRgb(238, 241, 244), Color.FromRgb(6, 94, 102), Color.FromRgb(8, 128, 139)));

        // Sorts rows by one side's figure; rows without the figure go last, ties fall back to the strike.
        private sealed class FigureComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Each comparison rebuilds both rows' figures from the model, so a sort costs two row
            /// builds per comparison.
            /// </summary>
            private readonly OptionChainFiguresModel _model;
            private readonly bool _descending;
            private readonly bool _isCall;
            private readonly string _figure;

            public FigureComparer(OptionChainFiguresModel model, string key, bool descending)
            {
                _model = model;
                _descending = descending;
                // The side comes from the key's prefix: a key starting with mW() is a call, and
                // any other key is read as the put side.
                _isCall = key.StartsWith(StringTable.mW(), StringComparison.Ordinal);
                // The figure is the key after its first dot, the same slice BuildColumns uses for
                // LabMinWidths.
                _figure = key[(key.IndexOf('.') + 1)..];
            }

            public int Compare(object x, object y)
            {
                // Anything that is not a strike row compares equal.
                if (!(x is OptionStrikeRow left) || !(y is OptionStrikeRow right))
                    return 0;

                // The ticker figure compares text ordinally and has no strike tie-break.
                if (_figure == StringTable.JA())
                {
                    var leftTicker = _model.BuildOptionRow(left, _isCall).Ticker;
                    var rightTicker = _model.BuildOptionRow(right, _isCall).Ticker;
                    return _descending
                        ?  string.CompareOrdinal(rightTicker, leftTicker)
                        : string.CompareOrdinal(leftTicker, rightTicker);
                }

                // GetValueOrDefault yields null for a figure the row lacks.
                var leftValue = _model.BuildOptionRow(left, _isCall).Numbers.GetValueOrDefault(_figure);
                var rightValue = _model.BuildOptionRow(right, _isCall).Numbers.GetValueOrDefault(_figure);

                // When both values are present, they are ordered by value with ties broken by
                // strike, and the whole result is negated for descending. Equal values therefore
                // list strikes from high to low when descending.
                if (leftValue is not null && rightValue is not null)
                {
                    int sign = leftValue.Value.CompareTo(rightValue.Value);
                    if (sign == 0)
                        sign = left.Strike.CompareTo(right.Strike);
                    return _descending ? -sign : sign;
                }

                // When one value is missing, the row that has a value sorts first in both
                // directions, because this branch is not negated. Left 3 against right null
                // returns -1 either way.
                if (leftValue is not null)
                    return -1;
                if (rightValue is not null)
                    return 1;
                // When both are missing, rows fall back to ascending strike whatever the
                // direction.
                return left.Strike.CompareTo(right.Strike);
            }
        }

        /// <summary>The strike cell: the strike text, marked when the row is the max-pain row.</summary>
        internal sealed class StrikeTextConverter : System.Windows.Data.IValueConverter
        {
            private readonly OptionChainFiguresModel _model;

            public StrikeTextConverter(OptionChainFiguresModel model) => _model = model;

            /// <summary>
            /// Anything that is not a row shows the same fallback text FigureConverter uses.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is not OptionStrikeRow row ? StringTable.StringEntry329() : StrikeTextFor(row, _model.IsMaxPainRow(row));

            /// <summary>
            /// The max-pain mark is appended to the strike text as a suffix.
            /// </summary>
            internal static string StrikeTextFor(OptionStrikeRow row, bool maxPain) =>
                maxPain ? row.StrikeText + StringTable.mw() : row.StrikeText;

            /// <summary>
            /// The strike binding is one-way, so nothing is ever written back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }

        /// <summary>Up, down or nothing for one side's change, read by the change column's triggers.</summary>
        private sealed class ChangeConverter : System.Windows.Data.IValueConverter
        {
            private readonly OptionChainFiguresModel _model;
            private readonly bool _isCall;

            public ChangeConverter(OptionChainFiguresModel model, bool isCall)
            {
                _model = model;
                _isCall = isCall;
            }

            /// <summary>
            /// A non-row yields the empty label, which matches neither change trigger.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is not OptionStrikeRow row ? string.Empty : ChangeDirectionLabel(_model.BuildOptionRow(row, _isCall).ChangeValue);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }

        /// <summary>One side's figure of a row, as text.</summary>
        private sealed class FigureConverter : System.Windows.Data.IValueConverter
        {
            private readonly OptionChainFiguresModel _model;
            private readonly bool _isCall;
            private readonly Func<OptionQuote, string> _text;

            public FigureConverter(OptionChainFiguresModel model, bool isCall, Func<OptionQuote, string> text)
            {
                _model = model;
                _isCall = isCall;
                _text = text;
            }

            /// <summary>
            /// The cell text is whatever the selector returns for this side's quote, built from the
            /// model at conversion time.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                value is not OptionStrikeRow row ? StringTable.StringEntry329() : _text(_model.BuildOptionRow(row, _isCall));

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                Binding.DoNothing;
        }
    }
}
