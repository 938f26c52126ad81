/*
 * Immutable record pairing a rial price with a base-price flag.
 */
namespace App.Core;

internal sealed record PriceLevel(decimal Rial, bool IsBasePrice);
