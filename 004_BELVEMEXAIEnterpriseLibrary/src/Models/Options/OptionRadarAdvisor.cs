/*
 * Maps a goal, outlook and risk answer to a ranked list of option strategies, each with a note,
 * and keeps one pick per strategy kind. Advise returns early on NoView and sends Hedging to a
 * table keyed by risk alone. Any other goal maps the outlook to a direction, reads the Income or
 * CapitalGain table, and then adds picks tied to the exact outlook. The candidates are then
 * filtered through Never, merged by kind and sorted so that first choices come ahead of
 * alternatives. Every lookup is a switch expression with no shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// پاسخ‌های هدف، دیدگاه و ریسک را به راهبردهای پیشنهادی نگاشت می‌کند؛
/// بدون دیدگاه، هیچ راهبردی پیشنهاد نمی‌شود.
/// </summary>
public static class OptionRadarAdvisor
{
    /// <summary>
    /// راهبردهایی که هرگز پیشنهاد نمی‌شوند و از نتیجه حذف می‌شوند.
    /// </summary>
    public static readonly IReadOnlySet<OptionStrategyKind> Never =
        new HashSet<OptionStrategyKind>
        {
            OptionStrategyKind.ShortCall,
            OptionStrategyKind.ShortStraddle,
            OptionStrategyKind.ShortStrangle,
            OptionStrategyKind.BearishRiskReversal,
            OptionStrategyKind.BullishRiskReversal,
        };

    /// <summary>
    /// Direction picks the branch inside the Income and CapitalGain tables; Volatile and unlisted
    /// outlooks have no direction.
    /// </summary>
    private enum Direction
    {
        Bull,
        Bear,
        Range
    }

    /// <summary>
    /// Returned with an empty pick list for NoView, before any table is read.
    /// </summary>
    public const string NoViewMessage =
        "تا تکمیل تحلیل پیشنهاد معامله‌ای نیست: برای «دیدگاه مشخصی ندارم» استراتژی پیشنهاد نمی‌شود.";

    /// <summary>
    /// پاسخ‌های هدف، دیدگاه و ریسک را به فهرستی از راهبردهای پیشنهادی نگاشت می‌کند.
    /// </summary>
    public static RadarAdvice Advise(RadarGoal goal, RadarOutlook outlook, RadarRisk risk)
    {
        // Checked before the goal, so NoView wins even for Hedging.
        if (outlook == RadarOutlook.NoView)
        {
            return new RadarAdvice(Array.Empty<RadarPick>(), NoViewMessage);
        }

        var picks = new List<RadarPick>();
        // Hedging reads only risk and adds no outlook picks; Balanced and any other unlisted risk
        // fall to the Collar default.
        if (goal == RadarGoal.Hedging)
        {
            picks.AddRange(risk switch
            {
                RadarRisk.Conservative =>
                [
                    P(OptionStrategyKind.MarriedPut, true, "Married Put"),
                    P(OptionStrategyKind.LongPut, false, "Long Put"),
                ],
                RadarRisk.Aggressive =>
                [
                    P(OptionStrategyKind.CoveredCall, true, "Covered Call"),
                    P(OptionStrategyKind.Collar, false, "Collar"),
                ],
                _ =>
                [
                    P(OptionStrategyKind.Collar, true, "Collar"),
                    P(OptionStrategyKind.MarriedPut, false, "Married Put"),
                ],
            });
        }
        else
        {
            // A null direction skips the goal tables, so only outlook picks remain.
            Direction? direction = DirectionOf(outlook);
            if (direction is Direction d)
            {
                // Every goal other than Hedging or Income is treated as capital gain.
                picks.AddRange(goal == RadarGoal.Income
                    ? Income(d, risk)
                    : CapitalGain(d, risk));
            }
            // Outlook picks come after the table picks. For example, Income, MildBullish and
            // Conservative give Bull Put Spread (first), Covered Call, then Bull Put Spread again
            // as an alternative.
            picks.AddRange(Intensity(outlook));
        }

        // هر راهبرد فقط یک بار، با اولویت انتخاب اول.
        var top = picks
            .Where(p => !Never.Contains(p.Kind))
            .GroupBy(p => p.Kind)
            .Select(g => g.OrderByDescending(p => p.IsFirstChoice).First())
            .OrderByDescending(p => p.IsFirstChoice)
            .ToList();

        // GroupBy keeps kinds in order of first appearance and the stable sort lifts first
        // choices, so the example ends as [Bull Put Spread (first), Covered Call]. When one kind
        // has several first choices, the earliest note is kept. The message is null whenever a
        // pick survives; the list is empty only for an outlook that has no direction and no
        // outlook entry.
        return new RadarAdvice(
            top,
            top.Count == 0 ? "برای این پاسخ‌ها ساختاری در ماتریس‌ها نیست." : null);
    }

    /// <summary>
    /// Strong and mild views give the same direction; Volatile and other values give null.
    /// </summary>
    private static Direction? DirectionOf(RadarOutlook outlook) => outlook switch
    {
        RadarOutlook.StrongBullish or RadarOutlook.MildBullish => Direction.Bull,
        RadarOutlook.StrongBearish or RadarOutlook.MildBearish => Direction.Bear,
        RadarOutlook.Neutral => Direction.Range,
        _ => null,
    };

    /// <summary>
    /// Builds a RadarPick from kind, first-choice flag and note, in that order.
    /// </summary>
    private static RadarPick P(OptionStrategyKind kind, bool first, string note)
        => new(kind, first, note);

    /// <summary>
    /// In the Bear branch, Bear Call Spread appears twice, so merging keeps only the first-choice
    /// note, and Aggressive gives a single pick. In the Range branch, Iron Butterfly leads only for
    /// Aggressive.
    /// </summary>
    private static IEnumerable<RadarPick> Income(Direction direction, RadarRisk risk) => direction switch
    {
        Direction.Bull => risk switch
        {
            RadarRisk.Conservative =>
            [
                P(OptionStrategyKind.BullPutSpread, true, "Bull Put Spread"),
                P(OptionStrategyKind.CoveredCall, false, "Covered Call"),
            ],
            RadarRisk.Balanced =>
            [
                P(OptionStrategyKind.BullPutSpread, true, "Bull Put Spread"),
                P(OptionStrategyKind.ShortPut, false, "Cash-Secured Put"),
            ],
            _ =>
            [
                P(OptionStrategyKind.ShortPut, true, "Cash-Secured Put"),
                P(OptionStrategyKind.BullPutSpread, false, "Bull Put Spread با عرض بیشتر"),
            ],
        },
        Direction.Bear => risk switch
        {
            RadarRisk.Conservative =>
            [
                P(OptionStrategyKind.BearCallSpread, true, "Bear Call Spread"),
                P(OptionStrategyKind.BearCallSpread, false, "Bear Call Spread با قیمت اعمال نزدیک‌تر"),
            ],
            RadarRisk.Balanced =>
            [
                P(OptionStrategyKind.BearCallSpread, true, "Bear Call Spread"),
                P(OptionStrategyKind.BearCallSpread, false, "Bear Call Spread با اعتبار دریافتی بیشتر"),
            ],
            _ => [P(OptionStrategyKind.BearCallSpread, true, "Bear Call Spread با عرض بیشتر")],
        },
        _ => risk switch
        {
            RadarRisk.Aggressive =>
            [
                P(OptionStrategyKind.IronButterfly, true, "Iron Butterfly"),
                P(OptionStrategyKind.IronCondor, false, "Iron Condor با محدوده سود باریک‌تر"),
            ],
            _ =>
            [
                P(OptionStrategyKind.IronCondor, true, "Iron Condor"),
                P(OptionStrategyKind.IronButterfly, false, "Iron Butterfly"),
            ],
        },
    };

    /// <summary>
    /// For Bull and Bear, Conservative and Balanced lead with a spread and keep the single option
    /// as the alternative, while other risk values swap that order. Both "Long Butterfly" notes map
    /// to LongCallButterfly.
    /// </summary>
    private static IEnumerable<RadarPick> CapitalGain(Direction direction, RadarRisk risk) => direction switch
    {
        Direction.Bull => risk switch
        {
            RadarRisk.Conservative =>
            [
                P(OptionStrategyKind.BullCallSpread, true, "Bull Call Spread"),
                P(OptionStrategyKind.LongCall, false, "Long Call با اندازه موقعیت کوچک"),
            ],
            RadarRisk.Balanced =>
            [
                P(OptionStrategyKind.BullCallSpread, true, "Bull Call Spread"),
                P(OptionStrategyKind.LongCall, false, "Long Call"),
            ],
            _ =>
            [
                P(OptionStrategyKind.LongCall, true, "Long Call"),
                P(OptionStrategyKind.BullCallSpread, false, "Bull Call Spread با عرض بیشتر"),
            ],
        },
        Direction.Bear => risk switch
        {
            RadarRisk.Conservative =>
            [
                P(OptionStrategyKind.BearPutSpread, true, "Bear Put Spread"),
                P(OptionStrategyKind.LongPut, false, "Long Put با اندازه موقعیت کوچک"),
            ],
            RadarRisk.Balanced =>
            [
                P(OptionStrategyKind.BearPutSpread, true, "Bear Put Spread"),
                P(OptionStrategyKind.LongPut, false, "Long Put"),
            ],
            _ =>
            [
                P(OptionStrategyKind.LongPut, true, "Long Put"),
                P(OptionStrategyKind.BearPutSpread, false, "Bear Put Spread با عرض بیشتر"),
            ],
        },
        _ => risk switch
        {
            RadarRisk.Conservative =>
            [
                P(OptionStrategyKind.LongCallButterfly, true, "Long Call Butterfly"),
                P(OptionStrategyKind.LongPutButterfly, false, "Long Put Butterfly"),
            ],
            RadarRisk.Balanced =>
            [
                P(OptionStrategyKind.LongCondor, true, "Long Condor"),
                P(OptionStrategyKind.LongCallButterfly, false, "Long Butterfly"),
            ],
            _ =>
            [
                P(OptionStrategyKind.LongCallButterfly, true, "Long Butterfly"),
                P(OptionStrategyKind.LongCondor, false, "Long Condor با محدوده باریک‌تر"),
            ],
        },
    };

    /// <summary>
    /// Outlook picks ignore goal and risk. Volatile is the only outlook with first choices here,
    /// and they make up its whole result, with Straddle ahead of Strangle by insertion order.
    /// </summary>
    private static IEnumerable<RadarPick> Intensity(RadarOutlook outlook) => outlook switch
    {
        RadarOutlook.MildBullish => [P(OptionStrategyKind.BullPutSpread, false, "صعودی، حرکت کم: Bull Put Spread")],
        RadarOutlook.StrongBullish => [P(OptionStrategyKind.LongCall, false, "صعودی، حرکت شدید: Long Call")],
        RadarOutlook.MildBearish => [P(OptionStrategyKind.BearCallSpread, false, "نزولی، حرکت کم: Bear Call Spread")],
        RadarOutlook.StrongBearish => [P(OptionStrategyKind.LongPut, false, "نزولی، حرکت شدید: Long Put")],
        RadarOutlook.Neutral => [P(OptionStrategyKind.IronCondor, false, "رنج، حرکت کم: Iron Condor")],
        RadarOutlook.Volatile =>
        [
            P(OptionStrategyKind.LongStraddle, true, "جهت نامشخص، حرکت شدید: Long Straddle"),
            P(OptionStrategyKind.LongStrangle, true, "جهت نامشخص، حرکت بسیار شدید: Long Strangle"),
        ],
        _ => [],
    };
}
