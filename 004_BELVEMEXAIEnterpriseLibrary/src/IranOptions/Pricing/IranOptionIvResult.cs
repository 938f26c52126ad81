namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>
/// Outcome of valuing one contract from its observed price. Either
/// <see cref="ImpliedVol"/> and <see cref="Greeks"/> are populated together,
/// or <see cref="Reason"/> says why they could not be and both are
/// <c>null</c>. A row is never half-filled.
/// </summary>
/// <param name="ImpliedVol">Decimal volatility, e.g. <c>0.25</c> is 25%.</param>
/// <param name="Greeks">Present exactly when the implied volatility is.</param>
/// <param name="Mid">The single price that drove the solve, for audit.</param>
/// <param name="Reason">Why no value was produced; <see cref="IranOptionIvExclusion.None"/> on success.</param>
/// <param name="Settings">The two pricing settings the value is conditioned on.</param>
public sealed record IranOptionIvResult(
    double? ImpliedVol,
    IranOptionGreeks? Greeks,
    double? Mid,
    IranOptionIvExclusion Reason,
    IranOptionPricingSettings Settings)
{
    /// <summary>True exactly when an implied volatility was produced.</summary>
    public bool HasIv => ImpliedVol.HasValue;
}
