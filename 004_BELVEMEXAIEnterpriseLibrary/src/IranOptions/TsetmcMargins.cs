using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// One part of a structure's deposit, produced by a single margin rule.
/// </summary>
/// <remarks>
/// <see cref="Rule"/> is the rule that produced the part, <see cref="ShortKey"/>
/// the short leg it applies to, <see cref="WithKey"/> the leg it is paired with,
/// <see cref="Contracts"/> the number of contracts counted and <see cref="Amount"/>
/// the resulting amount.
/// </remarks>
public sealed record TsetmcMarginPart(
    TsetmcMarginRule Rule,
    string ShortKey,
    string WithKey,
    decimal Contracts,
    decimal Amount);

/// <summary>
/// The exchange's required collateral deposit for a whole structure, and the
/// per-leg breakdown. See <see cref="TsetmcMarginPart"/> for <see cref="Parts"/>.
/// </summary>
public sealed record TsetmcStructureMargin(
    decimal Total,
    decimal IfEveryShortNaked,
    decimal PremiumReceived,
    decimal Maintenance,
    IReadOnlyList<TsetmcMarginPart> Parts,
    IReadOnlyDictionary<string, TsetmcShortMargin> NakedPerContract,
    IReadOnlyDictionary<string, decimal> ByShortLeg,
    bool Simplified)
{
    /// <summary>The "ضمانت - خالص از پرمیوم" line: the deposit total minus the
    /// premium already received.</summary>
    public decimal NetOfPremium => Total - PremiumReceived;
}
