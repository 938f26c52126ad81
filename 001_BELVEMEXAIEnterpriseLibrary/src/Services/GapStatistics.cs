namespace BELVEMEX.AI.Enterprise.Library.Services;


/// <summary>
/// آمار مربوط به Gaps
/// </summary>
public readonly struct GapStatistics
{
    /// <summary>
    /// تعداد کل Gaps
    /// </summary>
    public int TotalCount { get; init; }

    /// <summary>
    /// تعداد Gaps صعودی
    /// </summary>
    public int BullishCount { get; init; }

    /// <summary>
    /// تعداد Gaps نزولی
    /// </summary>
    public int BearishCount { get; init; }

    /// <summary>
    /// میانگین اندازه Gaps
    /// </summary>
    public decimal AverageSize { get; init; }

    /// <summary>
    /// بزرگترین اندازه Gap
    /// </summary>
    public decimal LargestGapSize { get; init; }

    /// <summary>
    /// کوچکترین اندازه Gap
    /// </summary>
    public decimal SmallestGapSize { get; init; }

    /// <summary>
    /// The Min and Max labels map to SmallestGapSize and LargestGapSize. All zeros is also what a
    /// default instance with no gaps shows.
    /// </summary>
    public override string ToString()
    {
        return $"Total: {TotalCount} (Bullish: {BullishCount}, Bearish: {BearishCount}) | " +
               $"Avg: {AverageSize:F2}, Min: {SmallestGapSize:F2}, Max: {LargestGapSize:F2}";
    }
}
