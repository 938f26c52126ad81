namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Contract size of one option contract, kept here instead of restating the literal everywhere.
/// </summary>
public static class OptionContractSpec
{
    /// <summary>Per contract size in coins.</summary>
    public const decimal CoinsPerContract = 1m;
}
