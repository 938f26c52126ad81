using System.Globalization;
using App.Core;
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using Localization;

namespace App.OptionPayoff;

/// <summary>A group of the strategy menu: favourites first, then one per strategy family.</summary>
internal sealed record Category(string Key, string Persian, string English, string Icon);

/// <summary>One strategy of the catalog as the menu and the help card list it.</summary>
internal sealed record HelpSection(string Key, OptionStrategyKind Kind, string Persian, string English, string? Note,
    OptionStrategyDefinition Definition, string Category);

/// <summary>
/// The strategy catalog (the standard strategies and the lab's extras) arranged for the menu:
/// its categories, its rows in catalog order, and look-ups by key, kind and category.
/// </summary>
internal static class HelpBuilder
{
    /// <summary>A five-pointed star on the 24 by 24 icon grid; the favourites' icon and the rows' star.</summary>
    public const string StarIcon = "M12 2.5L14.9 8.6L21.5 9.3L16.6 13.8L17.9 20.4L12 17.1L6.1 20.4L7.4 13.8L2.5 9.3L9.1 8.6Z";

    private static readonly IReadOnlyList<OptionStrategyDefinition> Catalog =
        OptionStrategyCatalog.All.Concat(OptionStrategyCatalog.LabExtras).DistinctBy(d => d.Kind).ToList();

    public static IReadOnlyList<Category> Categories { get; } =
    [
        new(StringTable.StringEntry1035(), "منتخب\u200Cها", "Favorites", StarIcon),
        .. Enum.GetValues<OptionStrategyFamily>().Select(f => new Category(f.ToString(),
            Catalog.FirstOrDefault(d => d.Family == f)?.FamilyText ?? f.ToString(), f.ToString(), f switch
            {
                OptionStrategyFamily.Single => IconPaths.Bolt,
                OptionStrategyFamily.Vertical => IconPaths.TrendUp,
                OptionStrategyFamily.Volatility => IconPaths.Pulse,
                OptionStrategyFamily.Wing => IconPaths.Shield,
                OptionStrategyFamily.Calendar => IconPaths.Coins,
                _ => IconPaths.Scale,
            })),
    ];

    public static IReadOnlyList<HelpSection> Rows { get; } = Catalog
        .Select(d => new HelpSection(d.Kind.ToString(), d.Kind, d.PersianName, d.EnglishName, null, d, d.Family.ToString()))
        .ToList();

    public static IEnumerable<OptionStrategyKind> TableKinds => Rows.Select(r => r.Kind);

    /// <summary>The row of a key, or null for an unknown key.</summary>
    public static HelpSection? From(string key) => Rows.FirstOrDefault(r => r.Key == key);

    /// <summary>The rows of the known keys, in the keys' order.</summary>
    public static IEnumerable<HelpSection> From(IEnumerable<string> keys) =>
        keys.Select(From).OfType<HelpSection>();

    public static IEnumerable<HelpSection> Of(string category) => Rows.Where(r => r.Category == category);

    public static string CategoryTitle(string category) =>
        Categories.FirstOrDefault(c => c.Key == category)?.Persian ?? category;

    public static HelpSection? GetKind(OptionStrategyKind kind) => Rows.FirstOrDefault(r => r.Kind == kind);

    /// <summary>The kind's title and its place in the catalog; an unknown kind sorts last.</summary>
    public static (string Title, int Order) DescribeKind(OptionStrategyKind kind)
    {
        int index = Rows.ToList().FindIndex(r => r.Kind == kind);
        return index < 0 ? (kind.ToString(), int.MaxValue) : (Rows[index].Persian, index);
    }

    public static string TrimTitle(string title) => title.Trim();

    /// <summary>The catalog's rows, each noting the underlying, money unit, rate and contract size they are read with.</summary>
    public static IReadOnlyList<HelpSection> Build(string underlying, string moneyUnit, double? rate, decimal contractSize)
    {
        string note = string.Join(" · ", new[]
        {
            underlying, moneyUnit,
            rate is { } r ? RuleFormatter.Percent((decimal)r) : null,
            contractSize > 0m ? contractSize.ToString("#,##0", CultureInfo.InvariantCulture) : null,
        }.Where(s => !string.IsNullOrEmpty(s)));
        return Rows.Select(r => r with { Note = note }).ToList();
    }
}
