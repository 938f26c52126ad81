namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// How a directional target is acquired:
/// <c>Off</c> computes ZERO directional prices/geometry (the earlier scan and Radar path,
/// exactly); <c>Custom</c> uses only the typed price; a fixed mode uses only its own baked-in
/// move; <c>Directional</c> has no own price and dispatches on the consultant's goal/trend —
/// a Radar-structure context only (see <c>OptionScanOptions</c> validation).
/// </summary>
public enum OptionScanTargetMode
{
    /// <summary>
    /// Off is the zero value, so a default options object computes no directional target.
    /// </summary>
    Off,
    Custom,
    VeryBearish,
    Bearish,
    Neutral,
    Bullish,
    VeryBullish,
    Directional
}
