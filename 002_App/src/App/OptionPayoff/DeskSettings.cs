/*
 * Keeps the trading desk's persisted state in one settings file under a profile directory. Load
 * starts from the constructor defaults and reads a private Stored snapshot through
 * SettingsFile.Read. It takes over only the stored values that pass its range checks, and hides
 * some columns when the file was written by an older format version. Each Set method replaces one
 * group of values and then calls Save, which writes the whole state with Version set to
 * CurrentVersion. A file is therefore rewritten in the current format on its first change.
 */
namespace App.OptionPayoff;

using BELVEMEX.AI.Enterprise.Library.IranOptions;
using BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;
using BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;
using BELVEMEX.AI.IranOption.Desk;
using System.IO;
using System.Reflection;
using System.Text.Json;

/// <summary>وضعیت ماندگار جدول معاملات: آخرین دارایی پایه، واحد قیمت نمایش، نرخ بهره و افق نوسان، چیدمان ستون‌ها، پایه‌ها و راهبردهای موردعلاقه، حالت پوسته، گام به‌روزرسانی و قواعد وجه تضمین.</summary>
internal sealed class DeskSettings
{
    /// <summary>
    /// Shape of the file on disk. Nullable members let Load tell a value that was never written
    /// apart from a stored one, and keep the default in that case.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    private sealed class Stored
    {
        public string? Underlying { get; set; }

        public bool ShowRial { get; set; }

        /// <summary>
        /// Format number of the file. Load compares it with ChosenUnitVersion, HiddenColumnsVersion
        /// and CurrentVersion to decide which migrations to apply.
        /// </summary>
        public int Version { get; set; }

        public double? RatePercent { get; set; }

        public int? HvMonths { get; set; }

        public List<DeskColumn>? Columns { get; set; }

        public List<string>? Favorites { get; set; }

        /// <summary>مجموعهٔ راهبردهای موردعلاقه به ترتیب افزودن. در پرنویس‌های پیش از این ویژگی نبودند و در خواندن تهی می‌شوند.</summary>
        public List<string>? StrategyFavorites { get; set; }

        public int? RefreshSeconds { get; set; }

        /// <summary>
        /// The four margin values take effect only together: Load ignores the set unless all four
        /// are present and form valid rules.
        /// </summary>
        public decimal? MarginA { get; set; }

        public decimal? MarginB { get; set; }

        public decimal? MarginRounding { get; set; }

        public decimal? MarginMinimum { get; set; }

        public bool? LightTheme { get; set; }
    }

    /// <summary>
    /// Defaults used when the file is missing, unreadable or holds out-of-range values. FilePath is
    /// fixed here, and every later Save writes to it.
    /// </summary>
    public DeskSettings(string path)
    {
        this.MarginRules = TsetmcMarginRules.Exchange;
        this.ShowRial = true;
        this.RatePercent = 40;
        this.HvWindow = IranHvWindow.ThreeMonths;
        this.Columns = [];
        this.Favorites = [];
        this.StrategyFavorites = [];
        this.RefreshInterval = TimeSpan.FromSeconds(DefaultRefreshSeconds);
        this.FilePath = path;
    }

    public const string FileName = "desk.json";

    public const string DefaultUnderlying = "اهرم";

    /// <summary>
    /// Save always writes this number. Files with a lower number get the column migrations in Load.
    /// </summary>
    public const int CurrentVersion = 4;

    public const int HiddenColumnsVersion = 3;

    public const int ChosenUnitVersion = 2;

    public const int DefaultRefreshSeconds = 3;

    public static readonly IReadOnlySet<string> ColumnsShownSinceVersion4 = new HashSet<string>(StringComparer.Ordinal)
    {
        Localization.StringTable.Gg(), Localization.StringTable.GH(), Localization.StringTable.Gh(), Localization.StringTable.GI()
    };

    /// <summary>ستون‌هایی که در فایل‌های پیش از نسخهٔ ۴ هنگام خواندن پنهان می‌شوند.</summary>
    public static readonly IReadOnlySet<string> ColumnsHiddenSinceVersion4 = new HashSet<string>(StringComparer.Ordinal)
    {
        Localization.StringTable.Gi(), Localization.StringTable.GJ()
    };

