namespace BELVEMEX.AI.Lens.Chart;

/// <summary>What happened to the chart's candles.</summary>
internal enum ChartChange
{
    /// <summary>
    /// Only Loaded makes LensLmgChart reload market facts and the chart context.
    /// </summary>
    Loaded = 0,
    Older = 1,
    Newer = 2,
    NewCandle = 3,
    FormingCandle = 4,
}
