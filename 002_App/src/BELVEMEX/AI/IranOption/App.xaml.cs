using System.IO;
using System.Windows;
using App.Core;
using App.OptionPayoff;
using Localization;

namespace BELVEMEX.AI.IranOption;

public partial class App : Application
{
    private FileWatch? _watch;

    public App() => ThemeManager.SetTheme(DeskSettings.Load(AppConstants.Folder).LightTheme);

    protected override void OnExit(ExitEventArgs e)
    {
        _watch?.Dispose();
        _session?.Dispose();
        base.OnExit(e);
    }
    internal static Uri ResolveServerUri(string? overrideValue)
    {
        // A parseable absolute address that is not https falls back to the default server; a blank
        // or unparseable value is passed on to Endpoint unchanged.
        if (Uri.TryCreate(overrideValue?.Trim(), UriKind.Absolute, out var configured) && configured.Scheme != Uri.UriSchemeHttps)
            return AppConstants.Descriptor.DefaultServer;
        return AppConstants.Descriptor.Endpoint(overrideValue);
    }

    private void Close(Window window, string message)
    { _watch?.Dispose(); _watch = null; _session?.Dispose(); _session = null; Show(message); window.Close(); }

    private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        try
        {
            Directory.CreateDirectory(AppConstants.Folder);
            // Each entry is a UTC round-trip timestamp, the exception type and message, then the
            // stack trace on its own line.
            File.AppendAllText(Path.Combine(AppConstants.Folder, StringTable.StringEntry032()), $"{DateTimeOffset.UtcNow:O}  {e.Exception.GetType().Name}  {e.Exception.Message}{Environment.NewLine}{e.Exception.StackTrace}{Environment.NewLine}");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        MessageDialogs.ShowMessage(StringTable.StringEntry036() + e.Exception.Message, AppConstants.Descriptor.DisplayName, MainWindow);
        // Marking it handled keeps the application running after the dialog.
        e.Handled = true;
    }
}
