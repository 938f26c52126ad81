namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>A source read failed and no quote could be taken — the upstream is unreachable, not the data bad.</summary>
public sealed class TsetmcSourceUnavailableException : InvalidOperationException
{
    /// <summary>Creates the exception.</summary>
    public TsetmcSourceUnavailableException(string message) : base(message) { }
}
