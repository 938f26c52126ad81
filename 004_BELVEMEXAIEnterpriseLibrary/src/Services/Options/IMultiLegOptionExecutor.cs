/*
 * Contract for executing a multi-leg option plan together with its metrics. Execution options
 * default to null, per-leg progress is reported through an optional IProgress, and the call
 * returns a single aggregate execution result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.Library.Services.Options;

public interface IMultiLegOptionExecutor
{
    Task<OptionStrategyExecutionResult> ExecuteAsync(
        OptionStrategyPlan plan,
        OptionStrategyMetrics metrics,
        MultiLegExecutionOptions? options = null,
        IProgress<OptionLegExecution>? progress = null,
        CancellationToken cancellationToken = default);
}
