using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Base;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Commands;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>Drives the paste-your-licence window.</summary>
/// <remarks>
/// It owns no clipboard handling of its own: the launcher window hands it a copy
/// delegate, so this class never imports WPF's clipboard and stays testable.
/// </remarks>
internal sealed class ActivationViewModel : ViewModelBase
{
    /// <summary>
    /// At 50 ms between tries, a failing copy blocks the calling thread for about half a second in
    /// all.
    /// </summary>
    private const int CopyAttempts = 10;

    private readonly LensActivation _activation;
    private readonly Action<string> _copyToClipboard;

    private string _licenseText = string.Empty;
    private string _status = string.Empty;
    private bool _statusIsError;
    private bool _isBusy;

    /// <summary>Raised once the licence is accepted, with the check's result, so the window can move on.</summary>
    public event Action<ActivationResult>? Activated;

    /// <summary>
    /// A non-null notice starts the window with an error message, for example why an earlier
    /// licence was refused.
    /// </summary>
    public ActivationViewModel(LensActivation activation, Action<string> copyToClipboard, string? notice = null)
    {
        _activation = activation ?? throw new ArgumentNullException(nameof(activation));
        _copyToClipboard = copyToClipboard ?? throw new ArgumentNullException(nameof(copyToClipboard));

        ActivateCommand = new AsyncRelayCommand(ActivateAsync, CanActivate);
        CopyCommand = new RelayCommand(CopyMachineCode);

        if (notice is not null)
        {
            SetStatus(notice, isError: true);
        }
    }

    /// <summary>The customer's Machine Code, shown and copied.</summary>
    public string MachineCode => _activation.MachineCode;

    /// <summary>The product's display name.</summary>
    public string AppName => _activation.App.DisplayName;

    /// <summary>The product's tagline, from <see cref="BELVEMEX.AI.Licensing.Desktop.LicensedApp"/>.</summary>
    public string AppTagline => _activation.App.StartTagline;

    /// <summary>The window title bar, naming the product.</summary>
    public string WindowTitle => $"{AppName} - {Appearance.ActivationTitle}";

    /// <summary>The activation window's icon, from <see cref="BELVEMEX.AI.Licensing.Desktop.LicensedApp"/>.</summary>
    public ImageSource? AppIcon => _activation.App.Icon;

    /// <summary>The product's logo.</summary>
    public ImageSource? AppLogo => _activation.App.Logo;

    /// <summary>What the customer pasted; <c>Activate</c> is disabled while it is empty.</summary>
    public string LicenseText
    {
        get => _licenseText;
        set
        {
            // A null paste is stored as empty text, so CanActivate can trim it without a null
            // check.
            if (SetProperty(ref _licenseText, value ?? string.Empty))
            {
                ActivateCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>Why the licence was refused, or a short confirmation.</summary>
    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>Whether <see cref="Status"/> is a refusal; the window colours accordingly.</summary>
    public bool StatusIsError
    {
        get => _statusIsError;
        private set => SetProperty(ref _statusIsError, value);
    }

    /// <summary>True while the check is running; it disables Activate.</summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                // WPF buttons do not re-query predicates by themselves: without this,
                // Activate stays disabled after the first check.
                ActivateCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public AsyncRelayCommand ActivateCommand { get; }

    public RelayCommand CopyCommand { get; }

    /// <summary>
    /// IsBusy is set first, so a second click cannot start another check while this one runs.
    /// </summary>
    private async Task ActivateAsync(CancellationToken cancellationToken)
    {
        IsBusy = true;
        SetStatus(Appearance.VerificationInProgress, isError: false);

        try
        {
            // Exceptions from the check pass through to the command. The finally block still
            // clears IsBusy, so Activate is enabled again.
            ActivationResult result = await _activation.ActivateAsync(LicenseText, cancellationToken);
            SetStatus(result.Message, isError: !result.Succeeded);

            // Activated fires only on success, after the message is set, so the window shows the
            // confirmation before it moves on.
            if (result.Succeeded)
            {
                Activated?.Invoke(result);
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The error flag is set before the text, so the new message never appears in the colour of the
    /// old one.
    /// </summary>
    private void SetStatus(string message, bool isError)
    {
        StatusIsError = isError;
        Status = message;
    }

    /// <summary>
    /// Whitespace-only input counts as empty and keeps Activate disabled.
    /// </summary>
    private bool CanActivate() => !_isBusy && _licenseText.Trim().Length > 0;

    private void CopyMachineCode(object? _)
    {
        if (TryCopy())
        {
            SetStatus(Appearance.MachineCodeCopied, isError: false);
        }
        else
        {
            SetStatus(Appearance.MachineCodeCopyFailed, isError: true);
        }
    }

    /// <summary>
    /// Only ExternalException is retried. Any other failure from the copy delegate passes through
    /// at once.
    /// </summary>
    private bool TryCopy()
    {
        // The clipboard is a process-wide resource briefly held by other apps, so a
        // single attempt can throw; retry a few times before giving up.
        for (int attempt = 0; attempt < CopyAttempts; attempt++)
        {
            try
            {
                _copyToClipboard(MachineCode);
                return true;
            }
            catch (ExternalException)
            {
                Thread.Sleep(50);
            }
        }

        return false;
    }
}
