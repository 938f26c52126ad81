namespace App.OptionPayoff;

/// <summary>
/// One contract shown in a strike's label: its name, its premium, and whether it is bought.
/// </summary>
internal sealed record class OptionContract(string Name, string Premium, bool Buy);
