namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// Determinism: immutable record, no I/O.
/// Idempotency: pure value type with value equality.
/// </summary>
public sealed record OptionPayoffPoint(decimal Spot, decimal Profit);
