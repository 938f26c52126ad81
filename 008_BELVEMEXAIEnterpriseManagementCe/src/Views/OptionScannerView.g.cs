using System.Linq;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views
{
    public partial class OptionScannerView : System.Windows.Controls.UserControl
    {
        BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel? _scanner;

        public OptionScannerView()
        {
            InitializeComponent();
            DataContextChanged += (_, _) => Attach(DataContext as BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel);
            Unloaded += (_, _) => Attach(null);
            Loaded += (_, _) => Attach(DataContext as BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel);
        }

        void Attach(BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel? scanner)
        {
            if (ReferenceEquals(scanner, _scanner)) return;
            if (_scanner is not null) _scanner.PropertyChanged -= OnScannerChanged;
            _scanner = scanner;
            if (scanner is null) return;
            scanner.PropertyChanged += OnScannerChanged;
            ApplyColumns();
            SyncSortGlyph();
        }

        void OnScannerChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel.ShowsTargetColumns)
                or nameof(BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel.ShowsBudgetColumn)
                or nameof(BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels.OptionScannerViewModel.ShowsRangeColumns))
                Dispatcher.Invoke(ApplyColumns);
        }

        void ApplyColumns()
        {
            var scanner = _scanner;
            if (scanner is null) return;
            var targetVisibility = scanner.ShowsTargetColumns
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
            ScanTargetProfitColumn.Visibility = targetVisibility;
            ScanTargetDistanceColumn.Visibility = targetVisibility;
            ScanBudgetColumn.Visibility = scanner.ShowsBudgetColumn
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
            var rangeVisibility = scanner.ShowsRangeColumns
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
            ScanRangeScoreColumn.Visibility = rangeVisibility;
            ScanRangeFloorColumn.Visibility = rangeVisibility;
            ScanRangeCeilingColumn.Visibility = rangeVisibility;
            ScanRangeWorstColumn.Visibility = rangeVisibility;
        }

        void ScannerResultsGrid_Sorting(
            object sender,
            System.Windows.Controls.DataGridSortingEventArgs e)
        {
            e.Handled = true;
            if (_scanner is null
                || !TryMapScannerSort(e.Column.SortMemberPath, out var sort))
                return;
            var option = _scanner.SortOptions.FirstOrDefault(x => x.Sort == sort);
            if (option is not null) _scanner.SelectedSort = option;
            SyncSortGlyph();
        }

        void ScannerSortCombo_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e) => SyncSortGlyph();

        public void SyncSortGlyph()
        {
            if (ScannerResultsGrid is null || _scanner is null) return;
            var sort = _scanner.SelectedSort.Sort;
            foreach (var column in ScannerResultsGrid.Columns)
            {
                column.SortDirection =
                    TryMapScannerSort(column.SortMemberPath, out var col) && col == sort
                        ? SortDirectionFor(sort)
                        : null;
            }
        }

        static System.ComponentModel.ListSortDirection SortDirectionFor(
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort sort) => sort is
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.LeggingCost or
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.NearestExpiry
                ? System.ComponentModel.ListSortDirection.Ascending
                : System.ComponentModel.ListSortDirection.Descending;

        internal static bool TryMapScannerSort(
            string? memberPath,
            out BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort sort)
        {
            sort = memberPath switch
            {
                "Candidate.ReturnOnRisk" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.ReturnOnRisk,
                "Candidate.ProbabilityOfProfit" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.Probability,
                "Candidate.ExpectedValue" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.ExpectedValue,
                "Candidate.Metrics.MaxProfit" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.MaxProfit,
                "Candidate.Metrics.LeggingCostUsd" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.LeggingCost,
                "Candidate.DaysToExpiry" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.NearestExpiry,
                "Candidate.ProfitAtTarget" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.ProfitAtTarget,
                "Candidate.Range.Score" => BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort.RangeResult,
                _ => (BELVEMEX.AI.Enterprise.Library.Models.Options.OptionScanSort)(-1)
            };
            return System.Enum.IsDefined(sort);
        }
    }
}
