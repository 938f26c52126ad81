/*
 * Holds the output shapes of the radar: a candidate pairs a scan with its liquidity score and its
 * matched pick, and the result carries the ranked candidates, two counts and an optional message.
 */
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public sealed record RadarCandidate
{
    public required OptionScanCandidate Scan { get; init; }
    public required decimal LiquidityScore { get; init; }
    public required RadarPick Pick { get; init; }
    public decimal? CashCollateral { get; init; }
}

public sealed record RadarResult
{
    /// <summary>
    /// The explicit constructor and Deconstruct allow positional construction and deconstruction
    /// while the properties keep init setters.
    /// </summary>
    public RadarResult(IReadOnlyList<RadarCandidate> Top, int Evaluated, int Executable, string? Message)
    {
        this.Top = Top;
        this.Evaluated = Evaluated;
        this.Executable = Executable;
        this.Message = Message;
    }

    public IReadOnlyList<RadarCandidate> Top { get; init; }
    /// <summary>تعداد کاندیدهایی که پیش از رتبه‌بندی ارزیابی شدند.</summary>
    public int Evaluated { get; init; }
    /// <summary>از این‌ها چندتای واقعاً اجراشونده بودند.</summary>
    public int Executable { get; init; }
    public string? Message { get; init; }

    public void Deconstruct(out IReadOnlyList<RadarCandidate> Top, out int Evaluated, out int Executable, out string? Message)
    {
        Top = this.Top;
        Evaluated = this.Evaluated;
        Executable = this.Executable;
        Message = this.Message;
    }
}
