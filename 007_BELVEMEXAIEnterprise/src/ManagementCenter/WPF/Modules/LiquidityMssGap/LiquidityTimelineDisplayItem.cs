/*
 * One timeline row for display: header, evidence summary, level id and occurrence time.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.LiquidityMssGap;

public sealed record LiquidityTimelineDisplayItem(
    string Header,
    string EvidenceSummary,
    string LevelId,
    DateTimeOffset OccurredAtUtc);
