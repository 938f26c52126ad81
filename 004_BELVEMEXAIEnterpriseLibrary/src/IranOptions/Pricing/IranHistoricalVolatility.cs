namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

/// <summary>Result of one realised-volatility computation.</summary>
public sealed record IranHistoricalVolatilityResult(
    double Volatility,
    int Returns,
    DateOnly From,
    DateOnly To);

/// <summary>
/// Pure annualised close-to-close realised volatility. No I/O, no clock.
///
/// <para>Ported from app/logic/sma.py::historical_volatility. The series is
/// the <c>20 * months</c> most recent closes up to and including the newest;
/// every consecutive pair with a finite, strictly positive close contributes
/// one log return <c>ln(P1 / P0)</c>; the result is the sample standard
/// deviation (divisor <c>n - 1</c>) annualised by <c>sqrt(value * 240)</c>.
/// The bar count and the trading-day count are independent constants and
/// must not be tied together.</para>
/// </summary>
public static class IranHistoricalVolatility
{
    public const int TradingDaysPerYear = 240;
    public const int TradingDaysPerMonth = 20;

    /// <summary>Fewer usable returns in the window means no value, mirroring
    /// the Python <c>n_days &lt; 21</c> guard.</summary>
    public const int MinReturns = 20;

    /// <summary>
    /// The window's enum value is read as a month count, so the bar count is TradingDaysPerMonth
    /// times that value.
    /// </summary>
    public static int ReturnsIn(IranHvWindow window) =>
        TradingDaysPerMonth * (int)window;

    public static string Label(IranHvWindow window) => window switch
    {
        IranHvWindow.ThreeMonths => "۳ ماهه",
        IranHvWindow.SixMonths => "۶ ماهه",
        _ => "۱ ساله"
    };

    /// <summary>
    /// Computes realised volatility from daily closes. Dates may arrive in
    /// any order; they are sorted ascending and de-duplicated (last wins),
    /// matching the Python <c>dropna().sort_index()</c>. Returns <c>null</c>
    /// when fewer than <see cref="MinReturns"/> finite returns exist or the
    /// result is not finite and positive.
    /// </summary>
    public static IranHistoricalVolatilityResult? Compute(
        IEnumerable<(DateOnly At, decimal Close)> closes,
        IranHvWindow window)
    {
        ArgumentNullException.ThrowIfNull(closes);

        var byDate = new SortedDictionary<DateOnly, decimal>();
        foreach (var (at, close) in closes)
        {
            if (close > 0m)
            {
                // Later entries for the same date overwrite earlier ones, so a duplicated date
                // keeps the last close seen; non-positive closes are dropped before they can reach
                // the logarithm.
                byDate[at] = close;
            }
        }

        var wanted = ReturnsIn(window);
        // Takes the newest wanted + 1 closes, because n returns need n + 1 prices. For ThreeMonths
        // with a window value of 3, that is 61 closes giving 60 returns.
        var recentCloses = byDate
            .Skip(Math.Max(0, byDate.Count - (wanted + 1)))
            .ToList();

        // With fewer than 21 usable closes the window yields under 20 returns and no value is
        // produced; an empty input ends here too.
        if (recentCloses.Count - 1 < MinReturns)
        {
            return null;
        }

        var logs = new double[recentCloses.Count - 1];
        for (var i = 1; i < recentCloses.Count; i++)
        {
            logs[i - 1] = Math.Log((double)recentCloses[i].Value / (double)recentCloses[i - 1].Value);
        }

        // Sample standard deviation: divisor n - 1.
        var mean = logs.Average();
        // The n - 1 divisor is safe here because the guard above leaves at least 20 returns.
        var variance = logs.Sum(r => (r - mean) * (r - mean)) / (logs.Length - 1);
        // Daily deviation times sqrt(240): a daily deviation of 0.02 gives about 0.02 * 15.49 =
        // 0.31.
        var volatility = Math.Sqrt(variance) * Math.Sqrt(TradingDaysPerYear);

        // A constant price series has zero variance and returns null rather than a zero
        // volatility.
        return double.IsFinite(volatility) && volatility > 0
            ? new IranHistoricalVolatilityResult(
                volatility,
                logs.Length,
                recentCloses[0].Key,
                recentCloses[^1].Key)
            : null;
    }
}
