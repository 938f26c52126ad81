/*
 * Turns an option strategy workspace into a profit-and-loss heatmap table, with underlying prices
 * as rows and dates as columns, along with its cell colours and text. BuildPayoffChart builds a
 * price ladder around the spot price with BuildStrikeLadder and RoundToNiceStep, then passes it to
 * OptionTimeMatrixBuilder. It converts each cell's profit or loss into the chosen PnlDisplay unit,
 * then scales the colours against the largest absolute value in the whole table. The per-cell
 * text, the footer and the summary line from BuildInsight are all built from that one pass. The
 * contrast helpers pick a readable text colour for each coloured background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using App.OptionPayoff;
using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;

namespace App.Core;

internal sealed record PnlDisplay(OptionPnlUnit Unit, string Text, bool OfMaxProfit = false)
{
    /// <summary>
    /// PercentOfMaxRisk is counted as a percent unit here, so FormatValue gives it the percent style even
    /// though its label reads as a per-contract amount.
    /// </summary>
    public bool IsPercent => OfMaxProfit || Unit is OptionPnlUnit.PercentOfCost or OptionPnlUnit.PercentOfMaxRisk;
}

internal static class PayoffCalculator
{
    /// <summary>
    /// The ladder gets this many steps below and above spot, so it has at most 15 evenly spaced
    /// points before any leg strikes are added.
    /// </summary>
    public const int StepsEachSide = 7;
    public const int MaxDateColumns = 8;
    public const double DefaultRangePercent = 15d;

    public const string PercentOfMaxProfitText = "درصد سود و زیان نسبت به حداکثر سود";
    public const string UncappedProfitNote = "بیشترین سود این استراتژی سقف ندارد";
    public const string NoProfitNote = "بیشترین سود این استراتژی در سررسید مثبت نیست";

    /// <summary>
    /// The last entry reuses the Usd unit but sets OfMaxProfit, so ToDisplayValue sends it to
    /// ToPercentOfMaxProfit instead of OptionPnlUnits.
    /// </summary>
    public static readonly IReadOnlyList<PnlDisplay> Units =
    [
        new PnlDisplay(OptionPnlUnit.Usd, "ریال", false),
        new PnlDisplay(OptionPnlUnit.PercentOfCost, "درصد", false),
        new PnlDisplay(OptionPnlUnit.ContractValue, "هر تن دارایی پایه", false),
        new PnlDisplay(OptionPnlUnit.PercentOfMaxRisk, "هر قرارداد", false),
        new PnlDisplay(OptionPnlUnit.Usd, PercentOfMaxProfitText, true),
    ];

    private const double GreenHue = 152d;
    private const double CoralHue = 6d;

    /// <summary>
    /// Returns null when the maximum profit is missing or not positive, so there is no division by
    /// zero. Example: a pnl of 250 against a max profit of 1000 gives 25.00.
    /// </summary>
    public static decimal? ToPercentOfMaxProfit(decimal pnl, OptionWorkspaceMetrics metrics)
    {
        var maxProfit = metrics.MaxProfit;
        if (maxProfit is null or <= 0m) return null;
        return Math.Round(pnl / (decimal)maxProfit * 100m, 2, MidpointRounding.AwayFromZero);
    }

    public static decimal? ToDisplayValue(decimal pnl, PnlDisplay display, OptionWorkspaceMetrics metrics, decimal? contractValue)
        => display.OfMaxProfit ? ToPercentOfMaxProfit(pnl, metrics) : OptionPnlUnits.ToUnit(pnl, display.Unit, metrics, contractValue);

    /// <summary>
    /// Example: a spot of 1000 at 15% gives a range of 150 and a step of RoundToNiceStep(21.43) =
    /// 20, so the ladder runs 860..1140. Leg strikes from 850 to 1150 are also added. The SortedSet
    /// removes duplicates and keeps prices in ascending order.
    /// </summary>
    public static IReadOnlyList<decimal> BuildStrikeLadder(decimal spot, double rangePercent, IEnumerable<decimal> legStrikes)
    {
        if (spot <= 0m || rangePercent <= 0d) return Array.Empty<decimal>();
        var range = spot * (decimal)rangePercent / 100m;
        var step = RoundToNiceStep((spot * (decimal)rangePercent / 100m) / StepsEachSide);
        var ladder = new SortedSet<decimal> { spot };
        for (var i = 1; i <= StepsEachSide && step > 0m; i++)
        {
            // Points below spot that would be zero or negative are skipped, so the ladder can be
            // lopsided when the range is wide.
            if (spot - (decimal)i * step > 0m) ladder.Add(spot - (decimal)i * step);
            ladder.Add(spot + (decimal)i * step);
        }
        foreach (var strike in legStrikes)
        {
            if (strike > 0m && strike >= spot - range && strike <= spot + range) ladder.Add(strike);
        }

        return ladder.ToList();
    }

    /// <summary>۱ و ۲ و ۵ ضربدر توانی از ۱۰؛ از بزرگ‌ترین پایه می‌ایستد.</summary>
    public static decimal RoundToNiceStep(decimal value)
    {
        // Example: for 21.43 the magnitude settles at 10, and the first factor that fits is 2,
        // which gives 20.
        if (value <= 0m) return 0m;
        var magnitude = 1m;
        while (magnitude * 10m <= value) magnitude *= 10m;
        while (magnitude > value && magnitude > 0.0001m) magnitude /= 10m;
        foreach (var factor in new[] { 5m, 2m, 1m })
        {
            if (factor * magnitude <= value) return factor * magnitude;
        }

        return magnitude;
    }

    public static MatrixTable BuildPayoffChart(OptionStrategyWorkspace workspace, OptionWorkspaceMetrics metrics, DateOnly date, PnlDisplay display, double rangePercent, double volatility, double riskFreeRate,
        string unitName, string dateText, OptionFeePolicy feePolicy = null)
    {
        var today = date;

        // The checks run in order and each one returns an empty table with its own message. The
        // expiry check needs at least one active leg, and the first check ensures that.
        if (metrics is null || !metrics.IsPayoffValid || workspace.ActiveLegs.Count == 0)
        {
            return MatrixTable.Empty("هیچ پای فعالی وجود ندارد؛ نقشه حرارتی خالی است.");
        }

        if (workspace.UnderlyingPrice <= 0m)
        {
            return MatrixTable.Empty("قیمت دارایی پایه تعیین نشده است.");
        }

        if (workspace.ActiveLegs.Max(leg => leg.Expiry) <= today)
        {
            return MatrixTable.Empty("گسترهٔ تاریخ خالی است؛ همهٔ اختیارها منقضی‌ شده‌اند.");
        }

        var spot = workspace.UnderlyingPrice;
        var strikes = BuildStrikeLadder(spot, rangePercent, workspace.ActiveLegs.Select(leg => leg.Strike));

        // The range passed here is 0.0001 above the ladder's percent.
        var matrix = OptionTimeMatrixBuilder.Build(workspace, today, strikes, (decimal)rangePercent + 0.0001m, MaxDateColumns, volatility,
            feePolicy: feePolicy, riskFreeRate: riskFreeRate);
        if (matrix.Strikes.Count == 0 || matrix.Dates.Count == 0)
        {
            return MatrixTable.Empty(matrix.Caveat ?? "تولید ماتریس محاسبات ناموفق بود.");
        }

        // The last matrix date is treated as expiry, and its header uses the expiry label even
        // when it falls on today.
        var expiry = matrix.Dates[^1];
        var columns = matrix.Dates.Select(day =>
        {
            var days = day.DayNumber - today.DayNumber;
            var jalali = TsetmcJalali.Format(day);
            // Takes the text from the sixth character on when the Jalali date has at least ten
            // characters. Shorter text is kept whole.
            var shortDate = jalali.Length >= 10 ? jalali[5..] : jalali;
            var head = day == expiry ? "سررسید" : days == 0 ? "امروز" : $"{days}روز";
            // The tooltip starts with the full Jalali date, followed by the StringEntry297
            // separator. BuildInsight splits on that separator to get the date back.
            return new HeatmapColumn(day, shortDate, head, jalali + StringTable.StringEntry297() + (days == 0 ? "امروز" : $"{days} روز دیگر"), day == expiry);
        }).ToList();

        // The first pass stores the display values and finds maxAbs. Colours need the largest
        // value across the whole table before any cell can be coloured.
        var cells = new decimal?[matrix.Strikes.Count, matrix.Dates.Count];
        var maxAbs = 0m;
        for (var strikeIndex = 0; strikeIndex < matrix.Strikes.Count; strikeIndex++)
        {
            for (var dateIndex = 0; dateIndex < matrix.Dates.Count; dateIndex++)
            {
                var cell = matrix.At(strikeIndex, dateIndex);
                var value = cell.Pnl is { } pnl ? ToDisplayValue(pnl, display, metrics, cell.ContractValue) : null;
                cells[strikeIndex, dateIndex] = value;
                if (value is { } shown) maxAbs = Math.Max(maxAbs, Math.Abs(shown));
            }
        }

        // The note applies only in percent-of-max-profit mode when max profit is not positive. In
        // that mode every converted value is null, so every cell takes the invalid branch and
        // shows this note.
        var payoffNote = display.OfMaxProfit && metrics.MaxProfit is not > 0m
            ? metrics.MaxProfit is null ? UncappedProfitNote : NoProfitNote
            : null;

        var legStrikes = workspace.ActiveLegs.Select(leg => leg.Strike).ToHashSet();
        var rows = new List<MatrixRow>();
        // Rows are built in reverse matrix order, so the last strike comes first.
        for (var rowIndex = matrix.Strikes.Count - 1; rowIndex >= 0; rowIndex--)
        {
            var price = matrix.Strikes[rowIndex];
            // If a price is both the spot price and a leg strike, the spot marker takes
            // precedence.
            var marker = price == spot ? "قیمت فعلی پایه" : legStrikes.Contains(price) ? "اعمال پا" : string.Empty;
            var cellsInRow = new List<MatrixCell>();
            for (var dateIndex = 0; dateIndex < matrix.Dates.Count; dateIndex++)
            {
                var tooltip = columns[dateIndex].Tooltip;
                if (cells[rowIndex, dateIndex] is not { } value)
                {
                    cellsInRow.Add(new MatrixCell("دادهٔ نامعتبر", null, ThemePalette.Raised, ThemePalette.TextSoft,
                        $"{FormatNumeral(price)}{StringTable.StringEntry297()}{tooltip}{StringTable.StringEntry035()}" + (payoffNote ?? "خارج از گسترهٔ تولیدپذیر مدل")));
                    continue;
                }

                var (background, foreground) = GetCellColors(value, maxAbs);
                // Columns other than expiry get a prefix word, and their content adds a
                // model-extrapolation line.
                var text = (columns[dateIndex].IsExpiry ? string.Empty : "حدود ") + FormatValue(value, display);
                var content = $"سود و زیان موجودی شما در تاریخ {dateText}{Environment.NewLine}{tooltip}{Environment.NewLine}" +
                              $"قیمت {FormatNumeral(price)}{Environment.NewLine}هر {unitName}: {RatioLine(value, display, unitName)}" +
                              (columns[dateIndex].IsExpiry ? "" : $"{Environment.NewLine}با برونیابی مدل");
                cellsInRow.Add(new MatrixCell(text, value, background, foreground, content));
            }

            rows.Add(new MatrixRow(price, FormatNumeral(price), marker, cellsInRow));
        }

        // In percent-of-max-profit mode, the unit label is replaced by unitName for the title.
        var unitText = display.Text.Replace(PercentOfMaxProfitText, unitName, StringComparison.Ordinal);
        var titleText = $"{unitText} در تاریخ {dateText} در گسترهٔ قیمت {unitName}بیشترین و کمترین سود و زیان هر ";
        var stockText = workspace.Stock is not null ? OptionLegTexts.GetSideNote(workspace.Stock.Side) + StringTable.FQ() : null;
        // Only the non-blank parts are joined, separated by two spaces.
        var footerText = string.Join("  ", new[] { payoffNote is null ? null : payoffNote + StringTable.FQ(), matrix.Caveat, stockText, "به عبارت دیگر سود و زیان خالص شما در تاریخ گذشته بر اساس سررسید متفاوت هر پا ثبت می گردد" }.Where(line => !string.IsNullOrWhiteSpace(line)));

        return new MatrixTable(titleText, columns, rows, footerText, BuildInsight(rows, columns, spot, display, unitName, dateText));
    }

    private static string BuildInsight(IReadOnlyList<MatrixRow> rows, IReadOnlyList<HeatmapColumn> columns, decimal spot,
        PnlDisplay unit, string unitText, string dateText)
    {
        // Rows cannot be empty here because the matrix had strikes. If spot is not on the ladder,
        // the middle row is used.
        var row = rows.FirstOrDefault(candidate => candidate.Price == spot) ?? rows[rows.Count / 2];
        // With fewer than three columns the first column is used. Otherwise the middle one is
        // used, for example index 2 of 5.
        var middle = columns.Count >= 3 ? columns.Count / 2 : 0;
        var immediate = row.Cells[middle];
        var horizon = row.Cells[^1];
        if (immediate.Value is not { } immediateValue) return string.Empty;
        var insight = $"در قیمت {row.PriceText}، نزدیک‌ترین تاریخ سود و زیان خالص‌: {columns[middle].Head}: {immediate.Text} {dateText}\n{columns[middle].Tooltip.Split(StringTable.StringEntry297(), StringSplitOptions.None)[0]}\nدر قیمت فعلی پایه {row.PriceText}{StringTable.StringEntry034()}{unitText}، " +
                      $"{RatioLine(immediateValue, unit, unitText)}";
        // The horizon sentence is added only when the chosen column is not already the expiry
        // column.
        if (!columns[middle].IsExpiry && horizon.Value is { } horizonValue)
        {
            insight += $" افق نهایی {horizon.Text}، سود و زیان خالص منطقی و کمتر شده {RatioLine(horizonValue, unit, unitText)}";
        }

        return insight;
    }

    /// <summary>
    /// Negative values are negated, and a separate prefix string carries the sign, so the number
    /// itself is always shown as non-negative.
    /// </summary>
    private static string RatioLine(decimal value, PnlDisplay unit, string unitText)
    {
        if (unit.OfMaxProfit)
        {
            return value >= 0m
                ? StringTable.FY() + Money(value) + StringTable.Fx()
                : StringTable.FX() + Money(-value) + StringTable.Fx();
        }

        return unit.Unit switch
        {
            OptionPnlUnit.ContractValue => StringTable.Fy() + FormatNumeral(value) + StringTable.StringEntry034() + unitText,
            OptionPnlUnit.PercentOfCost => value >= 0m
                ? StringTable.FY() + Money(value) + StringTable.FZ()
                : StringTable.FX() + Money(-value) + StringTable.FZ(),
            OptionPnlUnit.PercentOfMaxRisk => value >= 0m
                ? StringTable.FY() + Money(value) + StringTable.Fz()
                : StringTable.FX() + Money(-value) + StringTable.Fz(),
            _ => value >= 0m
                ? StringTable.fa() + FormatNumeral(value) + StringTable.StringEntry034() + unitText
                : StringTable.fA() + FormatNumeral(-value) + StringTable.StringEntry034() + unitText,
        };
    }

    private static string Money(decimal value) => FormatNumeral(value) + "٪";

    /// <summary>
    /// Rounds to a whole number away from zero and uses comma grouping, for example 1234.5 gives
    /// "1,235". Percent values are rounded the same way, so 25.37 shows as 25٪.
    /// </summary>
    private static string FormatNumeral(decimal value) => Math.Round(value, 0, MidpointRounding.AwayFromZero).ToString("#,##0", System.Globalization.CultureInfo.InvariantCulture);

    public static string FormatValue(decimal value, PnlDisplay unit) => !unit.IsPercent ? FormatNumeral(value) : Money(value);

    public static (Color Background, Color Foreground) GetCellColors(decimal value, decimal maxAbs)
    {
        // A zero value, or an all-zero table, gets the neutral raised colour.
        if (value == 0m || maxAbs <= 0m)
        {
            return (ThemePalette.Raised, ThemePalette.Text);
        }

        // Intensity is relative to the largest absolute cell value. For example, -50 against a
        // maxAbs of 200 gives 0.25, a light coral.
        var intensity = (double)Math.Min(1m, Math.Abs(value) / maxAbs);
        // Saturation and lightness change with intensity. In the light theme lightness falls from
        // 0.94 to 0.68, and in the dark theme it rises from 0.14 to 0.28.
        var background = ThemeManager.IsLight
            ? ThemePalette.FromHsl(255, value > 0m ? GreenHue : CoralHue, 0.45 + 0.2 * intensity, 0.94 - 0.26 * intensity)
            : ThemePalette.FromHsl(255, value > 0m ? GreenHue : CoralHue, 0.35 + 0.25 * intensity, 0.14 + 0.14 * intensity);
        var onLight = GetContrastRatio(ThemePalette.Text, background);
        var onDark = GetContrastRatio(ThemePalette.Window, background);
        // Whichever of Text and Window contrasts more with the background is chosen as the
        // foreground.
        return (background, onLight >= onDark ? ThemePalette.Text : ThemePalette.Window);
    }

    /// <summary>نوشتهٔ ثانویِ پاک‌خوان روی پسزمینهٔ ثبت‌شدهٔ پانل.</summary>
    public static Color GetReadableTextColor(Color background) => GetContrastRatio(ThemePalette.TextSoft, background) >= ContrastEnforcer.MinContrast
        ? ThemePalette.TextSoft
        : ThemePalette.Text;

    /// <summary>
    /// Uses the WCAG contrast-ratio formula. The result ranges from 1 for identical luminances up
    /// to 21 for black on white.
    /// </summary>
    public static double GetContrastRatio(Color foreground, Color background)
    {
        var lighter = Math.Max(GetRelativeLuminance(foreground), GetRelativeLuminance(background));
        var darker = Math.Min(GetRelativeLuminance(foreground), GetRelativeLuminance(background));
        return (lighter + 0.05) / (darker + 0.05);
    }

    /// <summary>خطی RGB را به خطی ۰ تا ۱ می‌برد.</summary>
    internal static double ToLinearChannel(byte channel)
    {
        var value = channel / 255d;
        // This is the sRGB transfer curve. Channels at or below 0.03928 are treated as linear.
        return value <= 0.03928 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
    }

    /// <summary>
    /// The weights add up to 1, so white gives a luminance of 1 and black gives 0.
    /// </summary>
    internal static double GetRelativeLuminance(Color color) => 0.2126 * ToLinearChannel(color.R) + 0.7152 * ToLinearChannel(color.G) + 0.0722 * ToLinearChannel(color.B);
}
