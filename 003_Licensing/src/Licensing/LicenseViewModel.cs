using System;
using System.Globalization;
using System.Windows.Media;

namespace Licensing;

using PlanKind = Plan;

/// <summary>The parts of the licence the Welcome screen shows.</summary>
/// <remarks>
/// Built from a <see cref="License"/> rather than from the raw token, so the window never
/// parses the licence itself and the figures stay testable.
/// </remarks>
internal sealed class LicenseViewModel
{
    private License _license;
    private string _machineCode;
    private DateTimeOffset? _renewsOn;
    private Version _appVersion;
    private readonly ProductProfile _app;

    public LicenseViewModel(License license, string machineCode, DateTimeOffset? renewsOn, Version appVersion, ProductProfile? app = null)
    {
        _license = license;
        _machineCode = machineCode;
        _renewsOn = renewsOn;
        _appVersion = appVersion;
        // With no profile given, the Lens profile is used.
        _app = app ?? ProductProfile.Lens;
    }

    /// <summary>The product's display name.</summary>
    public string AppName => _app.DisplayName;

    /// <summary>The Welcome window's title bar, naming the product.</summary>
    public string WindowTitle => $"{AppName} - {Appearance.WindowTitle}";

    /// <summary>The Welcome window's icon, from <see cref="ProductProfile"/>.</summary>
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
            PlanKind.Monthly => Appearance.PlanMonthly,
            PlanKind.Yearly => Appearance.PlanYearly,
            PlanKind.Monthly1USD => Appearance.PlanMonthlyUsd,
            PlanKind.Yearly19USD => Appearance.PlanYearlyUsd,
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
    public static LicenseViewModel FromActivation(LicenseClient client, License license) =>
        new(
            license,
            client.MachineCode,
            client.Clock.Now,
            client.AppVersion,
            client.App);
}
