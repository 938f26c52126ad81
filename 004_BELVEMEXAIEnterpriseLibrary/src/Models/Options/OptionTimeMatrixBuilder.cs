/*
 * Builds a strike-by-date grid of projected portfolio profit for an option workspace, along with a
 * caveat string that summarises the grid's quality. Rows are the chain strikes that fall within a
 * percentage window around spot. Columns come from BuildDateAxis, running from asOf to the latest
 * expiry among the active legs. Each cell is priced independently by OptionProjection.Project,
 * treating the row's strike as the hypothetical underlying price at the column's date. Counts of
 * incomplete cells and fallback-IV cells, plus the optional fee policy, then decide the caveat
 * text and the completeness flags on the returned OptionTimeMatrix.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// ماتریس قیمت × زمان: سود پرتفوی میز کار به ازای «قیمت پایه» روی ردیف (استرایک‌های زنجیره داخل
/// بازهٔ ±RANGE اسپات) و «تاریخ» روی ستون (از امروز تا دورترین سررسید پاهای فعال).
/// </summary>
public static class OptionTimeMatrixBuilder
{
    /// <summary>
    /// قیمت فعلی پایهٔ میز کار (<c>UnderlyingPrice</c>) باید مثبت باشد (۰ = نامعلوم). استرایک‌های مثبت و
    /// یکتا در بازهٔ ±rangePercent٪ اسپات ردیف‌ها می‌شوند؛ ستون‌ها را <see cref="BuildDateAxis"/> می‌سازد.
    /// </summary>
    public static OptionTimeMatrix Build(
        OptionStrategyWorkspace workspace,
        DateOnly asOf,
        IEnumerable<decimal> availableStrikes,
        decimal rangePercent,
        int maxDateColumns = 30,
        double volMultiplier = 1.0,
        IReadOnlyDictionary<DateOnly, decimal>? fallbackIvByExpiry = null,
        OptionFeePolicy? feePolicy = null,
        OptionFeeStyle feeStyle = OptionFeeStyle.Taker,
        double riskFreeRate = 0.0)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        ArgumentNullException.ThrowIfNull(availableStrikes);
        // The spot centres the strike window, so zero (which means unknown) or a negative value
        // cannot produce a meaningful range and is rejected up front.
        if (workspace.UnderlyingPrice <= 0)
        {
            throw new ArgumentException(
                "قیمت فعلی پایه برای مرکز ماتریس لازم است (۰ = نامعلوم).", nameof(workspace));
        }

        // Capping the range at 100 percent keeps the lower bound at zero or above. Any strike at
        // or below zero is dropped anyway.
        if (rangePercent <= 0 || rangePercent > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(rangePercent), rangePercent, "بازهٔ RANGE باید در (۰، ۱۰۰] درصد باشد.");
        }

        decimal spot = workspace.UnderlyingPrice;
        // For example, spot 100 with rangePercent 10 gives lo 90 and hi 110. Both bounds are
        // inclusive, so strikes of exactly 90 and 110 become rows.
        decimal lo = spot * (1m - rangePercent / 100m);
        decimal hi = spot * (1m + rangePercent / 100m);
        // Non-positive strikes are discarded and duplicates are merged. The list is sorted
        // ascending before the window filter, so row index r always maps to increasing prices.
        List<decimal> strikes = availableStrikes
            .Where(s => s > 0)
            .Distinct()
            .OrderBy(s => s)
            .Where(s => s >= lo && s <= hi)
            .ToList();
        IReadOnlyList<OptionWorkspaceLeg> legs = workspace.ActiveLegs;
        // With no active legs there is no expiry, so the horizon collapses to asOf and the axis
        // becomes the single today column.
        DateOnly horizon = legs.Count == 0 ? asOf : legs.Max(l => l.Expiry);
        // Forcing at least two columns ensures BuildDateAxis never throws, whatever maxDateColumns
        // the caller passes.
        IReadOnlyList<DateOnly> dates = BuildDateAxis(asOf, horizon, Math.Max(maxDateColumns, 2));
        OptionTimeMatrixCell[,] cells = new OptionTimeMatrixCell[strikes.Count, dates.Count];
        int incompleteCells = 0;
        int fallbackIvCells = 0;
        string? firstReason = null;
        // Cells are marked fee-adjusted only when a policy is given and there are active legs to
        // charge fees on.
        bool feeAdjusted = feePolicy != null && legs.Count > 0;
        string? mismatchNote = feePolicy != null
            ? $"سلول\u200Cها خالص پس از کارمزد تخمینی ورود و خروج ({(feeStyle == OptionFeeStyle.Taker ? "Taker" : "Maker")})\u200Cاند؛ ستون سررسید به\u200Cجای کارمزد خروج، کارمزد تسویه (فقط ITM، سقف بر ذاتی) دارد."
            : null;
        for (int r = 0; r < strikes.Count; r++)
        {
            for (int c = 0; c < dates.Count; c++)
            {
                OptionProjectionResult projection = OptionProjection.Project(
                    workspace, dates[c], strikes[r], volMultiplier, fallbackIvByExpiry, feePolicy, feeStyle, riskFreeRate);
                // A cell holds a number only when the projection is complete and actually returned
                // a profit; the profit is rounded to cents with halves going away from zero.
                if (projection.IsComplete && projection.Pnl is { } pnl)
                {
                    cells[r, c] = new OptionTimeMatrixCell(
                        Math.Round(pnl, 2, MidpointRounding.AwayFromZero),
                        projection.ContractValue);
                    if (projection.FallbackIvLegs > 0)
                    {
                        fallbackIvCells++;
                    }
                }
                else
                {
                    // Failed cells are set explicitly to the Incomplete sentinel rather than left
                    // as the array's default value.
                    cells[r, c] = OptionTimeMatrixCell.Incomplete;
                    incompleteCells++;
                    // Only the caveat of the first failed cell in row-major order is kept; it is
                    // appended to the count message below.
                    firstReason ??= projection.Caveat;
                }
            }
        }

        string? caveat;
        // Caveat precedence runs as follows: an empty strike window, then any incomplete cells,
        // then any fallback-IV cells, otherwise no caveat.
        if (strikes.Count == 0)
        {
            caveat = $"هیچ استرایکی داخل بازهٔ ±{rangePercent:0.##}% اسپات نیست — "
                     + "نردبان زنجیره را تازه کنید یا بازه را بازتر بگیرید.";
        }
        else if (incompleteCells > 0)
        {
            caveat = $"{incompleteCells} سلول از {strikes.Count * dates.Count} سلول محاسبه نشد. {firstReason}";
        }
        else if (fallbackIvCells > 0)
        {
            caveat = $"{fallbackIvCells} سلول از {strikes.Count * dates.Count} سلول با IV جایگزین (نه کوت) "
                     + "محاسبه شدند — عدد مدل تقریبی\u200Cتر است.";
        }
        else
        {
            caveat = null;
        }

        if (feePolicy != null)
        {
            string feeLabel = feeStyle == OptionFeeStyle.Taker ? "Taker" : "Maker";
            string feeAdj = feeAdjusted
                ? $"سلول\u200Cها خالص پس از کارمزد تخمینی ورود و خروج ({feeLabel})\u200Cاند."
                : mismatchNote!;
            // Joining only the non-blank parts avoids a leading space when the quality caveat is
            // null, so the fee sentence can stand alone.
            caveat = string.Join(" ", new[] { caveat, feeAdj }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        return new OptionTimeMatrix
        {
            AsOf = asOf,
            Spot = spot,
            Strikes = strikes,
            Dates = dates,
            Cells = cells,
            IsComplete = strikes.Count > 0 && incompleteCells == 0,
            IncompleteCellCount = incompleteCells,
            Caveat = caveat,
            IsFeeAdjusted = feeAdjusted,
            FeeNote = mismatchNote
        };
    }

    /// <summary>
    /// محور ستون‌ها: از <paramref name="asOf"/> تا <paramref name="horizon"/> با قدم یکدست
    /// <c>max(1, ceil((DayNumber(horizon)-DayNumber(asOf)) / (maxColumns-1)))</c> و همیشه
    /// خودِ <paramref name="horizon"/> به‌عنوان آخرین ستون. اگر افق بعد از امروز نباشد فقط ستون امروز برمی‌گردد.
    /// </summary>
    public static IReadOnlyList<DateOnly> BuildDateAxis(DateOnly asOf, DateOnly horizon, int maxColumns)
    {
        if (maxColumns < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(maxColumns), maxColumns, "حداقل دو ستون لازم است: امروز و افق.");
        }

        if (horizon <= asOf)
        {
            return new[] { asOf };
        }

        int span = horizon.DayNumber - asOf.DayNumber;
        // For example, a 45-day span with 30 columns gives step ceil(45/29) = 2. The loop emits
        // days 0, 2, …, 44, and the horizon check then appends day 45, for 24 columns in all.
        int step = Math.Max(1, (int)Math.Ceiling(span / (double)(maxColumns - 1)));

        List<DateOnly> dates = new();
        for (int d = asOf.DayNumber; d <= horizon.DayNumber; d += step)
        {
            dates.Add(DateOnly.FromDayNumber(d));
        }

        // The stepping can overshoot the horizon, so the horizon is appended whenever the loop
        // stops short of it. This keeps the final expiry as the last column.
        if (dates[^1] < horizon)
        {
            dates.Add(horizon);
        }

        return dates;
    }
}