    /// <summary>ستون‌هایی که در فایل‌های پیش از نسخهٔ ۳ هنگام خواندن پنهان می‌شوند.</summary>
    public static readonly IReadOnlySet<string> ColumnsHiddenSinceVersion3 = new HashSet<string>(StringComparer.Ordinal)
    {
        Localization.StringTable.Gj(), Localization.StringTable.GK(), Localization.StringTable.Gk(),
        Localization.StringTable.GL(), Localization.StringTable.Gl(), Localization.StringTable.GM()
    };

    public string FilePath { get; }

    public string? Underlying { get; private set; }

    /// <summary>واحد قیمت ثبت‌شده به‌صورت «ریال-تومان».</summary>
    public bool ShowRial { get; private set; }

    /// <summary>نرخ بهره به درصد.</summary>
    public double RatePercent { get; private set; }

    /// <summary>افق نوسان تاریخی.</summary>
    public IranHvWindow HvWindow { get; private set; }

    /// <summary>چیدمان ستون‌های جدول معاملات.</summary>
    public IReadOnlyList<DeskColumn> Columns { get; private set; }

    /// <summary>نماد پایه‌های موردعلاقه.</summary>
    public IReadOnlyList<string> Favorites { get; private set; }

    /// <summary>مجموعهٔ راهبردهای موردعلاقه.</summary>
    public IReadOnlyList<string> StrategyFavorites { get; private set; }

    /// <summary>حالت روشن پوستهٔ پنجره.</summary>
    public bool LightTheme { get; private set; }

    /// <summary>گام به‌روزرسانی.</summary>
    public TimeSpan RefreshInterval { get; private set; }

    /// <summary>قواعد وجه تضمین.</summary>
    public TsetmcMarginRules MarginRules { get; private set; }

