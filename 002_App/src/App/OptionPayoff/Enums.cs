/*
 * Plain enums for the option-payoff code; without explicit values, members number from zero in
 * declaration order.
 */
using System.Diagnostics.CodeAnalysis;

namespace App.OptionPayoff;

internal enum FeedStatus
{
    Waiting,
    Live,
    Stale,
    Closed,
    Unknown,
}

internal enum OrderField
{
    Quantity,
    Entry,
}

internal enum OptionLeg
{
    Call,
    Strike,
    Put,
}

internal enum TrendDirection
{
    Up,
    Down,
    Neutral,
}

internal enum ChainHealth
{
    Sealed,
    Broken,
    Unknown,
}
