namespace BELVEMEX.AI.Enterprise.Library.Services.Options;

/// <summary>Timing knobs shared by multi-leg option execution paths: confirm a
/// market buy reached Filled before any structure work, poll terminal OCO
/// status, and how long to wait for the status to turn final once legs close.
/// Constructed by the composition root from <see cref="AppConfig.MultiLegExecution"/>.
/// <see cref="Default"/> backs legacy call sites that predate the knobs;
/// testnet fills can trail the REST submission by several seconds, so both
/// buy-fill confirmation and the OCO status wait must outlast that lag.</summary>
public sealed record MultiLegExecutionOptions
{
    /// <summary>
    /// How long to wait for a market buy to reach Filled before structure work starts; it must
    /// outlast the testnet lag between submission and fill.
    /// </summary>
    public TimeSpan BuyFillTimeout { get; init; } = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Gap between status polls; it should be well below both timeouts, or few polls happen before
    /// they expire.
    /// </summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Wait for the OCO status to turn final once its legs have closed.
    /// </summary>
    public TimeSpan FinalStatusTimeout { get; init; } = TimeSpan.FromSeconds(5);
    /// <summary>Percent buffer pulled into each reduce-only protective limit,
    /// on the unfavourable side (0.5 by default).</summary>
    public decimal LimitBufferPercent { get; init; } = 0.5m;

    /// <summary>
    /// Shared instance with the initializer defaults above; records with init-only members cannot
    /// be changed after construction, so callers cannot alter it.
    /// </summary>
    public static MultiLegExecutionOptions Default { get; } = new();
}
