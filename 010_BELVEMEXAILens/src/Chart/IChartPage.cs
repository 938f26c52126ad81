namespace BELVEMEX.AI.Lens.Chart;

/// <summary>The chart page a script is run on; answers with the script's result.</summary>
internal interface IChartPage
{
    /// <summary>
    /// The result is a string. LensLmgChart treats only "true" as success.
    /// </summary>
    Task<string> RunAsync(string script);
}
