/*
 * Per-row validation problems in a marketwatch snapshot, from non-positive strikes and bad dates
 * to duplicate contracts.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public enum TsetmcRowProblem
{
    NonPositiveStrike,
    NonPositiveContractSize,
    BadDate,
    ExpiryNotAfterBegin,
    SameCallAndPutCode,
    BadInsCode,
    NegativeNumber,
    DuplicateContract
}
