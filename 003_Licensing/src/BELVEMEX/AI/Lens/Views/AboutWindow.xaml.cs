namespace BELVEMEX.AI.Lens.Views;
using Licensing;
using System.Windows;

internal partial class AboutWindow{
/// <summary>
/// Binds the window to the shared license view model.
/// </summary>
public AboutWindow(LicenseViewModel viewModel){
InitializeComponent();
DataContext=viewModel;
}
}
