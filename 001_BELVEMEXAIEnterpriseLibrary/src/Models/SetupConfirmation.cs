namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>
/// نمایانگر یک تأییدیه جزئی در پشت ستاپ معاملاتی
/// </summary>
public class SetupConfirmation
{
	/// <summary>
	/// نام تأییدیه (مثال: "Structure Break", "Zone Entry", "Volume")
	/// </summary>
	public string Name { get; init; } = string.Empty;

	/// <summary>
	/// بیانگر تحقق وقوع شرایط تأییدیه مورد نظر بازار در تایم‌فریم جاری
	/// </summary>
	public bool IsConfirmed { get; init; }

	/// <summary>
	/// توضیحات جزئی و پشتیبان به زبان فارسی
	/// </summary>
	public string Description { get; init; } = string.Empty;

	public override string ToString()
	{
		// Unconfirmed confirmations are still listed, only with a different icon.
		var icon = IsConfirmed ? "✅" : "❌";
		return $"{icon} {Name}: {Description}";
	}
}
