using System.Collections.Generic;

using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services.LiquidityReversal;

/// <summary>
/// Configurable thresholds and feature toggles driving the Liquidity + Reversal (LT/R) setup. The three trailing
/// toggles let the previous week / previous day / previous kill zone be used as candidate liquidity levels.
/// </summary>
public sealed record LiquidityReversalSettings
{
    /// <summary>Swing pivot lookback.</summary>
    public int PivotLegs { get; init; } = 5;

    /// <summary>Proportional deviation beyond a level that defines a valid liquidity sweep.</summary>
    public decimal DeviationPercent { get; init; } = 0.0005m;

    /// <summary>Whether the structure shift is expected as a wick break or a body close.</summary>
    public StructureShiftMode ShiftMode { get; init; } = StructureShiftMode.WickBreak;

    /// <summary>Whether to require liquidity to be swept inside the chosen premium or discount zone of the active range.</summary>
    public bool UsePremiumDiscount { get; init; } = true;

    /// <summary>Whether the active session must coincide with one of <see cref="KillZones"/>.</summary>
    public bool UseKillZone { get; init; }

    /// <summary>The set of useful kill zones (London, NY, NY PM, Asia by default).</summary>
    public IReadOnlyCollection<IctKillZoneType> KillZones { get; init; } = new[] { IctKillZoneType.London, IctKillZoneType.NewYork, IctKillZoneType.NewYorkPm, IctKillZoneType.Asia };

    /// <summary>Source of truth for kill-zone window boundaries.</summary>
    public KillZoneWindows KillZoneWindows { get; init; } = KillZoneWindows.Default;

    /// <summary>Window in entry-timeframe candles after a sweep in which the structure shift must occur.</summary>
    public int MaxDisplacementCandles { get; init; } = 3;

    /// <summary>Maximum entry-timeframe bars between liquidity grab and structure break.</summary>
    public int MaxBarsTouchToShift { get; init; } = 10;

    /// <summary>Maximum entry-timeframe bars between structure break and entry-zone return.</summary>
    public int MaxBarsShiftToReturn { get; init; } = 30;

    /// <summary>Maximum entry-timeframe bars from alert to signal.</summary>
    public int MaxBarsAlertToSignal { get; init; } = 12;

    /// <summary>How many entry-timeframe candles back to scan for liquidity and structure events.</summary>
    public int LookbackBars { get; init; } = 300;

    /// <summary>Treat the previous calendar week's levels as candidate liquidity.</summary>
    public bool UsePreviousWeek { get; init; } = true;

    /// <summary>Treat the previous trading day's levels as candidate liquidity.</summary>
    public bool UsePreviousDay { get; init; } = true;

    /// <summary>Treat the previous completed kill zone session's levels as candidate liquidity.</summary>
    public bool UsePreviousKillZone { get; init; } = true;
}
