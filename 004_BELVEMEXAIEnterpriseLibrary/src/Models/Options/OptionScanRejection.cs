namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Canonical constants for <see cref="OptionScanResult.RejectionCategory"/> — defined
/// at least once here in the shared models library so both <c>IssuanceViability.Evaluate</c>
/// (IssuanceGate.cs) and <c>OptionStrategyRecosting.IsViable</c>
/// (OptionStrategyRecosting.cs) reference the same string instance (no drifting duplicate
/// literals between the two gate layers).
/// </summary>
public static class OptionScanRejection
{
    public const string MissingContract = "قرارداد یا قیمت موجود نیست";
    public const string Liquidity = "نقدشوندگی (OI/حجم/اسپرد)";
    public const string UnboundedRisk = "زیان کران\u200Cناپذیر";
    public const string ReturnOnRisk = "بازده به ریسک";
    public const string MaxLossCap = "سقف زیان دلاری";
    public const string Probability = "احتمال سود";
    public const string LeggingCost = "هزینهٔ عبور از اسپرد";
    public const string Budget = "عبور از بودجه";
    public const string InvalidTarget = "قیمت هدف نامعتبر";
    public const string InsufficientData = "داده ناکافی";
    public const string FeePolicyIncomplete = "سیاست کارمزد ناقص";
    public const string UnsupportedFamily = "خانوادهٔ پشتیبانی\u200Cنشده";

    /// <summary>The structure's single nearest expiry fell outside <c>MinDte</c>/<c>MaxDte</c>
    /// (see <c>OptionStrategyUnit.Nearest</c>) — qualification is "a good calendar
    /// exists inside the window", not two legs each separately needing to pass it.</summary>
    public const string DteOutOfRange = "سررسید بیرون بازه";

    /// <summary>"No real profit between the two breakevens today" — an entry at a specific
    /// target can be fine (<c>EntryViable</c>) while contributing nothing at every
    /// single other price (<c>RangeViability</c>).</summary>
    public const string RangeNoProfit = "در بازهٔ قیمت شما سود نمی\u200Cدهد";
}
