/*
 * Helpers that the other parts route through: sending scripts in order, turning server errors
 * during a fetch into Problem messages, running tasks fire-and-forget with fault reporting, and
 * labelling timeframe choices.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;
using BELVEMEX.AI.Enterprise.MarketData.Client;
using BELVEMEX.AI.Lens.Activation;
using BELVEMEX.AI.Lens.Main;

namespace BELVEMEX.AI.Lens.Analysis;

internal sealed partial class LensAnalysisViewModel
{
    /// <summary>
    /// Each script is awaited before the next, so order is kept and a failing script stops the
    /// rest.
    /// </summary>
    private async Task SendAsync(IReadOnlyList<string> scripts)
    {
        foreach (var script in scripts)
        {
            await _page.RunAsync(script);
        }
    }

    /// <summary>
    /// Only LensServerException is caught and turned into null; other exceptions propagate and,
    /// through Run, reach Problem.
    /// </summary>
    private async Task<IReadOnlyList<CandleDto>?> FetchAsync(Func<Task<IReadOnlyList<CandleDto>?>> fetch)
    {
        try
        {
            return await fetch();
        }
        catch (LensServerException error)
        {
            Problem?.Invoke(LensMessages.For(error));
            return null;
        }
    }

    private async Task SaveLastCandleAsync() => await _saveLastCandle(_lastCandle);

    /// <summary>
    /// Only faulted tasks report. The continuation runs on the captured synchronization context
    /// when there is one, so calls from the UI thread report there; otherwise it runs on the thread
    /// pool.
    /// </summary>
    private void Run(Task work) => work.ContinueWith(failed => Problem?.Invoke("رسم تحلیل نشد: " + failed.Exception!.GetBaseException().Message),
        CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted,
        SynchronizationContext.Current is not null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);

    /// <summary>
    /// The label comes from the main window's timeframe list when it has the interval, else from
    /// LabelOf.
    /// </summary>
    private static IReadOnlyList<OverlayTimeframe> Choices(params KlineInterval[] intervals) =>
        intervals.Select(interval => new OverlayTimeframe(interval,
            MainViewModel.Timeframes.FirstOrDefault(t => t.Interval == interval)?.Label
            ?? LabelOf(interval)))
            .ToList();

    /// <summary>
    /// 6h and 12h get short labels; every other interval falls back to its enum name.
    /// </summary>
    private static string LabelOf(KlineInterval interval) => interval switch
    {
        KlineInterval.SixHours => "6h",
        KlineInterval.TwelveHours => "12h",
        _ => interval.ToString(),
    };
}
