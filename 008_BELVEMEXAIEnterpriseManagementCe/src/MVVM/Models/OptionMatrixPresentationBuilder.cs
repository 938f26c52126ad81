/*
 * Turns an already computed option time matrix into display-ready text, colors and tooltips for a
 * WPF grid, without recomputing any values. Build first converts each complete cell's P&L into the
 * chosen unit and records the largest absolute value. It then walks the strikes from last to first
 * to build rows, shading each cell by its share of that maximum through Heat. Column headers, the
 * title and the caveat come from the matrix dates, the unit and the completeness flags.
 */
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>ماتریس نسبت مستقیم کش‌شده به نمایش UI — بدون محاسبه در ماتریس.</summary>
public static class OptionMatrixPresentationBuilder
{
    /// <summary>
    /// Six-digit RGB hex values; Heat puts an alpha byte in front of one of them to form a WPF
    /// #AARRGGBB color.
    /// </summary>
    private const string GreenBase = "2E7D32";
    private const string RedBase = "C62828";
    private const string GrayBase = "90A4AE";

    public static OptionMatrixPresentation Build(
        OptionTimeMatrix matrix,
        OptionPnlUnit unit,
        OptionWorkspaceMetrics metrics)
    {
        ArgumentNullException.ThrowIfNull(matrix);
        ArgumentNullException.ThrowIfNull(metrics);

        // An empty strike or date axis returns early, before the arrays below are allocated, using
        // the matrix caveat or a fallback message.
        if (matrix.Strikes.Count == 0 || matrix.Dates.Count == 0)
        {
            return OptionMatrixPresentation.Empty(matrix.Caveat ?? "ماتریسی برای نمایش نیست.");
        }

        // Each header is the day number plus a two-letter weekday, so Monday the 3rd gives "3Mo".
        var columnHeaders = matrix.Dates
            .Select(d => $"{d.Day}{WeekdayLetter(d)}")
            .ToList();
        var columnTooltips = matrix.Dates.Select(d => d.ToString("d MMM yyyy", CultureInfo.InvariantCulture)).ToList();

        // Unit values [row, column] for tooltips and max-abs for heat scaling.
        var maxAbs = 0m;
        var unitValues = new decimal?[matrix.Strikes.Count, matrix.Dates.Count];
        var contracts = new decimal?[matrix.Strikes.Count, matrix.Dates.Count];
        for (var i = 0; i < matrix.Strikes.Count; i++)
        {
            for (var j = 0; j < matrix.Dates.Count; j++)
            {
                var cell = matrix.At(i, j);
                // Only complete cells with a P&L get a unit value, and only non-null values feed
                // maxAbs. A null value becomes the dash placeholder cell in the second pass.
                var unitValue = cell.IsComplete && cell.Pnl is { } pnl
                    ? OptionPnlUnits.ToUnit(pnl, unit, metrics, cell.ContractValue)
                    : null;
                unitValues[i, j] = unitValue;
                contracts[i, j] = cell.ContractValue;
                if (unitValue is { } v && Math.Abs(v) > maxAbs)
                {
                    maxAbs = Math.Abs(v);
                }
            }
        }

        var rows = new List<OptionMatrixRow>();
        // Last strike first (top row).
        for (var i = matrix.Strikes.Count - 1; i >= 0; i--)
        {
            var strike = matrix.Strikes[i];
            var cells = new List<OptionMatrixCell>();
            for (var j = 0; j < matrix.Dates.Count; j++)
            {
                var unitValue = unitValues[i, j];
                if (unitValue is null)
                {
                    cells.Add(new OptionMatrixCell("—", null, "#2690A4AE", "#FF546E7A", "محاسبه نشد"));
                    continue;
                }

                var (bg, fg) = Heat(unitValue.Value, maxAbs);
                var tooltip = BuildTooltip(matrix, unit, metrics, i, j, unitValue.Value, contracts[i, j]);
                // Cells whose date equals the last date show the bare value; all earlier columns
                // get an "≈ " prefix.
                var text = (matrix.Dates[j] == matrix.Dates[matrix.Dates.Count - 1] ? "" : "≈ ") + FormatValue(unitValue.Value, unit);
                cells.Add(new OptionMatrixCell(text, unitValue, bg, fg, tooltip));
            }

            rows.Add(new OptionMatrixRow(OptionNumberFormat.Strike(strike), "", cells));
        }

        var unitLabel = unit switch
        {
            OptionPnlUnit.Usd => "سود/زیان دلاری",
            OptionPnlUnit.PercentOfCost => "٪ نسبت به پریمیوم",
            OptionPnlUnit.ContractValue => "ارزش قرارداد",
            OptionPnlUnit.PercentOfMaxRisk => "٪ از حداکثر ریسک",
            _ => "",
        };
        var fee = matrix.IsFeeAdjusted ? " — خالص پس از کارمزد تخمینی" : "";
        var title = $"ماتریس {unitLabel}{fee} — سطر: استرایک · ستون: تاریخ ارزیابی (برآورد مدل تا سررسید)";

        // For an incomplete matrix, the existing caveat and the count of failed cells are joined
        // with a space, and blank parts are dropped.
        var caveat = matrix.IsComplete
            ? matrix.Caveat
            : string.Join(" ", new[] { matrix.Caveat, $"{matrix.IncompleteCellCount} سلول محاسبه نشد." }.Where(s => !string.IsNullOrWhiteSpace(s)));
        return new OptionMatrixPresentation
        {
            Title = title,
            ColumnHeaders = columnHeaders,
            ColumnTooltips = columnTooltips,
            Rows = rows,
            IsComplete = matrix.IsComplete,
            Caveat = caveat,
        };
    }

