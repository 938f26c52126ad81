/*
 * Fixed ARGB hex strings for status messages by severity; these constants are not adapted to the
 * theme here.
 */
using BELVEMEX.AI.Enterprise.Ict.Presentation.Theming;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public static class StatusColors
{
    public const string Info    = "#FF546E7A";
    public const string Success = "#FF2E7D32";
    public const string Warn    = "#FFE65100";
    public const string Error   = "#FFC62828";
}
