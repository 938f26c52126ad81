using System.Windows.Controls;

namespace BELVEMEX.AI.IranOption.Chain;

/// <summary>The contract page above the chain; its data context is the desk's contract page view model.</summary>
internal partial class LabContractView : UserControl
{
    public LabContractView() => InitializeComponent();
}
