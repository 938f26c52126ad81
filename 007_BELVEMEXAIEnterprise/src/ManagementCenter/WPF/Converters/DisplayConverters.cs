/*
 * Turns values into display text and brushes for WPF bindings through three converters, none of
 * which keeps a domain value. The liquidity-level converter picks its output from the binding's
 * string parameter. It reuses static frozen brushes and a shared case-insensitive cache of parsed
 * line colours. The other two converters map enums to integers and hex strings to brushes in both
 * directions.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using BELVEMEX.AI.Enterprise.Modules.LiquidityMssGap.Contracts.V1;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Converters;

/// <summary>
/// The LMG panel is rendered through pure presentation adapters: the
/// <see cref="LiquidityLevelProjectionV1"/> remains the retained domain value, and the XAML receives only
/// display state/text.
/// </summary>
public sealed class LiquidityLevelDisplayConverter : IValueConverter
{
    /// <summary>
    /// These brushes are frozen, so one instance can be shared by every binding and thread.
    /// FallbackBrush stands in whenever a level's style colour is missing or fails to parse.
    /// </summary>
    private static readonly SolidColorBrush FallbackBrush = Frozen("#FF8E24AA");
    private static readonly SolidColorBrush HighBrush = Frozen("#FFD32F2F");
    private static readonly SolidColorBrush LowBrush = Frozen("#FF00A34D");
    /// <summary>
    /// Keys ignore case, so "#ff00a34d" and "#FF00A34D" share one brush. Entries are never removed,
    /// and an unparsable string is stored with FallbackBrush so it is not parsed again.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SolidColorBrush> BrushCache =
        new(StringComparer.OrdinalIgnoreCase);

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any other input, null included, returns Binding.DoNothing, which leaves the target
        // property's current value unchanged.
        if (value is not LiquidityLevelProjectionV1 level)
        {
            return Binding.DoNothing;
        }

        // A missing or unrecognised parameter also yields DoNothing. For example, price 1234.56789
        // on a horizontal geometry formats invariantly as "1,234.5679". Any other geometry shows a
        // dash, and every pivot type other than High gets LowBrush.
        return (parameter as string) switch
        {
            "stateText" => StateText(level),
            "stateBrush" => StateBrush(level),
            "stateTooltip" => StateTooltip(level),
            "pivotText" => SideText(level),
            "pivotTooltip" => SideTooltip(level),
            "pivotBrush" => level.PivotType == LiquidityPivotTypeV1.High ? HighBrush : LowBrush,
            "price" => level.Geometry is HorizontalLiquidityGeometryV1 horizontal
                ? horizontal.Price.ToString("#,0.####", CultureInfo.InvariantCulture)
                : "—",
            "time" => DisplayTimeZoneService.Format(level.PivotTimeUtc, "MM-dd HH:mm"),
            _ => Binding.DoNothing,
        };
    }

    /// <summary>
    /// The converter is one-way only; a TwoWay binding that writes back through it throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    /// <summary>
    /// The test is "not High", so any pivot type other than High takes the sell-side label, and the
    /// same holds in SideTooltip.
    /// </summary>
    private static string SideText(LiquidityLevelProjectionV1 level) =>
        level.PivotType != LiquidityPivotTypeV1.High ? "فروش" : "خرید";

    private static string SideTooltip(LiquidityLevelProjectionV1 level) =>
        level.PivotType != LiquidityPivotTypeV1.High
            ? "نقدینگیِ فروش (sell-side) — از یک پیوتِ کف ساخته شده: سفارش\u200Cهای فروشِ معلق زیرِ بازار."
            : "نقدینگیِ خرید (buy-side) — از یک پیوتِ سقف ساخته شده: سفارش\u200Cهای خریدِ معلق بالای بازار.";

    /// <summary>
    /// A known scenario state takes precedence over the bare level status.
    /// </summary>
    private static string StateText(LiquidityLevelProjectionV1 level)
    {
        // Anything not matched here falls back to the level status, and any unknown status reads
        // as expired.
        return level.ScenarioState switch
        {
            LiquidityScenarioStateV1.WaitingForMss => "منتظر MSS",
            LiquidityScenarioStateV1.WaitingForGap => "منتظر گپ",
            LiquidityScenarioStateV1.MssConfirmed => "MSS تأیید",
            LiquidityScenarioStateV1.GapDetected => "گپ یافت شد",
            LiquidityScenarioStateV1.CandidateReady => "کاندید کامل",
            LiquidityScenarioStateV1.Invalidated => "باطل\u200Cشده",
            LiquidityScenarioStateV1.Expired => "منقضی",
            _ => level.Status switch
            {
                LiquidityLevelStatusV1.Active => "فعال",
                LiquidityLevelStatusV1.Mitigated => "لمس\u200Cشده",
                LiquidityLevelStatusV1.Invalidated => "باطل\u200Cشده",
                _ => "منقضی",
            },
        };
    }

    private static string StateTooltip(LiquidityLevelProjectionV1 level)
    {
        // Unlike StateText, the fallback here has only two outcomes: Active gets the
        // untouched-line text, and every other status, including Invalidated and Expired, gets the
        // touched-line text.
        return level.ScenarioState switch
        {
            LiquidityScenarioStateV1.WaitingForMss =>
                "لمس\u200Cشده و منتظرِ MSS: قیمت خط را جارو کرده؛ حالا کندلی لازم است که کلِ بازهٔ کندلِ قبل را "
                + "انگالف کند و هم\u200Cجهتِ سناریو ببندد.",
            LiquidityScenarioStateV1.WaitingForGap =>
                "MSS تأیید شده و منتظرِ گپ: حالا یک گپِ سه\u200Cکندلی (FVG) داخل/اطرافِ همان کندلِ MSS لازم است.",
            LiquidityScenarioStateV1.MssConfirmed =>
                "MSS تأیید شد؛ در حالِ گذار به مرحلهٔ گپ.",
            LiquidityScenarioStateV1.GapDetected =>
                "گپ پیدا شد؛ در حالِ نهایی\u200Cشدنِ کاندید.",
            LiquidityScenarioStateV1.CandidateReady =>
                "کاندیدِ کامل: هر سه مرحله (نقدینگی ← MSS ← گپ) کامل شد. فقط تشخیص است؛ سفارش/هشداری ثبت نمی\u200Cشود.",
            LiquidityScenarioStateV1.Invalidated =>
                "باطل\u200Cشده: سناریو دیگر معتبر نیست.",
            LiquidityScenarioStateV1.Expired =>
                "منقضی: فرصتِ این سناریو گذشت.",
            _ => level.Status == LiquidityLevelStatusV1.Active
                ? "فعال: خطِ نقدینگی ساخته شده ولی هنوز قیمت لمسش نکرده — خط تا لبهٔ راستِ چارت ادامه دارد."
                : "لمس\u200Cشده: شدوی یک کندل خط را لمس کرده — خط فقط از مبدأ تا محلِ تاچ کشیده و کم\u200Cرنگ می\u200Cشود.",
        };
    }

    private static SolidColorBrush StateBrush(LiquidityLevelProjectionV1 level)
    {
        // A null Style and a null or blank LineColor both end at the fallback without touching the
        // cache.
        var color = level.Style?.LineColor;
        if (string.IsNullOrWhiteSpace(color))
        {
            return FallbackBrush;
        }
        // Under contention GetOrAdd may run the factory more than once, but only one brush is
        // stored and returned.
        return BrushCache.GetOrAdd(
            color,
            static value =>
            {
                // A parse failure is caught here so a bad style string degrades to the fallback
                // colour instead of breaking the binding.
                try { return Frozen(value); }
                catch { return FallbackBrush; }
            });
    }

    private static SolidColorBrush Frozen(string hex)
    {
        // ColorConverter throws on an unparsable string, so the static brush literals above must
        // stay valid colour strings.
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}

/// <summary>
/// Two-way converter between <see cref="System.Enum"/> values and their underlying integer.
/// </summary>
[ValueConversion(typeof(System.Enum), typeof(int))]
public class EnumToIntConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Convert.ToInt32 throws OverflowException for enum values outside the int range; a
        // non-enum input reads as 0.
        if (value is Enum e)
            return System.Convert.ToInt32(e);
        return 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed int paired with an enum target converts back; Enum.ToObject accepts
        // integers that match no named member.
        if (value is int i && targetType.IsEnum)
            return System.Enum.ToObject(targetType, i);
        return Binding.DoNothing;
    }
}

/// <summary>
/// Converts a hex color string (#RRGGBB or #AARRGGBB) to a SolidColorBrush.
/// </summary>
[ValueConversion(typeof(string), typeof(Brush))]
public class StringToBrushConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or blank string gives Transparent and an unparsable one gives Gray. Each call
        // allocates a new unfrozen brush, unlike the cached brushes above.
        if (value is string color && !string.IsNullOrWhiteSpace(color))
        {
            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            }
            catch
            {
                return new SolidColorBrush(Colors.Gray);
            }
        }
        return new SolidColorBrush(Colors.Transparent);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is SolidColorBrush brush)
        {
            var c = brush.Color;
            // Alpha is dropped on the way back, so a brush built from "#80FF0000" returns
            // "#FF0000".
            return $"#{c.R:X2}{c.G:X2}{c.B:X2}";
        }
        return string.Empty;
    }
}
