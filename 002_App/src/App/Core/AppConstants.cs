/*
 * Shared settings for the desktop app: the licensed-app descriptor, a per-user local data folder
 * named by its settings folder, the assembly version and a ten-second failure backoff.
 */
using System.IO;
using BELVEMEX.AI.Licensing.Desktop;

namespace App.Core;

internal static class AppConstants
{
    public const string DataSourceVariable = "BELVEMEX_IRAN_OPTION_DATA";

    public static LicensedApp Descriptor => LicensedApp.IranOption;
    public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Descriptor.SettingsFolder);
    /// <summary>
    /// An assembly with no version reads as 0.0.
    /// </summary>
    public static Version Version => typeof(AppConstants).Assembly.GetName().Version ?? new(0, 0);
    public static readonly TimeSpan FailureBackoff = TimeSpan.FromSeconds(10);
}
