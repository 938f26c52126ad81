using BELVEMEX.AI.Enterprise.Library.Models.Options;
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

/// <summary>
/// <b>کتابخانهٔ الگوهای فرمول</b> — مجموعهٔ گزینشی از معیارهای اسکن
/// ساختارهای آپشن. هر الگو با یک کلیک معیارهای خود را پر می‌کند تا
/// تحلیل‌گر از آزمون‌و‌خطا و تغییر دستی اعداد معاف شود.
/// </summary>
public sealed record OptionScanPreset(string Name, string Description, OptionScanCriteria Criteria)
{
 /// <summary>الگوهای استاندارد، مرتب از محافظه‌کار تا پیشرفته.</summary>
 public static IReadOnlyList<OptionScanPreset> All { get; } =
 [
 new("فروش پریمیوم محافظه‌کار", "شورت دور از پول (دلتا ۰٫۰۸–۰٫۲۰)، بال نزدیک، احتمال بالا و بازده کم — کلاسیک درآمد آرام.",
 new OptionScanCriteria
 {
 Families = [OptionStrategyKind.BearCallSpread, OptionStrategyKind.BullPutSpread],
 MinDaysToExpiry = 7, MaxDaysToExpiry = 30,
 ShortDeltaMin = 0.08m, ShortDeltaMax = 0.20m,
 MaxWidthSteps = 2, MinReturnOnRisk = 0.12m,
 MinOpenInterest = 5m, MaxSpreadPercent = 12m,
 MaxLeggingCostUsd = null,
 }),
 new("اسپرد کردیت استاندارد", "باند متعارف ۰٫۱۵–۰٫۳۵ با کف بازده ۲۵٪ — تعادل رایج احتمال و بازده.",
 new OptionScanCriteria
 {
 Families = [OptionStrategyKind.BearCallSpread, OptionStrategyKind.BullPutSpread],
 MinDaysToExpiry = 5, MaxDaysToExpiry = 45,
 ShortDeltaMin = 0.15m, ShortDeltaMax = 0.35m,
 MaxWidthSteps = 3, MinReturnOnRisk = 0.25m,
 MinOpenInterest = 1m, MaxSpreadPercent = 18m,
 MaxLeggingCostUsd = null,
 }),
 new("کاندور پهن", "کریدور دوطرفه با شورت‌های دور — از ماندن قیمت در محدوده سود می‌برد.",
 new OptionScanCriteria
 {
 Families = [OptionStrategyKind.IronCondor],
 MinDaysToExpiry = 10, MaxDaysToExpiry = 45,
 ShortDeltaMin = 0.08m, ShortDeltaMax = 0.22m,
 MaxWidthSteps = 3,
 MinReturnOnRisk = 0.15m, MinOpenInterest = 1m, MaxSpreadPercent = 20m,
 MaxLeggingCostUsd = null,
 }),
 new("جهت‌دار با ریسک کران‌دار", "اسپردهای دبیتی روی پای نزدیک پول — نگاه جهت‌دار با زیان قفل‌شده.",
 new OptionScanCriteria
 {
 Families = [OptionStrategyKind.BullCallSpread, OptionStrategyKind.BearPutSpread],
 MinDaysToExpiry = 7, MaxDaysToExpiry = 60,
 LongDeltaMin = 0.40m, LongDeltaMax = 0.65m,
 MaxWidthSteps = 4, MinReturnOnRisk = 0.6m,
 MinOpenInterest = 1m, MaxSpreadPercent = 20m,
 MaxLeggingCostUsd = null,
 SortBy = OptionScanSort.ReturnOnRisk,
 }),
 new("فقط نقدشوندهٔ درجه‌یک", "سخت‌گیرترین فیلتر نقدشوندگی — وقتی حجم واقعی می‌خواهید ببرید.",
 new OptionScanCriteria
 {
 Families = OptionScanCriteria.SupportedFamilies,
 MinDaysToExpiry = 5, MaxDaysToExpiry = 45,
 ShortDeltaMin = 0.10m, ShortDeltaMax = 0.35m,
 MaxWidthSteps = 3, MinReturnOnRisk = 0.15m,
 MinOpenInterest = 25m, MinVolume24h = 5m, MaxSpreadPercent = 6m,
 MaxLeggingCostUsd = null,
 SortBy = OptionScanSort.LeggingCost,
 }),
 ];
}
