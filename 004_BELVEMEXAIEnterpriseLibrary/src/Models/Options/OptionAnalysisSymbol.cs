using BELVEMEX.AI.Enterprise.Library.IranOptions;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Read-only analysis helpers for option instrument identifiers.
/// </summary>
public static class OptionAnalysisSymbol
{
    public static bool TryRead(string symbol, string underlyingLabel, out OptionSymbol? read)
    {
        // The canonical grammar is tried first, so a symbol that fits both forms is read as the
        // canonical form.
        if (OptionSymbol.TryParse(symbol, out read) && read is not null)
            return true;

        read = ReadVenueOnly(symbol, underlyingLabel);
        return read is not null;
    }

    /// <summary>
    /// Reads a TSETMC venue contract as a typed option identity; <c>null</c> when it is not one.
    /// </summary>
    public static OptionSymbol? ReadVenueOnly(string symbol, string underlyingLabel)
    {
        if (!TsetmcOptionSymbol.TryParse(symbol, out var venue) || venue is null)
            return null;

        // A null label becomes empty before it is passed to the venue conversion.
        return venue.ToLadderSymbol(underlyingLabel ?? string.Empty);
    }

    /// <summary>
    /// True only for TSETMC venue contracts; canonical symbols that fail the venue grammar return
    /// false.
    /// </summary>
    public static bool IsViewOnlyVenue(string symbol) =>
        TsetmcOptionSymbol.TryParse(symbol, out _);
}
