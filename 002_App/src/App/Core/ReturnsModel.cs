using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;

namespace App.Core;

/// <summary>A sold leg, as the margin book knows it.</summary>
internal readonly record struct OptionPairKey(string Symbol);

/// <summary>The returns read at one underlying price.</summary>
/// <param name="MovePercent">The move from the current price, in percent (5 is 5 %); null without a current price.</param>
/// <param name="ExpiryIsEstimate">True when legs outlive the nearest expiry, so its figure is model-valued.</param>
/// <param name="Days">Days to the nearest expiry, the horizon of <paramref name="Returns"/>.</param>
/// <param name="ReturnsNote">Why the capital, and so the returns, is missing; null when it is usable.</param>
internal sealed record ReturnsPoint(decimal Spot, decimal? MovePercent, decimal? TodayPnl, decimal? ExpiryPnl, bool ExpiryIsEstimate,
    decimal? Capital, OptionPeriodReturns Returns, int Days, string? ReturnsNote);

/// <summary>
/// Capital employed and returns of the lab's workspace, in the analysis unit. A sold leg is backed by
/// the margin the user entered for it (rial per contract, in the book) or else by the exchange
/// margin the margin model works out for it.
/// </summary>
internal sealed class ReturnsModel
{
    private readonly Func<decimal> _factor;
    private readonly Func<decimal> _contractSize;
    private readonly Func<DateOnly> _today;
    private readonly Func<double> _rate;
    private readonly MarginModel _margin;

    public ReturnsModel(ContractPremiumBook book, Func<decimal> factor, Func<decimal> contractSize, Func<DateOnly> today,
        Func<double> rate, MarginModel margin)
    {
        Book = book;
        _factor = factor;
        _contractSize = contractSize;
        _today = today;
        _rate = rate;
        _margin = margin;
        book.Changed += () => Changed?.Invoke();
        margin.Changed += () => Changed?.Invoke();
    }

    public ContractPremiumBook Book { get; }

    /// <summary>Rial amounts times this give analysis-unit amounts.</summary>
    public decimal UnitFactor => _factor();

    /// <summary>Raised when an entered margin or the margin rules change.</summary>
    public event Action? Changed;

    /// <summary>True when the user entered the sold leg's margin.</summary>
    public bool IsSatisfied(OptionPairKey key) => Book.GetRial(key.Symbol) is not null;

    /// <summary>The exchange margin of one contract of a sold leg, in the analysis unit; null when it cannot be worked out.</summary>
    public decimal? MarginPerContract(OptionStrategyWorkspace workspace, string symbol) =>
        _margin.Compute(workspace).Margin is { } figures
        && figures.Rial.ByShortLeg.TryGetValue(symbol, out var total)
        && workspace.ActiveLegs.FirstOrDefault(l => l.Symbol == symbol && l.Side == OrderSide.Sell) is { Quantity: > 0m } leg
            ? total / (leg.Quantity / figures.ContractSize) * figures.Factor
            : null;

    public ReturnsPoint? At(OptionStrategyWorkspace workspace, decimal spot)
    {
        if (workspace.ActiveLegs.Count == 0 || spot <= 0m || OptionCapitalReturns.NearestExpiry(workspace) is not { } expiry)
            return null;
        DateOnly today = _today();
        double rate = _rate();
        decimal factor = _factor(), size = _contractSize();
        MarginResult margin = _margin.Compute(workspace);
        decimal? MarginOf(OptionWorkspaceLeg leg) =>
            Book.GetRial(leg.Symbol) is { } rial && size > 0m ? rial * leg.Quantity / size * factor
            : margin.Margin?.Rial.ByShortLeg.TryGetValue(leg.Symbol, out var amount) == true ? amount * factor : null;
        OptionCapitalEmployed capital = OptionCapitalReturns.Capital(workspace, MarginOf);
        decimal? todayPnl = OptionProjection.Project(workspace, today, spot, riskFreeRate: rate).Pnl;
        decimal? expiryPnl = OptionProjection.Project(workspace, expiry, spot, riskFreeRate: rate).Pnl;
        int days = OptionCapitalReturns.DaysToNearestExpiry(workspace, today);
        return new ReturnsPoint(spot,
            workspace.UnderlyingPrice > 0m ? (spot - workspace.UnderlyingPrice) / workspace.UnderlyingPrice * 100m : null,
            todayPnl, expiryPnl, !workspace.IsSingleExpiry, capital.Capital,
            expiryPnl is { } pnl ? OptionCapitalReturns.Returns(pnl, capital.Capital, days) : OptionPeriodReturns.None,
            days, capital.IsUsable ? null : margin.Why ?? string.Empty);
    }

    /// <summary>Capital, monthly and annual return at the current price; empty when there is none.</summary>
    public string Line(OptionStrategyWorkspace workspace, string unit) =>
        At(workspace, workspace.UnderlyingPrice) is { Capital: { } capital } point
            ? $"{FormatMoney(capital, unit)} · {FormatPercent(point.Returns.MonthlySimple)} · {FormatAnnual(point.Returns.AnnualCompound, point.Days)}"
            : string.Empty;

    /// <summary>The returns card's text: the same line, once the payoff is valid.</summary>
    public string Describe(OptionStrategyWorkspace workspace, OptionWorkspaceMetrics? metrics, string unit) =>
        metrics is { IsPayoffValid: true } ? Line(workspace, unit) : string.Empty;

    public static string FormatMoney(decimal amount, string unit) =>
        Math.Round(amount, 0, MidpointRounding.AwayFromZero).ToString("#,##0", CultureInfo.InvariantCulture) + " " + unit;

    public static string FormatPrice(decimal price, string unit) =>
        price.ToString("#,##0.##", CultureInfo.InvariantCulture) + " " + unit;

    /// <summary>A fraction as a percentage (0.05 gives 5٪); a missing figure is the table's dash.</summary>
    public static string FormatPercent(decimal? fraction) =>
        fraction is { } f ? (f * 100m).ToString("0.#", CultureInfo.InvariantCulture) + "٪" : StringTable.StringEntry329();

    /// <summary>The annual compound return; the dash without one or without a day to annualise over.</summary>
    public static string FormatAnnual(decimal? annual, int days) =>
        days > 0 ? FormatPercent(annual) : StringTable.StringEntry329();

    /// <summary>How the annual figure is derived from the period return r; null without a figure.</summary>
    public static string? DescribeAnnual(decimal? annual, int days) =>
        annual is null || days <= 0 ? null : $"(1 + r)^(365/{days}) − 1";
}
