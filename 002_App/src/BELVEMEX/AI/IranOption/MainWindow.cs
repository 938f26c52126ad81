using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App.OptionPayoff;

namespace BELVEMEX.AI.IranOption;

internal partial class MainWindow : Window
{
    public OptionDeskViewModel Desk { get; }

    /// <summary>
    /// Chain-ladder column preferences.
    /// </summary>
    internal ColumnManager Columns { get; }

    private bool _refreshing;

    private DateTime _lastRefresh;

    private App.Core.OptionMarginCard _marginCard;

    private App.Core.StrategyRowsController _marginRows;

    internal const string ThemeSwitchTip = "تم برنامه؛ انتخاب ذخیره می\u200Cشود و با باز شدن دوبارهٔ برنامه اعمال می\u200Cشود.";

    private async void StrikeCell_Click(object sender, MouseButtonEventArgs e)
    {
        // Clicks outside a strike-side cell are ignored.
        if (FindStrikeRow(e.OriginalSource as DependencyObject) is not { } hit)
        {
            return;
        }

        try
        {
            // Cancellation when the window's token fires is swallowed because this is an async
            // void handler.
            await Desk.ContractPage.A(hit.Item1, hit.Item2, _cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task RefreshChainEditsAsync()
    {
        // Edit data is fetched only when at least one visible column's key ends in "Edit" (ordinal
        // compare); otherwise the extra call is skipped.
        if (!Columns.Choices.Any(k => k.Key.EndsWith("Edit", StringComparison.Ordinal) && k.IsVisible))
        {
            return;
        }

        try
        {
            await Desk.LabChain.B(_cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
