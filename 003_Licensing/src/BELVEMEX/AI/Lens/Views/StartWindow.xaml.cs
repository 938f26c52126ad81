/*
 * Builds the start window and binds its XAML to the activation view model.
 */
namespace BELVEMEX.AI.Lens.Views;
using BELVEMEX.AI.Lens.Activation;

internal partial class StartWindow{
public StartWindow(ActivationViewModel viewModel){
InitializeComponent();
DataContext=viewModel;
}
}
