namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>یک ردیف حذف‌شده، همراه جای ردیف و علتش.</summary>
public sealed record TsetmcSkippedRow(int Index, TsetmcRowProblem Problem);
