/*
 * Reasons a marketwatch fetch fails: HTTP status, timeout, network, or an oversized response.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

public enum TsetmcFetchFailure
{
    HttpStatus,
    Timeout,
    Network,
    TooLarge
}
