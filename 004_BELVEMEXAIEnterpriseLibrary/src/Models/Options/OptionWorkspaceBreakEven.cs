namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>نقطهٔ سربه‌سر میز کار: قیمت، سمت و فاصلهٔ درصدی از اسپات.</summary>
public sealed record OptionWorkspaceBreakEven(
    decimal Price,
    OptionBreakevenSide? Side,
    decimal? PercentFromSpot);
