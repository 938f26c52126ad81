using System;
using System.Globalization;
using System.Windows.Media;
using BELVEMEX.AI.Licensing;
using BELVEMEX.AI.Licensing.Desktop;

namespace BELVEMEX.AI.Lens.Activation;

using PlanKind = BELVEMEX.AI.Licensing.LicensePlan;

/// <summary>The parts of the licence the Welcome screen shows.</summary>
/// <remarks>
/// Built from a <see cref="LicenseData"/> rather than from the raw token, so the window never
/// parses the licence itself and the figures stay testable.
/// </remarks>
internal sealed class AboutViewModel
{
    private LicenseData _license;
    private string _machineCode;
    private DateTimeOffset? _renewsOn;
    private Version _appVersion;
    private readonly LicensedApp _app;

    public AboutViewModel(LicenseData license, string machineCode, DateTimeOffset? renewsOn, Version appVersion, LicensedApp? app = null)
    {
        _license = license;
        _machineCode = machineCode;
        _renewsOn = renewsOn;
        _appVersion = appVersion;
        // With no profile given, the Lens profile is used.
        _app = app ?? LicensedApp.Lens;
    }

    /// <summary>The product's display name.</summary>
    public string AppName => _app.DisplayName;

    /// <summary>The Welcome window's title bar, naming the product.</summary>
    public string WindowTitle => $"{AppName} - {Appearance.WindowTitle}";

    /// <summary>The Welcome window's icon, from <see cref="LicensedApp"/>.</summary>
    public ImageSource? AppIcon => _app.Icon;

    /// <summary>The product's logo.</summary>
    public ImageSource? AppLogo => _app.Logo;

    public string Customer => _license.Customer;

    public string LicenseId => _license.IdText;

    /// <summary>
    /// Plans without a named label show their enum name, so new plan values still display.
    /// </summary>
    public string Plan =>
        _license.Plan switch
        {
            PlanKind.OneMonth => Appearance.PlanMonthly,
            PlanKind.TwelveMonths => Appearance.PlanYearly,
            _ => _license.Plan.ToString(),
        };

    /// <summary>
    /// Dates use the invariant culture, so the layout depends only on Appearance.DateFormat and not
    /// on the machine locale.
    /// </summary>
    public string Issued => _license.IssuedUtc.ToString(Appearance.DateFormat, CultureInfo.InvariantCulture);

    public string Expires => _license.ExpiresUtc.ToString(Appearance.DateFormat, CultureInfo.InvariantCulture);

    /// <summary>
    /// Counts days from the renewal moment given, not from the current time. With no moment, it
    /// shows the "unknown" text.
    /// </summary>
    public string DaysLeft
    {
        get
        {
            if (_renewsOn is not { } at)
            {
                return Appearance.DaysLeftUnknown;
            }

            // Ceiling, so a part-day left still counts as a day.
            int days = (int) Math.Ceiling((_license.ExpiresUtc - at).TotalDays);
            // For example, 10.25 days left rounds up to 11. An expired licence shows 0, never a
            // negative number.
            return string.Create(CultureInfo.InvariantCulture, $"{Math.Max(0, days)}{Appearance.DaysLeftUnits}");
        }
    }

    public string MachineCode => _machineCode;

    public string Version => _appVersion.ToString(3);

    public string MoveHelp => Appearance.MoveHelp;

    /// <summary>The figures for a verified licence, dated by the client's clock.</summary>
    public static AboutViewModel FromActivation(LensActivation client, LicenseData license) =>
        new(
            license,
            client.MachineCode,
            client.Clock.Now,
            client.AppVersion,
            client.App);
}
