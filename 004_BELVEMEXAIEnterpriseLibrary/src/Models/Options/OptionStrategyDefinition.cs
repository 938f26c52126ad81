/*
 * Describes option strategies as data: a definition carries display texts, outlook, family,
 * optional stock template and leg templates, where each leg gives side, option type, integer
 * strike and expiry slots and a quantity ratio. StrikeCount and ExpiryCount are taken from the
 * label lists, so they follow whatever labels are supplied. OutlookText and FamilyText map enum
 * values to fixed display strings, and any value not listed falls to a final catch-all text.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// QuantityRatio defaults to 1 when a leg is created without it.
/// </summary>
public sealed record OptionStrategyLegTemplate(
    OrderSide Side,
    OptionType Type,
    int StrikeSlot,
    int ExpirySlot,
    int QuantityRatio = 1);

public sealed record OptionStrategyDefinition
{
    public required OptionStrategyKind Kind { get; init; }
    public required string PersianName { get; init; }
    public required string EnglishName { get; init; }
    public required string Structure { get; init; }
    public required string WhenToUse { get; init; }
    public required OptionStrategyOutlook Outlook { get; init; }
    public required OptionStrategyFamily Family { get; init; }
    public required IReadOnlyList<OptionStrategyLegTemplate> Legs { get; init; }

    /// <summary>
    /// Ordered labels for the strike slots.
    /// </summary>
    public required IReadOnlyList<string> StrikeLabels { get; init; }
    /// <summary>
    /// By default there is exactly one expiry label, so a definition is single-expiry unless this
    /// list is replaced.
    /// </summary>
    public IReadOnlyList<string> ExpiryLabels { get; init; } = ["سررسید"];
    public required bool IsRiskDefinedByDesign { get; init; }
    public OptionStrategyStockTemplate? Stock { get; init; }

    /// <summary>
    /// Defaults to an empty list, so readers get an empty collection rather than null when no ranks
    /// are given.
    /// </summary>
    public IReadOnlyList<int> StrikeRanks { get; init; } = [];

    public int StrikeCount => StrikeLabels.Count;
    public int ExpiryCount => ExpiryLabels.Count;
    /// <summary>
    /// True only when exactly one expiry label exists.
    /// </summary>
    public bool IsSingleExpiry => ExpiryCount == 1;
    public int LegCount => Legs.Count;

    /// <summary>
    /// Persian display name for the directional outlook.
    /// </summary>
    public string OutlookText => Outlook switch
    {
        OptionStrategyOutlook.Bullish => "صعودی",
        OptionStrategyOutlook.Bearish => "نزولی",
        OptionStrategyOutlook.Neutral => "خنثی",
        _ => "نوسانی"
    };

    /// <summary>
    /// Persian display name for the strategy family.
    /// </summary>
    public string FamilyText => Family switch
    {
        OptionStrategyFamily.Single => "تک\u200Cپا",
        OptionStrategyFamily.Vertical => "اسپرد عمودی",
        OptionStrategyFamily.Volatility => "نوسانی",
        OptionStrategyFamily.Wing => "بال\u200Cدار",
        OptionStrategyFamily.Calendar => "چندسررسیدی",
        _ => "ترکیبی"
    };
}
