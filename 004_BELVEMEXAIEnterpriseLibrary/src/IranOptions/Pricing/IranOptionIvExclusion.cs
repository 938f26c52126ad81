namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>
/// Why a contract has no usable implied volatility. <see cref="IranOptionIvExclusion.None"/> means IV was
/// computed; anything else means it failed a mandatory precondition and is left absent — never zero.
/// Old snapshots deserialize this as <see cref="IranOptionIvExclusion.None"/> (zero), the prior "no
/// exclusion badge" behaviour.
/// </summary>
public enum IranOptionIvExclusion
{
    /// <summary>
    /// Values are explicit because snapshots persist them as numbers; renumbering would misread
    /// stored rows.
    /// </summary>
    None = 0,
    EmptyBook = 1,
    OneSidedBook = 2,
    CrossedBook = 3,
    NonPositiveTimeToExpiry = 4,
    NonPositiveSpot = 5,
    NonPositiveStrike = 6,
    NonPositivePrice = 7,
    BelowNoArbitrageBound = 8,
    AboveNoArbitrageBound = 9,
    VolatilityOutOfRange = 10,
    NonFiniteInput = 11,
    InvalidSettings = 12
}
