/*
 * Builds the about window and binds its XAML to the given view model.
 */
namespace BELVEMEX.AI.Lens.Views;
using BELVEMEX.AI.Lens.Activation;
using System.Windows;

internal partial class AboutWindow{
public AboutWindow(AboutViewModel viewModel){
InitializeComponent();
DataContext=viewModel;
}
}
