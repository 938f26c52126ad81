namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>
/// Ordered from whole-document faults to single-field faults; a row failing any of these is
/// refused, not repaired.
/// </summary>
public enum TsetmcParseFailure
{
    NotJson,
    MissingRoot,
    EmptyMarketWatch,
    RowNotObject,
    /// <summary>
    /// A required wire field is absent from a
    /// row. This is a route/schema fault (or a shape this module does not
    /// trust), deliberately NOT a market condition: the module refuses the
    /// row outright and never substitutes a reading for it. A missing strike
    /// is the load-bearing instance — substituting a reading there is a
    /// money-producing lie, because moneyness, breakeven, the chain filter,
    /// every scanner family the scanner builds, the pricing lab, AND the
    /// live monitor all read <c>Strike</c> off this snapshot.
    /// </summary>
    MissingField,
    /// <summary>
    /// The field is present but of an unexpected JSON kind, kept apart from MissingField.
    /// </summary>
    WrongFieldKind
}