    /// <summary>خواندن فایل وضعیت؛ اگر فایل نباشد یا خوانده نشود، پیش‌فرض‌ها به کار می‌روند.</summary>
    public static DeskSettings Load(string profileDirectory)
    {
        var settings = new DeskSettings(Path.Combine(profileDirectory, Localization.StringTable.GG()));
        var stored = SettingsFile.Read<Stored>(settings.FilePath);
        if (stored is null)
            return settings;

        settings.Underlying = stored.Underlying;
        // Files before version 2 did not record a chosen unit, so their ShowRial is ignored. For
        // example, Version 1 with ShowRial false still loads as true.
        settings.ShowRial = stored.Version >= ChosenUnitVersion ? stored.ShowRial : true;
        // A rate is accepted only if it is finite and within 0 to 300 inclusive. A stored 450 or
        // NaN leaves the default of 40.
        if (stored.RatePercent is { } rate && double.IsFinite(rate) && rate is >= 0 and <= 300)
            settings.RatePercent = rate;
        // The month count must be the value of a defined IranHvWindow member; otherwise
        // ThreeMonths stays.
        if (stored.HvMonths is { } months && Enum.IsDefined(typeof(IranHvWindow), months))
            settings.HvWindow = (IranHvWindow)months;
        // Entries that are null or have a blank key are dropped, and the remaining entries keep
        // their stored order. Keys in the version-3 list are hidden when Version is below 3, and
        // keys in the version-4 list when Version is below 4. For example, a Version 3 file checks
        // only the version-4 list, while a Version 2 file checks both.
        settings.Columns = stored.Columns?
            .Where(c => c is not null && !string.IsNullOrWhiteSpace(c.Key))
            .Select(c => stored.Version < HiddenColumnsVersion && ColumnsHiddenSinceVersion3.Contains(c.Key)
                || stored.Version < CurrentVersion && ColumnsHiddenSinceVersion4.Contains(c.Key)
                    ? c with { Visible = false }
                    : c)
            .ToList() ?? [];
        // Blank symbols are removed and duplicates collapse to their first occurrence under
        // ordinal comparison.
        settings.Favorites = stored.Favorites?.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.Ordinal).ToList() ?? [];
        settings.StrategyFavorites = stored.StrategyFavorites?.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.Ordinal).ToList() ?? [];
        // A missing value and false both mean the dark theme.
        settings.LightTheme = stored.LightTheme is true;
        // Only 1 to 60 seconds is accepted. A stored 0 or 90 keeps the 3-second default.
        if (stored.RefreshSeconds is > 0 and <= 60)
            settings.RefreshInterval = TimeSpan.FromSeconds(stored.RefreshSeconds.Value);
        // The rules are built from the four stored values and must report IsValid; otherwise the
        // exchange default set in the constructor remains.
        if (stored is not null
            && stored.MarginA is { } marginA
            && stored.MarginB is { } marginB
            && stored.MarginRounding is { } marginRounding
            && stored.MarginMinimum is { } marginMinimum
            && new TsetmcMarginRules(marginA, marginB, marginRounding, marginMinimum) is { IsValid: true } marginRules)
        {
            settings.MarginRules = marginRules;
        }
        return settings;
    }

    /// <summary>دارایی پایه برای بار نخست: دارایی ذخیره‌شده، یا در نبود آن دارایی پیش‌فرض.</summary>
    public string StartUnderlying => string.IsNullOrWhiteSpace(this.Underlying) ? Localization.StringTable.Gf() : this.Underlying;

    /// <summary>
    /// Invalid rules are dropped silently, with neither the state nor the file changed.
    /// </summary>
    public void SetMarginRules(TsetmcMarginRules rules)
    {
        if (!rules.IsValid)
            return;

        this.MarginRules = rules;
        this.Save();
    }

    /// <summary>
    /// A null or blank underlying is stored as given; StartUnderlying then returns the fallback
    /// entry instead.
    /// </summary>
    public void SetUnderlyingAndShowRial(string? underlying, bool showRial)
    {
        this.Underlying = underlying;
        this.ShowRial = showRial;
        this.Save();
    }

    /// <summary>
    /// No range check is made here. On the next Load, a rate outside 0 to 300 or an undefined
    /// window falls back to its default.
    /// </summary>
    public void SetRateAndHvWindow(double ratePercent, IranHvWindow window)
    {
        this.RatePercent = ratePercent;
        this.HvWindow = window;
        this.Save();
    }

    /// <summary>
    /// The list is copied, so later changes to the caller's list do not reach the stored state.
    /// </summary>
    public void SetColumns(IReadOnlyList<DeskColumn> columns)
    {
        this.Columns = columns.ToList();
        this.Save();
    }

    /// <summary>
    /// Stored as given. Blank and duplicate symbols are removed only on the next Load.
    /// </summary>
    public void SetFavorites(IReadOnlyList<string> favorites)
    {
        this.Favorites = favorites.ToList();
        this.Save();
    }

    public void SetStrategyFavorites(IReadOnlyList<string> favorites)
    {
        // Applies the same blank and duplicate filtering that Load uses, so memory and file agree
        // right away.
        this.StrategyFavorites = favorites.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.Ordinal).ToList();
        this.Save();
    }

    public void SetLightTheme(bool lightTheme)
    {
        this.LightTheme = lightTheme;
        this.Save();
    }

    public void SetRefreshSeconds(int seconds)
    {
        // Uses the same 1 to 60 range that Load accepts, so any saved value survives a reload.
        if (seconds < 1 || seconds > 60)
            return;

        this.RefreshInterval = TimeSpan.FromSeconds(seconds);
        this.Save();
    }

    private void Save()
    {
        try
        {
            // If the directory cannot be created because of an IO or access error, nothing is
            // written. The in-memory change still holds until the program closes.
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath)!);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return;
        }

        // Writes the full state every time, not just the changed field. RefreshSeconds takes whole
        // seconds, which is exact because intervals are only ever built from whole seconds. Load
        // passes the four margin fields back to the TsetmcMarginRules constructor in this same
        // order.
        SettingsFile.Write(this.FilePath, new Stored
        {
            Underlying = this.Underlying,
            ShowRial = this.ShowRial,
            Version = CurrentVersion,
            RatePercent = this.RatePercent,
            HvMonths = (int)this.HvWindow,
            Columns = this.Columns.ToList(),
            Favorites = this.Favorites.ToList(),
            StrategyFavorites = this.StrategyFavorites.ToList(),
            RefreshSeconds = (int)this.RefreshInterval.TotalSeconds,
            MarginA = this.MarginRules.A,
            MarginB = this.MarginRules.B,
            MarginRounding = this.MarginRules.RoundingRial,
            MarginMinimum = this.MarginRules.MaintenanceRatio,
            LightTheme = this.LightTheme,
        });
    }
}
