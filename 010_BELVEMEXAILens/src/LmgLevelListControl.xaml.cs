namespace BELVEMEX.AI.Lens;

/// <summary>The LMG level list; MainWindow lets it grow to its content.</summary>
internal partial class LmgLevelListControl
{
    public LmgLevelListControl() => InitializeComponent();
}
