namespace BELVEMEX.AI.Lens.Main;

/// <summary>The state of the licence connection.</summary>
internal enum ConnectionState
{
    /// <summary>
    /// Values are explicit, so reordering the members never changes their numbers.
    /// </summary>
    Connecting = 0,
    Connected = 1,
    Lost = 2,
}
