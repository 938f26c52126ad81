/*
 * Shared look and placement for option dialogs. One frozen drop shadow is reused by every dialog,
 * and AttachOwner picks the window a dialog belongs to.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Helpers;

public static class OptionDialogLook
{
    public static DropShadowEffect Shadow { get; } = CreateShadow();

    private static DropShadowEffect CreateShadow()
    {
        var shadow = new DropShadowEffect
        {
            BlurRadius = 20,
            ShadowDepth = 2,
            Opacity = 0.38,
            Color = Color.FromArgb(0xFF, 0x26, 0x32, 0x38),
        };
        shadow.Freeze();
        return shadow;
    }

    public static void AttachOwner(Window dialog)
    {
        // The active window other than the dialog wins, then the application's main window.
        var owner = (System.Windows.Application.Current?.Windows.OfType<Window>()
                        .FirstOrDefault(w => w.IsActive && w != dialog))
                    ?? System.Windows.Application.Current?.MainWindow;
        // A missing, unloaded or minimized owner is not used, and the dialog is centred on screen
        // without an owner.
        if (owner is null || ReferenceEquals(owner, dialog) || !owner.IsLoaded
                || owner.WindowState == WindowState.Minimized)
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        else
            dialog.Owner = owner;
    }
}
