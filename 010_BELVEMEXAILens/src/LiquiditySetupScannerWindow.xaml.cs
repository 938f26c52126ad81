/*
 * A window that shows the given liquidity-setup scanner view model through its bindings, setting
 * it as DataContext after the XAML loads.
 */
using System.Windows;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

namespace BELVEMEX.AI.Lens;

/// <summary>The watchlist liquidity-setup scanner MainWindow opens.</summary>
internal partial class LiquiditySetupScannerWindow : Window
{
    public LiquiditySetupScannerWindow(LiquiditySetupScannerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
