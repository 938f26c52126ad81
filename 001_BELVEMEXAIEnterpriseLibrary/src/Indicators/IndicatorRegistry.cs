using BELVEMEX.AI.Enterprise.Library.Indicators.Blocks;

namespace BELVEMEX.AI.Enterprise.Library.Indicators;

/// <summary>
/// رجیسترهٔ مرکزی بلاک‌های شاخص.
/// هر بلاک در طول اجرا ثبت می‌شود و استراتژی‌ها از طریق کلید استاندارد
/// به آن‌ها دسترسی می‌یابند.
/// </summary>
public static class IndicatorRegistry
{
    /// <summary>
    /// A plain static dictionary shared by the whole process with no locking, so registering while
    /// other threads read is not synchronised.
    /// </summary>
    private static readonly Dictionary<string, IIndicatorBlock> _blocks = [];

    /// <summary>
    /// ثبت یک بلاک شاخص جدید
    /// </summary>
    public static void Register(IIndicatorBlock block)
    {
        // Keyed by Key; registering a second block with the same key replaces the first, so
        // calling RegisterDefaults again only replaces entries.
        _blocks[block.Key] = block;
    }

    /// <summary>
    /// دسترسی به یک بلاک شاخص با کلیدش
    /// </summary>
    public static IIndicatorBlock? Get(string key) => _blocks.GetValueOrDefault(key);

    /// <summary>
    /// دریافت تمام بلاک‌های شاخص ثبت‌شده
    /// </summary>
    public static IReadOnlyList<IIndicatorBlock> GetAll() => [.. _blocks.Values];

    /// <summary>
    /// ثبت پیش‌فرض تمام بلاک‌های موجود
    /// </summary>
    public static void RegisterDefaults()
    {
        // Each block's Key must be unique or a later registration here hides an earlier one.
        Register(new BosIndicatorBlock());
        Register(new OrderBlockIndicatorBlock());
        Register(new FvgIndicatorBlock());
        Register(new MarketStructureIndicatorBlock());
        Register(new ChochIndicatorBlock());
        Register(new MssIndicatorBlock());
        Register(new PremiumDiscountIndicatorBlock());
        Register(new TrendlineIndicatorBlock());
        Register(new ZigZagIndicatorBlock());
        Register(new MultiTimeframeTrendIndicatorBlock());
    }
}
