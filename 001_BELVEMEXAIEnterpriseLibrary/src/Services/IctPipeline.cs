/*
 * Decides which of the seven ICT phases run, then runs the phase modules in phase order over one
 * shared context. The flag extensions turn a set of checked phases into its highest phase, a
 * gap-filled prefix or a yes/no on whether a trade can come out. IctPipeline instead keeps only
 * the unbroken run of enabled phases starting at phase 1. Each module reads the context and writes
 * its step into the shared result, and a module returning false ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Services;
public static class IctPhaseFlagsExt
{
    public static bool IsEnabled(this IctPhaseFlags flags, IctPhase phase)
        => (flags & ToFlag(phase)) != 0;

    /// <summary>
    /// محدودهٔ فعال تا بالاترین مرحلهٔ تیک‌خورده در UI. مراحل یک‌به‌یک فعال تا همان بالاترین.
    /// </summary>
    public static IctPhaseFlags FillPrefix(this IctPhaseFlags flags)
    {
        if (flags == IctPhaseFlags.None)
            return IctPhaseFlags.None;

        // Phases are scanned as values 1 to 7. With Trend and Fvg checked, the highest is 5 and
        // the result holds phases 1 through 5, filling the gap.
        int highest = 0;
        for (int i = 1; i <= 7; i++)
        {
            var p = (IctPhase)i;
            if (flags.IsEnabled(p))
                highest = i;
        }

        IctPhaseFlags result = IctPhaseFlags.None;
        for (int i = 1; i <= highest; i++)
            result |= ToFlag((IctPhase)i);
        return result;
    }

    public static int HighestEnabled(this IctPhaseFlags flags)
    {
        // Returns 0 when none of phases 1 to 7 is set.
        int highest = 0;
        for (int i = 1; i <= 7; i++)
        {
            var p = (IctPhase)i;
            if (flags.IsEnabled(p)) highest = i;
        }
        return highest;
    }

    /// <summary>
    /// True when the highest checked phase is Fvg (5) or later, even if earlier phases are
    /// unchecked.
    /// </summary>
    public static bool CanProduceTrade(this IctPhaseFlags flags)
        => flags.HighestEnabled() >= 5;

    private static IctPhaseFlags ToFlag(IctPhase p) => p switch
    {
        IctPhase.Step1_Trend => IctPhaseFlags.Trend,
        IctPhase.Step2_KillZone => IctPhaseFlags.KillZone,
        IctPhase.Step3_SwingLevel => IctPhaseFlags.SwingLevel,
        IctPhase.Step4_Mss => IctPhaseFlags.Mss,
        IctPhase.Step5_Fvg => IctPhaseFlags.Fvg,
        IctPhase.Step6_Reentry => IctPhaseFlags.Reentry,
        IctPhase.Step7_Signal => IctPhaseFlags.Signal,
        _ => IctPhaseFlags.None
    };
}

/// <summary>
/// Per-candle state handed to every module in turn. Modules write their step outcomes into Result
/// and pass other values to later modules through Shared, whose keys compare ordinally.
/// </summary>
public sealed class IctPipelineContext
{
    public required IReadOnlyList<CandleDto> Candles { get; init; }

    public required DateTime CurrentCandleTimeUtc { get; init; }

    public required string Symbol { get; init; }

    public required string TimeframeStr { get; init; }

    public HtfStructureContext? HtfContext { get; init; }

    public IReadOnlyCollection<IctKillZoneType>? EnabledKillZones { get; init; }

    public required BacktestParameters Parameters { get; init; }

    public IctStrategyEngine.IctEvaluationResult Result { get; } = new();

    public Dictionary<string, object?> Shared { get; } = new(StringComparer.Ordinal);
}

public sealed class IctPipeline
{
    private readonly IReadOnlyList<IIctPhaseModule> _modules;

    public IctPipeline(IEnumerable<IIctPhaseModule> modules)
    {
        // Sorting by phase number here is what makes Run evaluate modules in step order, whatever
        // order they were supplied in.
        _modules = modules.OrderBy(m => (int)m.Phase).ToList();
    }

    public IctStrategyEngine.IctEvaluationResult Run(IctPipelineContext ctx, IctPhaseFlags enabled)
    {
        // Only the unbroken run from phase 1 is evaluated, while the original flags decide how
        // each skipped step is recorded.
        var effective = TrimSuffixAfterFirstGap(enabled);

        foreach (var module in _modules)
        {
            if (!effective.IsEnabled(module.Phase))
            {
                // Disabled steps are recorded as confirmed so the result does not read them as
                // failed; enabled steps cut off by a gap are recorded as not confirmed.
                ctx.Result.SetPhase(module.Phase, new IctStrategyEngine.IctStepResult
                {
                    IsConfirmed = !enabled.IsEnabled(module.Phase),
                    Description = "غیرفعال — رد شد (pipeline skip)"
                });
                continue;
            }

            // A false result ends the run, and later modules are neither evaluated nor recorded.
            if (!module.Evaluate(ctx))
                break;
        }

        return ctx.Result;
    }

    /// <summary>
    /// اگر برای مثال K فعال و J غیرفعال باشد، I و بعد از آن هم نباید اجرا شوند؛ فقط پیشوندِ پیوسته مرحله‌های فعال اجرا می‌شود.
    /// </summary>
    public static IctPhaseFlags TrimSuffixAfterFirstGap(IctPhaseFlags flags)
    {
        // With Trend, KillZone and Mss set, the gap at SwingLevel leaves only Trend and KillZone.
        // Unlike FillPrefix, a gap here shortens the set instead of filling it.
        IctPhaseFlags result = IctPhaseFlags.None;
        for (int i = 1; i <= 7; i++)
        {
            var p = (IctPhase)i;
            if (!flags.IsEnabled(p))
                break;
            result |= IctPhaseFlagsExt_Internal.ToFlag(p);
        }

        return result;
    }
}

internal static class IctPhaseFlagsExt_Internal
{
    /// <summary>
    /// Uses the same phase-to-flag mapping as the private one in IctPhaseFlagsExt, with unknown
    /// phases giving None.
    /// </summary>
    public static IctPhaseFlags ToFlag(IctPhase p) => p switch
    {
        IctPhase.Step1_Trend => IctPhaseFlags.Trend,
        IctPhase.Step2_KillZone => IctPhaseFlags.KillZone,
        IctPhase.Step3_SwingLevel => IctPhaseFlags.SwingLevel,
        IctPhase.Step4_Mss => IctPhaseFlags.Mss,
        IctPhase.Step5_Fvg => IctPhaseFlags.Fvg,
        IctPhase.Step6_Reentry => IctPhaseFlags.Reentry,
        IctPhase.Step7_Signal => IctPhaseFlags.Signal,
        _ => IctPhaseFlags.None
    };
}
