using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

// The output of scanning one ticker: its strategies ranked best-first.
public sealed record OptionScanResult
{
    /// <summary>
    /// Shared instance with no candidates, zero counts and no rejection reasons, so
    /// TopRejectionReason is null. Records are immutable, so reusing one instance is harmless; use
    /// it in place of null when nothing was scanned.
    /// </summary>
    public static OptionScanResult Empty { get; } = new();

    // Ranked best-first.
    public IReadOnlyList<OptionScanCandidate> Candidates { get; init; }
        = Array.Empty<OptionScanCandidate>();

    // Candidate spreads evaluated.
    public int Evaluated { get; init; }
    /// <summary>
    /// Derived so that Evaluated always equals Passed plus Rejected; for example, 120 evaluated and
    /// 8 passed gives 112 rejected. It goes negative if Passed is ever set above Evaluated.
    /// </summary>
    public int Rejected => Evaluated - Passed;

    // Candidates that passed evaluation.
    public int Passed { get; init; }

    // True when the strike ladder was cut short.
    public bool Truncated { get; init; }

    // True when the enumeration budget ran out before the whole grid was walked.
    public bool HitEvaluationCap { get; init; }

    // Why candidates were thrown out, with counts; the first thing to read
    // when Candidates comes back empty.
    public IReadOnlyDictionary<string, int> RejectionReasons { get; init; }
        = new Dictionary<string, int>(StringComparer.Ordinal);

    // The reason that dropped the most candidates.
    public string? TopRejectionReason => RejectionReasons.Count == 0
        ? null
        : RejectionReasons.OrderByDescending(kv => kv.Value).First().Key;
}
