using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

/// <summary>One tappable option the editor offers for a leg — switch or expiry roll.</summary>
/// <param name="Leg">The replacement instrument, rebuilt through the library.</param>
/// <param name="Caption">The short caption, e.g. «BTC‑K‑۱۰۰٬۰۰۰‑۲۶APR۲۶».</param>
/// <param name="Kind">«Switch» (هم‌سرسید) or «Expiry» (تغییر سرسید).</param>
public sealed record OptionLegAlternative(OptionWorkspaceLeg Leg, string Caption, string Kind);
