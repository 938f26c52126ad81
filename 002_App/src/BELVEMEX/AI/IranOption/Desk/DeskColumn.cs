namespace BELVEMEX.AI.IranOption.Desk;

using System.Reflection;

/// <summary>یک ستون از چیدمان جدول معاملاتی در فایل وضعیت: کلید ستون، شماره ترتیب نمایش و دیداری یا نهانی بودن.</summary>
[Obfuscation(Exclude = true, ApplyToMembers = true)]
internal sealed record DeskColumn(string Key, int Index, bool Visible);
