namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>
/// Lookback, in months, behind an annualized HV figure.
/// </summary>
public enum IranHvWindow
{
    /// <summary>
    /// Values are the month counts themselves, so casting to int gives the lookback length.
    /// </summary>
    ThreeMonths = 3,
    SixMonths = 6,
    TwelveMonths = 12
}
