/*
 * Fixed Persian display strings for the licence screens and the shortcut, kept as compile-time
 * constants so every screen uses the same wording.
 */
namespace BELVEMEX.AI.Lens.Activation;

/// <summary>The fixed words of the licence screens and the shortcut, in one place.</summary>
internal static class Appearance
{
    public const string ProductName = "لنز ICT";
    public const string ActivationTitle = "فعال\u200Cسازی";
    public const string WindowTitle = "درباره";
    public const string VerificationInProgress = "در حال بررسی لایسنس…";
    public const string MachineCodeCopied = "کد دستگاه کپی شد.";
    public const string MachineCodeCopyFailed = "کپی نشد. کد دستگاه را خودتان انتخاب و کپی کنید.";
    public const string PlanMonthly = "یک\u200Cماهه";
    public const string PlanYearly = "یک\u200Cساله";
    public const string DateFormat = "yyyy-MM-dd";
    public const string DaysLeftUnknown = "نامعلوم";
    public const string DaysLeftUnits = " روز";
    public const string MoveHelp = "برای بردن لایسنس به کامپیوتر دیگر، کد دستگاه تازه را برای پشتیبانی بفرستید.";
}
