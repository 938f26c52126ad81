namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum RadarOutlook
{
    // The four directional cells below are the ONLY path that turns on the scanner's
    // directional slippage tolerance (60%) + 3-contract scan span.
    // NoView is deliberately *not* one of them — see
    // IranOptionsScanView.DirectionalScanCellsForUnderlying.
    StrongBullish,
    /// <summary>
    /// Together with StrongBullish and both bearish values, one of the four directional cells named
    /// above.
    /// </summary>
    MildBullish,
    StrongBearish,
    MildBearish,
    Neutral,
    Volatile,
    NoView
}
