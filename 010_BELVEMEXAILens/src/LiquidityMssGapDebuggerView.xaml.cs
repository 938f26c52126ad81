using System.Windows;
using System.Windows.Controls;

namespace BELVEMEX.AI.Lens;

/// <summary>The LMG panel; the settings window hides its level list.</summary>
internal partial class LiquidityMssGapDebuggerView : UserControl
{
    public LiquidityMssGapDebuggerView() => InitializeComponent();

    public bool ShowLevelList
    {
        get => LevelList.Visibility == Visibility.Visible;
        set => LevelList.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }
}
