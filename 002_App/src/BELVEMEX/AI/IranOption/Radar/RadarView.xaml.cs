using System.Windows.Controls;

namespace BELVEMEX.AI.IranOption.Radar;

/// <summary>The radar wizard's page; its data context is the desk's radar view model.</summary>
internal partial class RadarView : UserControl
{
    public RadarView() => InitializeComponent();
}
