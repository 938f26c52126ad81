/*
 * Holds the module's on/off switches and checks them against release-one rules. ShadowMode starts
 * true and every other flag starts false.
 */
namespace BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Configuration;

public sealed record LiquidityMssGapFeatureFlags
{
    /// <summary>
    /// All defaults, so Enabled is false and ShadowMode true, and GetReleaseOneSafetyErrors returns
    /// an empty list for it.
    /// </summary>
    public static LiquidityMssGapFeatureFlags Disabled { get; } = new();

    public bool Enabled { get; init; }
    public bool DetectionEnabled { get; init; }
    public bool PersistenceEnabled { get; init; }
    public bool ShadowMode { get; init; } = true;
    public bool AlertEnabled { get; init; }
    public bool GapTrackingEnabled { get; init; }
    public bool UiOverlayEnabled { get; init; }

    public bool ExecutionAdapterEnabled { get; init; }

    /// <summary>
    /// Gathers every violated rule instead of stopping at the first, and an empty list means the
    /// flags pass. Example: Enabled=false with AlertEnabled=true and the default ShadowMode gives
    /// two errors, one from each of the first two checks.
    /// </summary>
    public IReadOnlyList<string> GetReleaseOneSafetyErrors()
    {
        var errors = new List<string>();

        if (!Enabled)
        {
            if (DetectionEnabled) errors.Add("DetectionEnabled requires Enabled=true.");
            if (PersistenceEnabled) errors.Add("PersistenceEnabled requires Enabled=true.");
            if (AlertEnabled) errors.Add("AlertEnabled requires Enabled=true.");
            if (GapTrackingEnabled) errors.Add("GapTrackingEnabled requires Enabled=true.");
            if (UiOverlayEnabled) errors.Add("UiOverlayEnabled requires Enabled=true.");
        }

        if (AlertEnabled && ShadowMode)
            errors.Add("AlertEnabled must remain false while ShadowMode=true.");

        if (ExecutionAdapterEnabled)
            errors.Add("ExecutionAdapterEnabled must remain false in release one.");

        return errors;
    }
}
