/*
 * Converts OrderSide to and from its exact wire text, "Buy" or "Sell". Both directions throw on
 * any other value, so a converted value always parses back to the same side.
 */
using System;

namespace BELVEMEX.AI.Enterprise.Library.Enums;

public static class OrderSideExtensions
{
    public static string ToBybitString(this OrderSide side) => side switch
    {
        OrderSide.Buy => "Buy",
        OrderSide.Sell => "Sell",
        _ => throw new ArgumentOutOfRangeException(nameof(side), side, "Unknown order side")
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "buy", "BUY" or null fall through to the throwing
    /// arm.
    /// </summary>
    public static OrderSide ParseOrderSide(string value) => value switch
    {
        "Buy" => OrderSide.Buy,
        "Sell" => OrderSide.Sell,
        _ => throw new ArgumentException($"Unknown order side: '{value}'", nameof(value))
    };
}
