/*
 * Projects the profit and loss and the mark value of an option strategy workspace at a chosen spot
 * and date, and supplies Black-Scholes Greeks per contract. Project sums the stock leg and each
 * active leg. Expired legs are valued at intrinsic value; live legs are priced by Black-Scholes
 * using the leg's quoted IV, a per-expiry fallback IV or nothing, scaled by a vol multiplier. Fees
 * from OptionFeeCalculator are taken off at entry, per exit trade and per delivery. Any leg that
 * lacks IV or an entry price, or any fee that can't be computed, turns the result into an
 * incomplete one that carries counts and a caveat instead of numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options
{
    /// <summary>
    /// Incomplete results carry a null Pnl and ContractValue; IsComplete tells callers whether the
    /// numbers may be used.
    /// </summary>
    public sealed record OptionProjectionResult
    {
        public decimal? Pnl { get; init; }
        public decimal? ContractValue { get; init; }
        public bool IsComplete { get; init; }
        public int MissingVolLegs { get; init; }
        public int MissingEntryLegs { get; init; }
        public int FallbackIvLegs { get; init; }
        public string? Caveat { get; init; }

        /// <summary>
        /// FallbackIvLegs is left at 0 here, even if fallback IVs were used before the projection
        /// failed.
        /// </summary>
        public static OptionProjectionResult Incomplete(int missingVolLegs, int missingEntryLegs, string caveat) =>
            new()
            {
                Pnl = null,
                ContractValue = null,
                IsComplete = false,
                MissingVolLegs = missingVolLegs,
                MissingEntryLegs = missingEntryLegs,
                Caveat = caveat
            };
    }

    public static class OptionProjection
    {
        public const double MinVol = OptionImpliedVolInversion.MinVol;
        public const double MaxVol = OptionImpliedVolInversion.MaxVol;
        public const int DaysPerYear = 365;

        /// <summary>
        /// Calendar days over 365, floored at 0; for example, an expiry 30 days ahead gives about
        /// 0.0822, and any past expiry gives 0.
        /// </summary>
        public static double YearsToDate(DateOnly asOf, DateOnly expiry) =>
            Math.Max(0, expiry.DayNumber - asOf.DayNumber) / (double)DaysPerYear;

        public static double ShockedVol(decimal baseIv, double multiplier)
        {
            var v = (double)baseIv * multiplier;
            // Non-positive products map to MinVol and large ones are capped; for example, IV 0.4 ×
            // 1.5 = 0.6, × 20 = 8 → 5.0, and × 0 → 0.0001.
            return Math.Clamp(v <= 0 ? MinVol : v, MinVol, MaxVol);
        }

        public static double NormalPdf(double x) =>
            Math.Exp(-0.5 * x * x) / Math.Sqrt(2 * Math.PI);

        public static double Price(double spot, double strike, double years, double vol, bool isCall) =>
            BELVEMEX.AI.Enterprise.Library.Models.Options.OptionImpliedVolInversion.Price(
                spot, strike, years, vol, isCall);

        public static double Delta(double spot, double strike, double years, double vol, bool isCall)
        {
            // At expiry delta is a step: 1 or 0 for calls, 0 or -1 for puts, and ±0.5 exactly at
            // the strike.
            if (years <= 0 || vol <= 0)
            {
                if (spot > strike)
                    return isCall ? 1.0 : 0.0;
                if (spot < strike)
                    return isCall ? 0.0 : -1.0;
                return isCall ? 0.5 : -0.5;
            }

            var d1 = D1(spot, strike, years, vol);
            return isCall
                ? OptionImpliedVolInversion.NormalCdf(d1)
                : OptionImpliedVolInversion.NormalCdf(d1) - 1.0;
        }

        public static double Gamma(double spot, double strike, double years, double vol)
        {
            if (years <= 0 || vol <= 0 || spot <= 0) return 0;
            var d1 = D1(spot, strike, years, vol);
            return NormalPdf(d1) / (spot * vol * Math.Sqrt(years));
        }

        /// <summary>
        /// Vega is per unit of volatility (1.00 = 100 vol points), not per percentage point.
        /// </summary>
        public static double Vega(double spot, double strike, double years, double vol)
        {
            if (years <= 0 || vol <= 0 || spot <= 0) return 0;
            var d1 = D1(spot, strike, years, vol);
            return spot * NormalPdf(d1) * Math.Sqrt(years);
        }

        /// <summary>
        /// Zero-rate Black-Scholes theta spread over DaysPerYear calendar days; with no rate term
        /// it is the same for calls and puts.
        /// </summary>
        public static double ThetaPerDay(double spot, double strike, double years, double vol)
        {
            if (years <= 0 || vol <= 0 || spot <= 0) return 0;
            var d1 = D1(spot, strike, years, vol);
            return -(spot * NormalPdf(d1) * vol / (2 * Math.Sqrt(years))) / DaysPerYear;
        }

        public static OptionProjectionResult Project(
            OptionStrategyWorkspace workspace,
            DateOnly asOf,
            decimal spot,
            double volMultiplier = 1.0,
            IReadOnlyDictionary<DateOnly, decimal>? fallbackIvByExpiry = null,
            OptionFeePolicy? feePolicy = null,
            OptionFeeStyle feeStyle = OptionFeeStyle.Taker,
            double riskFreeRate = 0.0)
        {
            ArgumentNullException.ThrowIfNull(workspace);
            if (spot <= 0m)
                throw new ArgumentOutOfRangeException(nameof(spot), spot, "قیمت پایه برای پیش‌بینی باید مثبت باشد.");

            int missingVolLegs = 0;
            int missingEntryLegs = 0;
            int fallbackIvLegs = 0;
            bool feeUnresolved = false;
            // Entry fees are computed once up front and are zero when there is no policy. A null
            // total marks fees unresolved and adds every active leg with an entry price, plus one,
            // to the missing-entry count.
            decimal? entryFee = feePolicy is null
                ? 0m
                : OptionFeeCalculator.EntryFeesTotal(workspace, feePolicy, feeStyle);
            if (entryFee is null)
            {
                feeUnresolved = true;
                missingEntryLegs += workspace.ActiveLegs.Count(l => l.HasEntryPrice) + 1;
            }
            // With a fee policy, any stock leg marks fees unresolved, so such workspaces always
            // end as incomplete.
            if (feePolicy is not null && workspace.Stock is not null)
                feeUnresolved = true;
            decimal pnl = 0m;
            decimal contractValue = 0m;

            var stockLeg = workspace.Stock;
            if (stockLeg is not null)
            {
                // Stock value counts toward contract value even without a price; only P&L needs
                // one.
                contractValue += stockLeg.ValueAt(spot);
                if (stockLeg.HasPrice)
                    pnl += stockLeg.PayoffAt(spot);
                else
                    missingEntryLegs++;
            }

            // Once fees are unresolved the option legs are not walked at all, so their vol and
            // entry gaps are not counted.
            if (!feeUnresolved)
            foreach (var leg in workspace.ActiveLegs)
            {
                var years = YearsToDate(asOf, leg.Expiry);
                // Legs expiring today or earlier settle at intrinsic value, with no model or IV
                // needed.
                if (years <= 0)
                {
                    var intrinsicAtSettlement = leg.IntrinsicAt(spot);
                    // Contract value is added before the entry check, so it includes legs that
                    // will be reported as lacking an entry price.
                    contractValue += (decimal)leg.Sign * intrinsicAtSettlement * leg.Quantity;
                    if (!leg.HasEntryPrice)
                    {
                        missingEntryLegs++;
                        continue;
                    }

                    pnl += leg.PayoffAt(spot);
                    if (feePolicy is not null)
                    {
                        // The delivery fee depends on whether the leg finishes in the money. A
                        // null fee stops the loop and leaves later legs unvalued, since the result
                        // is incomplete anyway.
                        var delivery = OptionFeeCalculator.DeliveryFee(
                            feePolicy,
                            intrinsicAtSettlement > 0,
                            spot,
                            intrinsicAtSettlement,
                            leg.Quantity,
                            leg.DeliveryFeeRate);
                        if (delivery is null)
                        {
                            feeUnresolved = true;
                            break;
                        }

                        pnl -= delivery.Value;
                    }

                    continue;
                }

                var vol = ResolveIv(leg, fallbackIvByExpiry);
                // The vol check comes first, so a leg missing both IV and an entry price is
                // counted only as a missing-vol leg.
                if (vol <= 0m)
                {
                    missingVolLegs++;
                    continue;
                }

                // کوت خودِ پا ترجیح دارد؛ پای بازار بدون کوت با IV جایگزینِ انقضا جایگزین می‌شود
                if (leg.MarkIv <= 0m)
                    fallbackIvLegs++;

                // Fallback use is counted before this check, but an incomplete result never
                // reports FallbackIvLegs.
                if (!leg.HasEntryPrice)
                {
                    missingEntryLegs++;
                    continue;
                }

                var shockedVol = ShockedVol(vol, volMultiplier);
                // A rate of exactly 0 uses the local no-dividend pricer; any other rate goes to
                // IranOptionBlackScholes.Price, with the rate and 0 as its final arguments.
                var legValue = (decimal)(riskFreeRate == 0
                    ? Price((double)spot, (double)leg.Strike, years, shockedVol, leg.Type == OptionType.Call)
                    : IranOptionBlackScholes.Price((double)spot, (double)leg.Strike, years, shockedVol,
                        leg.Type == OptionType.Call, riskFreeRate, 0));

                // Sign gives direction; for example, sign -1, value 120, entry 100 and quantity 2
                // add -40 to P&L.
                pnl += (decimal)leg.Sign * (legValue - leg.EffectiveEntry) * leg.Quantity;
                contractValue += (decimal)leg.Sign * legValue * leg.Quantity;
                if (feePolicy is not null)
                {
                    // An exit trade fee is charged on each live leg's model value, as if the leg
                    // were closed at that value.
                    var fee = OptionFeeCalculator.TradeFee(feePolicy, feeStyle, spot, legValue, leg.Quantity);
                    if (fee is null)
                    {
                        feeUnresolved = true;
                        break;
                    }

                    pnl -= fee.Value;
                }
            }

            // entryFee is non-null here because a null total would have set feeUnresolved.
            if (!feeUnresolved)
                pnl -= entryFee!.Value;

            // Only the counts and the caveat survive in the incomplete case; any partial P&L is
            // discarded.
            if (missingVolLegs > 0 || missingEntryLegs > 0 || feeUnresolved)
            {
                var parts = new List<string>();
                if (missingVolLegs > 0)
                    parts.Add($"{missingVolLegs} پای فعال IV ندارد (نه کوت، نه جایگزین) — پیش‌بینی مدل بدون نوسان ضمنی تعریف نمی‌شود.");
                if (missingEntryLegs > 0)
                    parts.Add($"{missingEntryLegs} پای فعال قیمت ورود ندارد — سود/زیان نسبت به ورود معنا ندارد.");
                if (feeUnresolved && feePolicy is not null)
                    parts.Add("نرخ یا سقف کارمزد (یا قیمت پایه) در دسترس نیست — کارمزد تخمینی محاسبه نشد.");

                return OptionProjectionResult.Incomplete(
                    missingVolLegs,
                    missingEntryLegs,
                    string.Join(" ", parts));
            }

            // Both figures are rounded to 2 places away from zero; for example, 12.345 → 12.35 and
            // -12.345 → -12.35.
            return new OptionProjectionResult
            {
                Pnl = decimal.Round(pnl, 2, MidpointRounding.AwayFromZero),
                ContractValue = decimal.Round(contractValue, 2, MidpointRounding.AwayFromZero),
                IsComplete = true,
                FallbackIvLegs = fallbackIvLegs,
                Caveat = fallbackIvLegs > 0
                    ? $"{fallbackIvLegs} پا با IV جایگزین (نه کوت خودشان) قیمت خوردند — عدد مدل تقریبی‌تر است."
                    : null
            };
        }

        public static bool TryProjectLegGreeksPerContract(
            OptionWorkspaceLeg leg,
            DateOnly asOf,
            decimal spot,
            out decimal delta,
            out decimal gamma,
            out decimal vega,
            out decimal thetaPerDay)
        {
            ArgumentNullException.ThrowIfNull(leg);
            var years = YearsToDate(asOf, leg.Expiry);
            // Greeks use only the leg's own MarkIv, with no fallback IV or vol multiplier, and are
            // per single contract, not scaled by Sign or Quantity.
            if (years <= 0 || leg.MarkIv <= 0 || spot <= 0)
            {
                delta = gamma = vega = thetaPerDay = decimal.Zero;
                return false;
            }

            // A multiplier of 1.0 only clamps MarkIv into [MinVol, MaxVol].
            var vol = ShockedVol(leg.MarkIv, 1.0);
            var s = (double)spot;
            var k = (double)leg.Strike;
            var isCall = leg.Type == OptionType.Call;
            delta = (decimal)Delta(s, k, years, vol, isCall);
            gamma = (decimal)Gamma(s, k, years, vol);
            vega = (decimal)Vega(s, k, years, vol);
            thetaPerDay = (decimal)ThetaPerDay(s, k, years, vol);
            return true;
        }

        private static decimal ResolveIv(OptionWorkspaceLeg leg, IReadOnlyDictionary<DateOnly, decimal>? fallbackIvByExpiry)
        {
            // The quoted IV wins; otherwise a positive fallback for the leg's expiry is used, else
            // 0, which Project treats as missing vol.
            if (leg.MarkIv > 0)
                return leg.MarkIv;
            return fallbackIvByExpiry is not null
                   && fallbackIvByExpiry.TryGetValue(leg.Expiry, out var fallbackIv)
                   && fallbackIv > 0
                ? fallbackIv
                : 0m;
        }

        /// <summary>
        /// Same d1 as the inversion class's Price, so the Greeks stay consistent with that pricer.
        /// </summary>
        private static double D1(double spot, double strike, double years, double vol) =>
            (Math.Log(spot / strike) + (0.5 * vol * vol) * years) / (vol * Math.Sqrt(years));
    }
}
