/*
 * Turns an option payoff curve into canvas coordinates for drawing. Build can first clip the curve
 * to a requested spot range with Clip. It then scales spot to X and profit to Y over a profit axis
 * that always includes zero. Next it walks the mapped points and passes each run of same-signed
 * profit to Flush, which closes the run into a polygon against the zero line. Instances come only
 * from Build or the shared Empty, and their properties are set once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models
{
    /// <summary>
    /// هندسه نمودار سود/زیان سررسید اختیارمعامله — مختصات کانوس برای مسیر خط،
    /// ناحیه سود و ناحیه زیان به تفکیک، خط صفر، نقطه قیمت پایه و
    /// تیک‌های استرایک و سربه‌سر.
    /// </summary>
    public sealed class OptionPayoffGeometry
    {
        private OptionPayoffGeometry()
        {
        }

        public IReadOnlyList<Point> Line { get; private init; } = Array.Empty<Point>();

        public IReadOnlyList<IReadOnlyList<Point>> ProfitAreas { get; private init; }
            = Array.Empty<IReadOnlyList<Point>>();

        public IReadOnlyList<IReadOnlyList<Point>> LossAreas { get; private init; }
            = Array.Empty<IReadOnlyList<Point>>();

        public double ZeroY { get; private init; }

        public double? UnderlyingX { get; private init; }

        public IReadOnlyList<(double X, decimal Value)> StrikeTicks { get; private init; }
            = Array.Empty<(double X, decimal Value)>();

        public IReadOnlyList<(double X, decimal Value)> BreakEvenTicks { get; private init; }
            = Array.Empty<(double X, decimal Value)>();

        public decimal MinSpot { get; private init; }

        public decimal MaxSpot { get; private init; }

        public decimal MinProfit { get; private init; }

        public decimal MaxProfit { get; private init; }

        public bool HasData => Line.Count >= 2;

        public static OptionPayoffGeometry Empty { get; } = new();

        // spotRange اختیاری: بازه دید؛ منحنی با Clip به آن بریده می‌شود.
        // بازه نامعتبر نادیده گرفته می‌شود و بازه از خود منحنی گرفته می‌شود.
        public static OptionPayoffGeometry Build(
            IReadOnlyList<OptionPayoffPoint> curve,
            IReadOnlyList<decimal> strikes,
            IReadOnlyList<decimal> breakEvens,
            decimal underlyingPrice,
            double width,
            double height,
            (decimal Min, decimal Max)? spotRange = null)
        {
            // A curve with fewer than two points, or a canvas one pixel or less in either
            // dimension, yields Empty.
            if (curve is null || curve.Count < 2 || width <= 1 || height <= 1)
            {
                return Empty;
            }

            // The range is used only when Max exceeds Min. If clipping leaves fewer than two
            // points, as when the range lies wholly outside the curve, the result is Empty.
            if (spotRange is { } range && range.Max > range.Min)
            {
                curve = Clip(curve, range.Min, range.Max);
                if (curve.Count < 2)
                {
                    return Empty;
                }
            }
            else
            {
                // Clearing an unusable range makes the axis bounds below fall back to the curve's
                // own spot extremes.
                spotRange = null;
            }

            // With a valid range, the axis spans the whole range, even where the clipped curve
            // covers only part of it.
            var minSpot = spotRange?.Min ?? curve.Min(p => p.Spot);
            var maxSpot = spotRange?.Max ?? curve.Max(p => p.Spot);
            // If all points share one spot, XOf would divide by zero, so that case returns Empty.
            if (maxSpot <= minSpot)
            {
                return Empty;
            }

            // Zero is forced into the profit axis so the zero line stays in view: profits from 50
            // to 200 give an axis of 0 to 200.
            var minProfit = Math.Min(0m, curve.Min(p => p.Profit));
            var maxProfit = Math.Max(0m, curve.Max(p => p.Profit));
            var span = maxProfit - minProfit;
            // A curve that is flat at zero gets a nominal axis of -1 to 1.
            if (span <= 0m)
            {
                maxProfit = 1m;
                minProfit = -1m;
                span = 2m;
            }

            // 12٪ حاشیه عمودی.
            var margin = span * 0.12m;
            // A span of 200 gives a margin of 24, so the axis becomes -24 to 224.
            minProfit -= margin;
            maxProfit += margin;

            double XOf(decimal spot) =>
                (double)((spot - minSpot) / (maxSpot - minSpot)) * width;
            // Y is flipped because canvas Y grows downward. With an axis of -24 to 224 and a
            // height of 248, profit 0 maps to 248 - 24 = 224.
            double YOf(decimal profit) =>
                height - ((double)((profit - minProfit) / (maxProfit - minProfit)) * height);

            var line = curve.Select(p => new Point(XOf(p.Spot), YOf(p.Profit))).ToList();
            var zeroY = YOf(0m);

            var profitAreas = new List<IReadOnlyList<Point>>();
            var lossAreas = new List<IReadOnlyList<Point>>();
            var segment = new List<Point>();
            bool? segmentIsProfit = null;
            for (var i = 0; i < curve.Count; i++)
            {
                var profit = curve[i].Profit;
                // A point exactly at zero ends the current area and starts the next one from that
                // same point, with no sign yet. The two areas therefore meet at that point without
                // interpolation.
                if (profit == 0m)
                {
                    segment.Add(line[i]);
                    Flush(segment, segmentIsProfit, profitAreas, lossAreas, zeroY);
                    segment = new List<Point> { line[i] };
                    segmentIsProfit = null;
                    continue;
                }

                var isProfit = profit > 0m;
                // The sign can flip only between two nonzero points here; the first nonzero point
                // after a zero just sets the sign.
                if (segmentIsProfit is not null && segmentIsProfit != isProfit)
                {
                    // عبور از صفر میان دو نقطه منحنی — محل عبور با درون‌یابی
                    // خطی (ناحیه سود/زیان بدون فاصله کنار عمودی بری‌ایون).
                    var prev = curve[i - 1].Profit;
                    // This is the share of the step at which profit reaches zero. From -10 to 30
                    // it is 10/40 = 0.25, so the crossing sits a quarter of the way along the X
                    // distance. Screen X is linear in spot, so the same fraction applies.
                    var fraction = (double)(-prev / (profit - prev));
                    var crossing = new Point(
                        line[i - 1].X + ((line[i].X - line[i - 1].X) * fraction),
                        zeroY);
                    segment.Add(crossing);
                    Flush(segment, segmentIsProfit, profitAreas, lossAreas, zeroY);
                    segment = new List<Point> { crossing };
                }

                segmentIsProfit = isProfit;
                segment.Add(line[i]);
            }

            // The loop never flushes the last open run itself, so it is closed here.
            Flush(segment, segmentIsProfit, profitAreas, lossAreas, zeroY);

            // The underlying marker is left out when the price is not positive or falls outside
            // the spot axis.
            double? underlyingX = underlyingPrice > 0m && underlyingPrice >= minSpot && underlyingPrice <= maxSpot
                ? XOf(underlyingPrice)
                : null;

            // Values outside the axis are dropped and duplicates removed, so two legs at one
            // strike give a single tick, in ascending order.
            IReadOnlyList<(double X, decimal Value)> Ticks(IReadOnlyList<decimal> values) =>
                values
                    .Where(v => v >= minSpot && v <= maxSpot)
                    .Distinct()
                    .OrderBy(v => v)
                    .Select(v => (X: XOf(v), Value: v))
                    .ToList();

            return new OptionPayoffGeometry
            {
                Line = line,
                ProfitAreas = profitAreas,
                LossAreas = lossAreas,
                ZeroY = zeroY,
                UnderlyingX = underlyingX,
                StrikeTicks = Ticks(strikes ?? Array.Empty<decimal>()),
                BreakEvenTicks = Ticks(breakEvens ?? Array.Empty<decimal>()),
                MinSpot = minSpot,
                MaxSpot = maxSpot,
                MinProfit = minProfit,
                MaxProfit = maxProfit
            };
        }

        // بریدن منحنی به بازه دید: نقاطی در مرزها با میان‌یابی خطی بین نقاط
        // مجاور افزوده می‌شوند — نقاط واقعی داخل بازه دست‌نخورده می‌مانند.
        internal static IReadOnlyList<OptionPayoffPoint> Clip(
            IReadOnlyList<OptionPayoffPoint> curve,
            decimal min,
            decimal max)
        {
            var result = new List<OptionPayoffPoint>(curve.Count + 2);
            for (var i = 0; i < curve.Count; i++)
            {
                var p = curve[i];
                if (i > 0)
                {
                    var prev = curve[i - 1];
                    // Bounds are tried in the direction of travel, so when one step crosses both
                    // bounds the boundary points come out in curve order.
                    foreach (var bound in (prev.Spot <= p.Spot ? new[] { min, max } : new[] { max, min }))
                    {
                        // Only a strict crossing inserts a point. A point lying exactly on a bound
                        // is kept by the inclusive check below, so it is not added twice.
                        if ((prev.Spot < bound && p.Spot > bound) ||
                            (prev.Spot > bound && p.Spot < bound))
                        {
                            // Profit at the bound is linearly interpolated: going from spot 90 at
                            // -20 to spot 110 at 20, the bound 100 gets 0.
                            result.Add(new OptionPayoffPoint(
                                bound,
                                prev.Profit + ((p.Profit - prev.Profit) * (bound - prev.Spot) / (p.Spot - prev.Spot))));
                        }
                    }
                }

                if (p.Spot >= min && p.Spot <= max)
                {
                    result.Add(p);
                }
            }

            return result;
        }

        private static void Flush(
            List<Point> segment,
            bool? isProfit,
            List<IReadOnlyList<Point>> profitAreas,
            List<IReadOnlyList<Point>> lossAreas,
            double zeroY)
        {
            // A run with unknown sign, such as a lone zero point, or a run of a single point draws
            // nothing.
            if (isProfit is null || segment.Count < 2)
            {
                return;
            }

            // The polygon drops to the zero line at the run's first and last X, which closes the
            // area against that line.
            var area = new List<Point>(segment.Count + 2)
            {
                new Point(segment[0].X, zeroY)
            };
            area.AddRange(segment);
            area.Add(new Point(segment[^1].X, zeroY));

            (isProfit.Value ? profitAreas : lossAreas).Add(area);
        }
    }
}
