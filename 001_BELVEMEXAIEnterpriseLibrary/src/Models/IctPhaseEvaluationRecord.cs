namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// Per-evaluation audit record — captures the detailed state of all 7 phases,
/// market data at the time, zigzag state, and the outcome of each evaluation.
/// </summary>
public sealed class IctPhaseEvaluationRecord
{
    /// <summary>Symbol being evaluated.</summary>
    public string Symbol { get; init; } = "";

    /// <summary>Timeframe of the candle history.</summary>
    public string TimeframeStr { get; init; } = "";

    /// <summary>Timestamp of the evaluated candle (last candle in history).</summary>
    public DateTime CandleTimeUtc { get; init; }

    /// <summary>Evaluated direction (Long/Short/null if not evaluated).</summary>
    public SetupDirection? Direction { get; init; }

    /// <summary>Highest confirmed phase number (0-7).</summary>
    public int HighestConfirmedStep { get; init; }

    /// <summary>Highest enabled phase number.</summary>
    public int HighestEnabledPhase { get; init; }

    /// <summary>Price at evaluation time.</summary>
    public decimal Price { get; init; }

    /// <summary>Name of the currently active Kill Zone (e.g., "London KZ", "NY Silver Bullet") or empty.</summary>
    public string ActiveKillZone { get; init; } = "";

    /// <summary>Whether a final signal was produced.</summary>
    public bool ProducedSignal { get; init; }

    /// <summary>
    /// Each step has a confirmed flag and a bypass flag; StatusIcon checks bypass before
    /// confirmation, so a step that is both shows as skipped.
    /// </summary>
    public bool Step1IsConfirmed { get; init; }
    public bool Step1IsBypass { get; init; }
    public bool Step2IsConfirmed { get; init; }
    public bool Step2IsBypass { get; init; }
    public bool Step3IsConfirmed { get; init; }
    public bool Step3IsBypass { get; init; }
    public bool Step4IsConfirmed { get; init; }
    public bool Step4IsBypass { get; init; }
    public bool Step5IsConfirmed { get; init; }
    public bool Step5IsBypass { get; init; }
    public bool Step6IsConfirmed { get; init; }
    public bool Step6IsBypass { get; init; }
    public bool Step7IsConfirmed { get; init; }
    public bool Step7IsBypass { get; init; }

    /// <summary>
    /// Per-step description text; GetPhaseStatus returns it alongside the two flags for phases 1 to
    /// 7.
    /// </summary>
    public string Step1Description { get; init; } = "";
    public string Step2Description { get; init; } = "";
    public string Step3Description { get; init; } = "";
    public string Step4Description { get; init; } = "";
    public string Step5Description { get; init; } = "";
    public string Step6Description { get; init; } = "";
    public string Step7Description { get; init; } = "";

    /// <summary>
    /// Serialized snapshots stored as strings; an empty string means no snapshot was written.
    /// </summary>
    public string ParametersSnapshotJson { get; init; } = "";
    public string EvaluationSnapshotJson { get; init; } = "";
    public string ZigZagSnapshotJson { get; init; } = "";
    public string TrendModeUsed { get; init; } = "Counting";
    /// <summary>
    /// Only "Trade", "SignalOnly" and "Rejected" get an icon and text; any other value, including
    /// empty, shows as "—". The value is case-sensitive.
    /// </summary>
    public string Outcome { get; set; } = ""; // "Trade", "SignalOnly", "Rejected"
    /// <summary>
    /// Only read when Outcome is "Trade"; without a value the text omits the sequence number.
    /// </summary>
    public int? LinkedTradeSequence { get; set; }

    // ═══════════════════════════════════════════════════════════
    // COMPUTED — status icons and outcome display
    // ═══════════════════════════════════════════════════════════

    /// <summary>Status icon for a phase (based on enabled phases, bypass and confirmation).</summary>
    public string Step1Status => StatusIcon(1, Step1IsConfirmed, Step1IsBypass);
    /// <summary>
    /// Each status passes its own step number so the enabled-phase cutoff applies per step.
    /// </summary>
    public string Step2Status => StatusIcon(2, Step2IsConfirmed, Step2IsBypass);
    public string Step3Status => StatusIcon(3, Step3IsConfirmed, Step3IsBypass);
    public string Step4Status => StatusIcon(4, Step4IsConfirmed, Step4IsBypass);
    public string Step5Status => StatusIcon(5, Step5IsConfirmed, Step5IsBypass);
    public string Step6Status => StatusIcon(6, Step6IsConfirmed, Step6IsBypass);
    public string Step7Status => StatusIcon(7, Step7IsConfirmed, Step7IsBypass);

    /// <summary>
    /// Order matters: the enabled-phase cutoff wins over bypass and confirmation. With
    /// HighestEnabledPhase 4, steps 5 to 7 show "⏭" even when confirmed. A HighestEnabledPhase of 0
    /// or less disables the cutoff.
    /// </summary>
    private string StatusIcon(int phaseIndex, bool confirmed, bool bypass)
    {
        if (HighestEnabledPhase > 0 && phaseIndex > HighestEnabledPhase) return "⏭";
        // Bypass is checked before confirmation, so a bypassed step never shows "✗".
        if (bypass) return "⏭";
        if (!confirmed) return "✗";
        return "✓";
    }

    /// <summary>How many of the 7 checks were confirmed.</summary>
    public int ConfirmedCheckCount =>
        (Step1IsConfirmed ? 1 : 0)
      + (Step2IsConfirmed ? 1 : 0)
      + (Step3IsConfirmed ? 1 : 0)
      + (Step4IsConfirmed ? 1 : 0)
      + (Step5IsConfirmed ? 1 : 0)
      + (Step6IsConfirmed ? 1 : 0)
      + (Step7IsConfirmed ? 1 : 0);

    /// <summary>Icon for the final outcome in the summary table.</summary>
    public string OutcomeIcon => Outcome switch
    {
        "Trade" => "💰",
        "SignalOnly" => "🔔",
        "Rejected" => "✗",
        _ => "—"
    };

    /// <summary>Human-readable outcome text for the summary table.</summary>
    public string OutcomeText => Outcome switch
    {
        "Trade" => LinkedTradeSequence.HasValue ? $"معامله #{LinkedTradeSequence}" : "معامله",
        "SignalOnly" => "سیگنال (بدون ورود)",
        "Rejected" => "رد شد",
        _ => "—"
    };

    /// <summary>Returns the confirmation, bypass and description of the given phase (1-7).</summary>
    public (bool IsConfirmed, bool IsBypass, string Description) GetPhaseStatus(int phase) => phase switch
    {
        1 => (Step1IsConfirmed, Step1IsBypass, Step1Description),
        2 => (Step2IsConfirmed, Step2IsBypass, Step2Description),
        3 => (Step3IsConfirmed, Step3IsBypass, Step3Description),
        4 => (Step4IsConfirmed, Step4IsBypass, Step4Description),
        5 => (Step5IsConfirmed, Step5IsBypass, Step5Description),
        6 => (Step6IsConfirmed, Step6IsBypass, Step6Description),
        7 => (Step7IsConfirmed, Step7IsBypass, Step7Description),
        _ => (false, false, "")
    };
}