    /// <summary>
    /// Friday is the only day left for the default arm.
    /// </summary>
    private static string WeekdayLetter(DateOnly d) => d.DayOfWeek switch
    {
        DayOfWeek.Saturday => "Sa",
        DayOfWeek.Sunday => "Su",
        DayOfWeek.Monday => "Mo",
        DayOfWeek.Tuesday => "Tu",
        DayOfWeek.Wednesday => "We",
        DayOfWeek.Thursday => "Th",
        _ => "Fr",
    };

    private static (string Background, string Foreground) Heat(decimal value, decimal maxAbs)
    {
        // With maxAbs at zero the magnitude is 0, so alpha stays at 26. For value 50 and maxAbs
        // 100, magnitude is 0.5 and alpha is round(26 + 0.5 × 178) = 115, hex 73, giving
        // "#732E7D32" with dark text. For value -100, alpha is 204, which gives "#FFC62828" with
        // white text. A value of exactly zero uses the gray base.
        var magnitude = maxAbs <= 0m ? 0m : Math.Min(1m, Math.Abs(value) / maxAbs);
        var alpha = (int)Math.Round(26m + magnitude * (204m - 26m));
        var alphaHex = alpha.ToString("X2", CultureInfo.InvariantCulture);
        var baseHex = value > 0m ? GreenBase : value < 0m ? RedBase : GrayBase;
        // Heavy cells (alpha from 130 up) go fully opaque and switch to white text.
        // Lighter cells keep their computed first byte in front of the base color, which WPF reads
        // as alpha, so small values stay faint with dark text.
        var background = alpha >= 130 ? "#FF" + baseHex : "#" + alphaHex + baseHex;
        var foreground = alpha >= 130 ? "#FFFFFFFF" : "#FF263238";
        return (background, foreground);
    }

    /// <summary>
    /// Contract value keeps two decimals; the other units are rounded to whole numbers with group
    /// separators, so 1234.6 shows as "1,235".
    /// </summary>
    private static string FormatValue(decimal v, OptionPnlUnit unit) =>
        unit == OptionPnlUnit.ContractValue
            ? v.ToString("N2", CultureInfo.InvariantCulture)
            : Math.Round(v, 0).ToString("N0", CultureInfo.InvariantCulture);

    private static string BuildTooltip(
        OptionTimeMatrix matrix,
        OptionPnlUnit unit,
        OptionWorkspaceMetrics metrics,
        int i,
        int j,
        decimal unitValue,
        decimal? contractValue)
    {
        var cell = matrix.At(i, j);
        var parts = new List<string>
        {
            $"استرایک {OptionNumberFormat.Strike(matrix.Strikes[i])}",
            $"تاریخ {matrix.Dates[j].ToString("d MMM yyyy", CultureInfo.InvariantCulture)}",
        };
        // The tooltip always shows dollar P&L, or a dash when it is missing. Contract value is
        // added only when present, and the converted value only for units other than Usd, labeled
        // through unitLabel.
        parts.Add($"دلاری: {(cell.Pnl is { } d ? d.ToString("N2", CultureInfo.InvariantCulture) : "—")}");
        if (contractValue is { } cv)
        {
            parts.Add($"ارزش قرارداد: {cv.ToString("N2", CultureInfo.InvariantCulture)}");
        }

        if (unit != OptionPnlUnit.Usd)
        {
            parts.Add($"{unitLabel(unit)}: {unitValue.ToString("N2", CultureInfo.InvariantCulture)}");
        }

        return string.Join(" · ", parts);
    }

    private static string unitLabel(OptionPnlUnit unit) => unit switch
    {
        OptionPnlUnit.PercentOfCost => "٪ پریمیوم",
        OptionPnlUnit.PercentOfMaxRisk => "٪ ریسک",
        _ => "",
    };
}
