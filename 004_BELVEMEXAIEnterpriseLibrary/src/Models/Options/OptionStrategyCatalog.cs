/*
 * Holds a fixed, in-memory table of option structures as OptionStrategyDefinition values, in two
 * lists: the lesson list (AllDefinitions, exposed as All) and a lab-only list (LabExtras). Each
 * definition describes its legs with small templates built by Leg. Their strike and expiry numbers
 * are small integers that line up with positions in the definition's StrikeLabels and
 * ExpiryLabels. Most lab entries come from the Lab helper, and a with expression adds Stock,
 * ExpiryLabels or StrikeRanks where the helper has no parameter. Find and Get search the lesson
 * list first and then the lab list, while ByFamily and ByOutlook filter only the lesson list.
 */
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// The fixed definition of every option structure. Structures outside the lesson
/// list are kept in <see cref="LabExtras"/>.
/// </summary>
public static class OptionStrategyCatalog
{
    // The lab catalog's book shorthand; alias keeps the definitions below
    // readable while still meaning real OrderSide members everywhere else.
    private const OrderSide Buy  = OrderSide.Buy;
    /// <summary>
    /// Because these aliases are const, they are compile-time values, as are C and P below. The
    /// static list initializers can use them no matter where the fields sit in the class or in what
    /// order static initialization runs.
    /// </summary>
    private const OrderSide Sell = OrderSide.Sell;

    /// <summary>
    /// Short aliases for the option type, so a leg reads compactly. For example, Leg(Sell, P, 0) is
    /// one sold put at strike position 0, on the default expiry position 0 with the default ratio
    /// 1.
    /// </summary>
    private const OptionType C = OptionType.Call;
    private const OptionType P = OptionType.Put;

    /// <summary>
    /// Builds one leg template with defaults chosen so the common case needs three arguments.
    /// Leg(Buy, C, 0) is one bought call at strike position 0 and expiry position 0. Leg(Sell, C,
    /// 1, 2) doubles the middle leg of a butterfly by setting ratio 2. Leg(Buy, C, 0, 1, 1) keeps
    /// ratio 1 and moves the leg to expiry position 1. Since ratio comes before expiry, a leg on
    /// expiry 1 must also spell out its ratio.
    /// </summary>
    private static OptionStrategyLegTemplate Leg(
        OrderSide side, OptionType type, int strike, int ratio = 1, int expiry = 0)
    {
        // The template constructor takes expiry before ratio, which is the reverse of this
        // helper's parameter order. The swap here keeps the two apart. If it were lost, a
        // butterfly's ratio of 2 would be stored as expiry position 2, and a diagonal's far expiry
        // would become a ratio.
        return new OptionStrategyLegTemplate(side, type, strike, expiry, ratio);
    }

    /// <summary>The canonical lesson catalog.</summary>
    public static IReadOnlyList<OptionStrategyDefinition> All => AllDefinitions;

    /// <summary>Lab-only structures outside the lesson <see cref="All"/> list.</summary>
    public static IReadOnlyList<OptionStrategyDefinition> LabExtras { get; } =
    [
        new OptionStrategyDefinition
        {
            // First lab entry, written with a full object initializer rather than through Lab. Its
            // four strike positions 0 to 3 match its four StrikeLabels, and it buys calls at the
            // outer positions and sells them at the inner ones. LabExtras is a static property
            // initializer placed above the AllDefinitions field. Static initializers run in
            // textual order, so this list is built while AllDefinitions is still null. Nothing in
            // this initializer may read AllDefinitions, All or Find.
            Kind = OptionStrategyKind.LongCondor,
            PersianName = "لانگ کال کندور",
            EnglishName = "Long Condor",
            Structure = "خرید کال پایین + فروش کال دوم + فروش کال سوم + خرید کال بالا",
            WhenToUse = "انتظار ماندن قیمت در یک محدوده با هزینهٔ کم و زیان محدود به مبلغ پرداختی؛ سود بیشینه میان دو قیمت اعمال میانی.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Wing,
            Legs =
            [
                Leg(Buy, C, 0), Leg(Sell, C, 1), Leg(Sell, C, 2), Leg(Buy, C, 3)
            ],
            StrikeLabels = ["بال پایین (خرید)", "فروش اول", "فروش دوم", "بال بالا (خرید)"],
            IsRiskDefinedByDesign = true
        },
        new OptionStrategyDefinition
        {
            Kind = OptionStrategyKind.CoveredCall,
            PersianName = "کاورد کال",
            EnglishName = "Covered Call",
            Structure = "خرید سهم + فروش کال",
            WhenToUse = "سهم را دارید و انتظار رشد آرام دارید؛ با فروش کال درآمد می‌گیرید. سود تا قیمت اعمال کال محدود است و زیان تا صفر شدن سهم منهای مبلغ دریافتی. کال فروخته‌شده با سهم پوشش دارد و برهنه نیست.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Combo,
            Legs = [Leg(Sell, C, 0)],
            StrikeLabels = ["قیمت اعمال کال فروخته‌شده"],
            Stock = new OptionStrategyStockTemplate(Buy, 1),
            IsRiskDefinedByDesign = true
        },
        new OptionStrategyDefinition
        {
            Kind = OptionStrategyKind.MarriedPut,
            PersianName = "مرید پوت",
            EnglishName = "Married Put",
            Structure = "خرید سهم + خرید پوت",
            WhenToUse = "سهم را می‌خرید و برای ریزش آن بیمه می‌خرید؛ زیان زیر قیمت اعمال پوت قفل می‌شود و سود سمت بالا نامحدود است. هزینهٔ بیمه همان مبلغ پوت است.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Combo,
            Legs = [Leg(Buy, P, 0)],
            StrikeLabels = ["قیمت اعمال پوت خریداری‌شده"],
            Stock = new OptionStrategyStockTemplate(Buy, 1),
            IsRiskDefinedByDesign = true
        },
        new OptionStrategyDefinition
        {
            Kind = OptionStrategyKind.Collar,
            PersianName = "کالر",
            EnglishName = "Collar",
            Structure = "خرید سهم + خرید پوت پایین + فروش کال بالا",
            WhenToUse = "سهم را دارید و می‌خواهید هم زیان و هم سود را میان دو قیمت اعمال ببندید؛ هزینهٔ پوت با فروش کال جبران می‌شود. کال فروخته‌شده با سهم پوشش دارد.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Combo,
            Legs = [Leg(Buy, P, 0), Leg(Sell, C, 1)],
            StrikeLabels = ["قیمت اعمال پوت (پایین)", "قیمت اعمال کال (بالا)"],
            Stock = new OptionStrategyStockTemplate(Buy, 1),
            IsRiskDefinedByDesign = true
        },
        Lab(OptionStrategyKind.CashSecuredPut,
            "فروش پوت با پشتوانهٔ نقدی", "Cash-Secured Put",
            "فروش یک پوت، با کنار گذاشتن کل مبلغ قیمت اعمال به صورت نقد",
            "تمایل به خرید سهم در قیمت پایین‌تر و گرفتن مبلغ پوت؛ وثیقهٔ نقدی کامل (قیمت اعمال × اندازهٔ قرارداد) کنار گذاشته می‌شود، پس زیان تا همان وثیقه منهای مبلغ دریافتی است.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Single, true,
            ["قیمت اعمال پوت فروخته‌شده"], Leg(Sell, P, 0)),
        Lab(OptionStrategyKind.Guts,
            "خرید گاتس", "Guts",
            "خرید کال پایین + خرید پوت بالا (هر دو در سود)",
            "انتظار حرکت بزرگ بدون جهت مشخص، مثل استرنگل ولی با قراردادهای در سود؛ زیان محدود به مبلغ پرداختی منهای فاصلهٔ دو قیمت اعمال.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Volatility, true,
            ["قیمت اعمال کال (پایین)", "قیمت اعمال پوت (بالا)"], Leg(Buy, C, 0), Leg(Buy, P, 1)),
        Lab(OptionStrategyKind.ShortGuts,
            "فروش گاتس", "Short Guts",
            "فروش کال پایین + فروش پوت بالا",
            "انتظار ماندن قیمت میان دو قیمت اعمال؛ مبلغ دریافتی بیشتری از فروش استرنگل دارد ولی زیان دو طرف نامحدود است.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Volatility, false,
            ["قیمت اعمال کال (پایین)", "قیمت اعمال پوت (بالا)"], Leg(Sell, C, 0), Leg(Sell, P, 1)),
        Lab(OptionStrategyKind.InverseIronButterfly,
            "لانگ آیرون باترفلای", "Inverse Iron Butterfly",
            "فروش پوت بال + خرید پوت و کال در مرکز + فروش کال بال",
            "انتظار حرکت بزرگ به یکی از دو طرف با زیان محدود؛ برعکس شورت آیرون باترفلای.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پوت (پایین)", "مرکز (خرید هر دو)", "بال کال (بالا)"],
            Leg(Sell, P, 0), Leg(Buy, P, 1), Leg(Buy, C, 1), Leg(Sell, C, 2)),
        Lab(OptionStrategyKind.InverseIronCondor,
            "لانگ آیرون کندور", "Inverse Iron Condor",
            "فروش پوت بال + خرید پوت + خرید کال + فروش کال بال",
            "انتظار بیرون رفتن قیمت از یک محدوده با زیان و سود هر دو محدود؛ برعکس شورت آیرون کندور.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پوت (۱)", "خرید پوت (۲)", "خرید کال (۳)", "بال کال (۴)"],
            Leg(Sell, P, 0), Leg(Buy, P, 1), Leg(Buy, C, 2), Leg(Sell, C, 3)),
        Lab(OptionStrategyKind.ShortCallButterfly,
            "شورت کال باترفلای", "Short Call Butterfly",
            "فروش کال پایین + خرید ۲ کال میانی + فروش کال بالا",
            "انتظار دور شدن قیمت از قیمت اعمال میانی؛ مبلغ دریافتی کم، زیان محدود در نزدیکی مرکز.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین", "مرکز", "بال بالا"], Leg(Sell, C, 0), Leg(Buy, C, 1, 2), Leg(Sell, C, 2)),
        Lab(OptionStrategyKind.ShortPutButterfly,
            "شورت پوت باترفلای", "Short Put Butterfly",
            "فروش پوت پایین + خرید ۲ پوت میانی + فروش پوت بالا",
            "مثل شورت کال باترفلای با پایه‌های پوت؛ انتخاب بر اساس نقدشوندگی همان سمت.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین", "مرکز", "بال بالا"], Leg(Sell, P, 0), Leg(Buy, P, 1, 2), Leg(Sell, P, 2)),
        Lab(OptionStrategyKind.DiagonalCall,
            "کال اسپرد قطری", "Diagonal Call Spread",
            "خرید کال سررسید دور با قیمت اعمال پایین + فروش کال سررسید نزدیک با قیمت اعمال بالا",
            "انتظار رشد آرام؛ کال سررسید نزدیک زودتر ارزش زمانی از دست می‌دهد. سررسیدها یکی نیستند، پس نمودار برآورد مدل در سررسید نزدیک است.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Calendar, true,
            ["قیمت اعمال کال خریداری‌شده (پایین)", "قیمت اعمال کال فروخته‌شده (بالا)"],
            Leg(Buy, C, 0, 1, 1), Leg(Sell, C, 1)) with
        { ExpiryLabels = ["سررسید نزدیک (فروش)", "سررسید دور (خرید)"] },
        Lab(OptionStrategyKind.DiagonalPut,
            "پوت اسپرد قطری", "Diagonal Put Spread",
            "فروش پوت سررسید نزدیک با قیمت اعمال پایین + خرید پوت سررسید دور با قیمت اعمال بالا",
            "انتظار نزول آرام؛ برعکس کال اسپرد قطری. نمودار برآورد مدل در سررسید نزدیک است.",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Calendar, true,
            ["قیمت اعمال پوت فروخته‌شده (پایین)", "قیمت اعمال پوت خریداری‌شده (بالا)"],
            Leg(Sell, P, 0), Leg(Buy, P, 1, 1, 1)) with
        { ExpiryLabels = ["سررسید نزدیک (فروش)", "سررسید دور (خرید)"] },
        Lab(OptionStrategyKind.DoubleDiagonal,
            "دابل دیاگونال", "Double Diagonal",
            "خرید پوت دور پایین + فروش پوت نزدیک + فروش کال نزدیک + خرید کال دور بالا",
            "انتظار ماندن قیمت در یک محدوده تا سررسید نزدیک؛ پایه‌های فروخته‌شده زودتر ارزش زمانی از دست می‌دهند. نمودار برآورد مدل در سررسید نزدیک است.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Calendar, true,
            ["پوت خریداری‌شده (۱)", "پوت فروخته‌شده (۲)", "کال فروخته‌شده (۳)", "کال خریداری‌شده (۴)"],
            Leg(Buy, P, 0, 1, 1), Leg(Sell, P, 1), Leg(Sell, C, 2), Leg(Buy, C, 3, 1, 1)) with
        { ExpiryLabels = ["سررسید نزدیک (فروش)", "سررسید دور (خرید)"] },
        Lab(OptionStrategyKind.LongSyntheticFuture,
            "لانگ فیوچرز مصنوعی", "Long Synthetic Future",
            "خرید کال + فروش پوت روی یک قیمت اعمال",
            "رفتاری مثل خرید سهم با مبلغ ورود کم؛ سود و زیان هر دو بزرگ است و زیان سمت پایین تا صفر شدن سهم ادامه دارد.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Combo, false,
            ["قیمت اعمال"], Leg(Buy, C, 0), Leg(Sell, P, 0)),
        Lab(OptionStrategyKind.ShortSyntheticFuture,
            "شورت فیوچرز مصنوعی", "Short Synthetic Future",
            "فروش کال + خرید پوت روی یک قیمت اعمال",
            "رفتاری مثل فروش سهم؛ سود از نزول و زیان نامحدود از صعود.",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Combo, false,
            ["قیمت اعمال"], Leg(Sell, C, 0), Leg(Buy, P, 0)),
        Lab(OptionStrategyKind.CallBrokenWing,
            "کال باترفلای تعدیل‌شده", "Call Broken Wing",
            "خرید کال پایین + فروش ۲ کال میانی + خرید کال بالا با بال بالای پهن‌تر",
            "مثل کال باترفلای ولی بال بالا دورتر است؛ مبلغ ورود کمتر یا حتی دریافتی، با زیان محدود اگر قیمت خیلی بالا برود.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Wing, true,
            ["بال پایین", "مرکز", "بال بالا (دورتر)"], Leg(Buy, C, 0), Leg(Sell, C, 1, 2), Leg(Buy, C, 2)) with
        { StrikeRanks = [-1, 0, 2] },
        Lab(OptionStrategyKind.PutBrokenWing,
            "پوت باترفلای تعدیل‌شده", "Put Broken Wing",
            "خرید پوت بالا + فروش ۲ پوت میانی + خرید پوت پایین با بال پایین پهن‌تر",
            "مثل پوت باترفلای ولی بال پایین دورتر است؛ مبلغ ورود کمتر، با زیان محدود اگر قیمت خیلی پایین بیاید.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Wing, true,
            ["بال پایین (دورتر)", "مرکز", "بال بالا"], Leg(Buy, P, 0), Leg(Sell, P, 1, 2), Leg(Buy, P, 2)) with
        { StrikeRanks = [-2, 0, 1] },
        Lab(OptionStrategyKind.InverseCallBrokenWing,
            "کال بروکن وینگ معکوس", "Inverse Call Broken Wing",
            "فروش کال پایین + خرید ۲ کال میانی + فروش کال بالا با بال بالای پهن‌تر",
            "برعکس کال باترفلای تعدیل‌شده (کال بروکن وینگ): انتظار دور شدن قیمت از مرکز؛ زیان محدود.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین", "مرکز", "بال بالا (دورتر)"], Leg(Sell, C, 0), Leg(Buy, C, 1, 2), Leg(Sell, C, 2)) with
        { StrikeRanks = [-1, 0, 2] },
        Lab(OptionStrategyKind.InversePutBrokenWing,
            "پوت بروکن وینگ معکوس", "Inverse Put Broken Wing",
            "فروش پوت بالا + خرید ۲ پوت میانی + فروش پوت پایین با بال پایین پهن‌تر",
            "برعکس پوت باترفلای تعدیل‌شده (پوت بروکن وینگ): انتظار دور شدن قیمت از مرکز؛ زیان محدود.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین (دورتر)", "مرکز", "بال بالا"], Leg(Sell, P, 0), Leg(Buy, P, 1, 2), Leg(Sell, P, 2)) with
        { StrikeRanks = [-2, 0, 1] },
        Lab(OptionStrategyKind.CallRatioSpread,
            "کال اسپرد نسبتی", "Call Ratio Spread",
            "خرید ۱ کال پایین + فروش ۲ کال بالا",
            "انتظار رشد تا نزدیک قیمت اعمال بالا و نه بیشتر؛ یک کال بی‌پوشش می‌ماند، پس زیان سمت بالا نامحدود است.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Vertical, false,
            ["قیمت اعمال کال خریداری‌شده (پایین)", "قیمت اعمال کال‌های فروخته‌شده (بالا)"],
            Leg(Buy, C, 0), Leg(Sell, C, 1, 2)),
        Lab(OptionStrategyKind.PutRatioSpread,
            "پوت اسپرد نسبتی", "Put Ratio Spread",
            "خرید ۱ پوت بالا + فروش ۲ پوت پایین",
            "انتظار نزول تا نزدیک قیمت اعمال پایین و نه بیشتر؛ یک پوت بی‌پوشش می‌ماند و زیان تا صفر شدن سهم ادامه دارد.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Vertical, false,
            ["قیمت اعمال پوت‌های فروخته‌شده (پایین)", "قیمت اعمال پوت خریداری‌شده (بالا)"],
            Leg(Sell, P, 0, 2), Leg(Buy, P, 1)),
        Lab(OptionStrategyKind.CallRatioBackspread,
            "کال بک‌اسپرد نسبتی", "Call Ratio Backspread",
            "فروش ۱ کال پایین + خرید ۲ کال بالا",
            "انتظار صعود شدید؛ سود سمت بالا نامحدود و زیان محدود، بیشترین زیان نزدیک قیمت اعمال بالا.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Vertical, true,
            ["قیمت اعمال کال فروخته‌شده (پایین)", "قیمت اعمال کال‌های خریداری‌شده (بالا)"],
            Leg(Sell, C, 0), Leg(Buy, C, 1, 2)),
        Lab(OptionStrategyKind.PutRatioBackspread,
            "پوت بک‌اسپرد نسبتی", "Put Ratio Backspread",
            "خرید ۲ پوت پایین + فروش ۱ پوت بالا",
            "انتظار نزول شدید؛ سود بزرگ در ریزش و زیان محدود، بیشترین زیان نزدیک قیمت اعمال پایین.",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Vertical, true,
            ["قیمت اعمال پوت‌های خریداری‌شده (پایین)", "قیمت اعمال پوت فروخته‌شده (بالا)"],
            Leg(Buy, P, 0, 2), Leg(Sell, P, 1)),
        Lab(OptionStrategyKind.BearCallLadder,
            "کال لدر نزولی", "Bear Call Ladder",
            "فروش کال پایین + خرید کال میانی + خرید کال بالا",
            "با وجود نامش با صعود تند سود می‌کند: یک کال پایین فروخته و دو کال بالاتر خریده می‌شود. اگر قیمت پایین بماند همان مبلغ دریافتی (یا پرداختی) می‌ماند؛ بیشترین زیان میان دو قیمت اعمال بالایی است و بالاتر از قیمت اعمال سوم سود نامحدود است.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Vertical, true,
            ["کال فروخته‌شده (پایین)", "کال خریداری‌شده (میانی)", "کال خریداری‌شده (بالا)"],
            Leg(Sell, C, 0), Leg(Buy, C, 1), Leg(Buy, C, 2)),
        Lab(OptionStrategyKind.BearPutLadder,
            "پوت لدر نزولی", "Bear Put Ladder",
            "خرید پوت بالا + فروش پوت میانی + فروش پوت پایین",
            "انتظار نزول آرام تا میان دو قیمت اعمال پایینی؛ بیشترین سود میان آن دو است. پوت دوم فروخته‌شده بی‌پوشش است، پس اگر قیمت خیلی پایین بیاید زیان تا صفر شدن سهم ادامه دارد.",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Vertical, false,
            ["پوت فروخته‌شده (پایین)", "پوت فروخته‌شده (میانی)", "پوت خریداری‌شده (بالا)"],
            Leg(Sell, P, 0), Leg(Sell, P, 1), Leg(Buy, P, 2)),
        Lab(OptionStrategyKind.BullCallLadder,
            "کال لدر صعودی", "Bull Call Ladder",
            "خرید کال پایین + فروش کال میانی + فروش کال بالا",
            "انتظار صعود آرام تا میان دو قیمت اعمال بالایی؛ بیشترین سود میان آن دو است. کال دوم فروخته‌شده بی‌پوشش است، پس با صعود تند زیان نامحدود است.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Vertical, false,
            ["کال خریداری‌شده (پایین)", "کال فروخته‌شده (میانی)", "کال فروخته‌شده (بالا)"],
            Leg(Buy, C, 0), Leg(Sell, C, 1), Leg(Sell, C, 2)),
        Lab(OptionStrategyKind.BullPutLadder,
            "پوت لدر صعودی", "Bull Put Ladder",
            "فروش پوت بالا + خرید پوت میانی + خرید پوت پایین",
            "با وجود نامش با نزول تند سود می‌کند: یک پوت بالا فروخته و دو پوت پایین‌تر خریده می‌شود. اگر قیمت بالا بماند همان مبلغ دریافتی می‌ماند؛ بیشترین زیان میان دو قیمت اعمال پایینی است و پایین‌تر از قیمت اعمال اول، سود تا صفر شدن سهم بزرگ می‌شود.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Vertical, true,
            ["پوت خریداری‌شده (پایین)", "پوت خریداری‌شده (میانی)", "پوت فروخته‌شده (بالا)"],
            Leg(Buy, P, 0), Leg(Buy, P, 1), Leg(Sell, P, 2)),
        Lab(OptionStrategyKind.LongBox,
            "خرید باکس", "Long Box",
            "کال اسپرد صعودی + پوت اسپرد نزولی روی همان دو قیمت اعمال",
            "در سررسید همیشه به اندازهٔ فاصلهٔ دو قیمت اعمال می‌ارزد، هر جا قیمت سهم باشد؛ نمودارش یک خط افقی است. سود یا زیان فقط تفاوت این فاصله با مبلغ پرداختی است، مثل سپرده‌ای تا سررسید.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Combo, true,
            ["قیمت اعمال پایین", "قیمت اعمال بالا"],
            Leg(Buy, C, 0), Leg(Sell, C, 1), Leg(Buy, P, 1), Leg(Sell, P, 0)),
        Lab(OptionStrategyKind.JadeLizard,
            "لیزارد", "Lizard",
            "فروش پوت پایین + فروش کال بالا + خرید کال بالاتر",
            "انتظار ماندن قیمت یا رشد آرام. اگر مبلغ دریافتی از فاصلهٔ دو قیمت اعمال کال بیشتر باشد، سمت بالا زیانی ندارد. پوت فروخته‌شده بی‌پوشش است و با ریزش قیمت، زیان تا صفر شدن سهم ادامه دارد.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Volatility, false,
            ["پوت فروخته‌شده (پایین)", "کال فروخته‌شده (بالا)", "کال خریداری‌شده (بالاتر)"],
            Leg(Sell, P, 0), Leg(Sell, C, 1), Leg(Buy, C, 2)) with
        { StrikeRanks = [-1, 1, 2] },
        Lab(OptionStrategyKind.LongPutCondor,
            "لانگ پوت کندور", "Long Put Condor",
            "خرید پوت پایین + فروش پوت دوم + فروش پوت سوم + خرید پوت بالا",
            "مثل لانگ کال کندور با پایه‌های پوت: انتظار ماندن قیمت در یک محدوده، با زیان محدود به مبلغ پرداختی؛ بیشترین سود میان دو قیمت اعمال میانی است.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Wing, true,
            ["بال پایین (خرید)", "فروش اول", "فروش دوم", "بال بالا (خرید)"],
            Leg(Buy, P, 0), Leg(Sell, P, 1), Leg(Sell, P, 2), Leg(Buy, P, 3)),
        Lab(OptionStrategyKind.ShortCallCondor,
            "شورت کال کندور", "Short Call Condor",
            "فروش کال پایین + خرید کال دوم + خرید کال سوم + فروش کال بالا",
            "انتظار بیرون رفتن قیمت از یک محدوده به هر طرف؛ برعکس لانگ کال کندور. سود و زیان هر دو محدود است و بیشترین زیان میان دو قیمت اعمال میانی است.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین (فروش)", "خرید اول", "خرید دوم", "بال بالا (فروش)"],
            Leg(Sell, C, 0), Leg(Buy, C, 1), Leg(Buy, C, 2), Leg(Sell, C, 3)),
        Lab(OptionStrategyKind.ShortPutCondor,
            "شورت پوت کندور", "Short Put Condor",
            "فروش پوت پایین + خرید پوت دوم + خرید پوت سوم + فروش پوت بالا",
            "مثل شورت کال کندور با پایه‌های پوت: انتظار بیرون رفتن قیمت از یک محدوده، با سود و زیان محدود.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Wing, true,
            ["بال پایین (فروش)", "خرید اول", "خرید دوم", "بال بالا (فروش)"],
            Leg(Sell, P, 0), Leg(Buy, P, 1), Leg(Buy, P, 2), Leg(Sell, P, 3)),
        Lab(OptionStrategyKind.CoveredPut,
            "کاورد پوت", "Covered Put",
            "فروش استقراضی سهم + فروش پوت",
            "این استراتژی فروش استقراضی سهم لازم دارد. انتظار ماندن قیمت یا نزول آرام: سهم را قرضی می‌فروشید و با فروش پوت درآمد می‌گیرید. سود تا قیمت اعمال پوت محدود است و اگر قیمت سهم بالا برود، زیان سهم فروخته‌شده نامحدود است.",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Combo, false,
            ["قیمت اعمال پوت فروخته‌شده"], Leg(Sell, P, 0)) with
        { Stock = new OptionStrategyStockTemplate(Sell, 1) },
        Lab(OptionStrategyKind.CoveredShortStraddle,
            "کاورد شورت استرادل", "Covered Short Straddle",
            "خرید سهم + فروش کال + فروش پوت روی یک قیمت اعمال",
            "سهم را دارید و انتظار ماندن قیمت یا رشد آرام دارید؛ با فروش کال و پوت روی یک قیمت اعمال درآمدی بیشتر از کاورد کال می‌گیرید. کال با سهم پوشش دارد ولی پوت فروخته‌شده بی‌پوشش است: با ریزش قیمت، زیان دو برابر سهم تنها بالا می‌رود.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Combo, false,
            ["قیمت اعمال کال و پوت فروخته‌شده"], Leg(Sell, C, 0), Leg(Sell, P, 0)) with
        { Stock = new OptionStrategyStockTemplate(Buy, 1) },
        Lab(OptionStrategyKind.CoveredShortStrangle,
            "کاورد شورت استرنگل", "Covered Short Strangle",
            "خرید سهم + فروش پوت پایین + فروش کال بالا",
            "سهم را دارید و انتظار ماندن قیمت یا رشد آرام دارید؛ مثل کاورد شورت استرادل ولی پوت پایین‌تر فروخته می‌شود. سود تا قیمت اعمال کال محدود است؛ پوت فروخته‌شده بی‌پوشش است و زیر قیمت اعمال آن، زیان دو برابر سهم تنها بالا می‌رود.",
            OptionStrategyOutlook.Bullish, OptionStrategyFamily.Combo, false,
            ["قیمت اعمال پوت فروخته‌شده (پایین)", "قیمت اعمال کال فروخته‌شده (بالا)"],
            Leg(Sell, P, 0), Leg(Sell, C, 1)) with
        { Stock = new OptionStrategyStockTemplate(Buy, 1) },
        Lab(OptionStrategyKind.SyntheticPut,
            "پوت مصنوعی", "Synthetic Put",
            "فروش استقراضی سهم + خرید کال",
            "این استراتژی فروش استقراضی سهم لازم دارد. رفتاری مثل خرید پوت: سود از نزول قیمت سهم، و زیان سمت بالا با کال خریداری‌شده محدود می‌شود (قیمت اعمال کال منهای قیمت فروش سهم، به اضافهٔ مبلغ کال).",
            OptionStrategyOutlook.Bearish, OptionStrategyFamily.Combo, true,
            ["قیمت اعمال کال خریداری‌شده"], Leg(Buy, C, 0)) with
        { Stock = new OptionStrategyStockTemplate(Sell, 1) },
        Lab(OptionStrategyKind.LongCallSyntheticStraddle,
            "لانگ کال استرادل مصنوعی", "Long Call Synthetic Straddle",
            "فروش استقراضی سهم + خرید ۲ کال",
            "این استراتژی فروش استقراضی سهم لازم دارد. رفتاری مثل خرید استرادل: سود از حرکت بزرگ قیمت به هر طرف، و بیشترین زیان (محدود) اگر قیمت در سررسید روی قیمت اعمال باشد.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Volatility, true,
            ["قیمت اعمال کال‌های خریداری‌شده"], Leg(Buy, C, 0, 2)) with
        { Stock = new OptionStrategyStockTemplate(Sell, 1) },
        Lab(OptionStrategyKind.LongPutSyntheticStraddle,
            "لانگ پوت استرادل مصنوعی", "Long Put Synthetic Straddle",
            "خرید سهم + خرید ۲ پوت",
            "رفتاری مثل خرید استرادل: سود از حرکت بزرگ قیمت به هر طرف، و بیشترین زیان (محدود) اگر قیمت در سررسید روی قیمت اعمال باشد. یک پوت سهم را بیمه می‌کند و پوت دوم از ریزش سود می‌برد.",
            OptionStrategyOutlook.Volatile, OptionStrategyFamily.Volatility, true,
            ["قیمت اعمال پوت‌های خریداری‌شده"], Leg(Buy, P, 0, 2)) with
        { Stock = new OptionStrategyStockTemplate(Buy, 1) },
        Lab(OptionStrategyKind.ShortCallSyntheticStraddle,
            "شورت کال استرادل مصنوعی", "Short Call Synthetic Straddle",
            "خرید سهم + فروش ۲ کال",
            "رفتاری مثل فروش استرادل: بیشترین سود اگر قیمت در سررسید روی قیمت اعمال بماند. یک کال با سهم پوشش دارد و کال دوم بی‌پوشش است: با صعود تند زیان نامحدود است و با ریزش، زیان تا صفر شدن سهم ادامه دارد.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Volatility, false,
            ["قیمت اعمال کال‌های فروخته‌شده"], Leg(Sell, C, 0, 2)) with
        { Stock = new OptionStrategyStockTemplate(Buy, 1) },
        Lab(OptionStrategyKind.ShortPutSyntheticStraddle,
            "شورت پوت استرادل مصنوعی", "Short Put Synthetic Straddle",
            "فروش استقراضی سهم + فروش ۲ پوت",
            "این استراتژی فروش استقراضی سهم لازم دارد. رفتاری مثل فروش استرادل: بیشترین سود اگر قیمت در سررسید روی قیمت اعمال بماند. با صعود تند، زیان سهم فروخته‌شده نامحدود است و با ریزش، پوت دوم بی‌پوشش تا صفر شدن سهم زیان می‌دهد.",
            OptionStrategyOutlook.Neutral, OptionStrategyFamily.Volatility, false,
            ["قیمت اعمال پوت‌های فروخته‌شده"], Leg(Sell, P, 0, 2)) with
        { Stock = new OptionStrategyStockTemplate(Sell, 1) }
    ];

    /// <summary>
    /// Shorthand for lab entries that need only the core fields. The params array lets each call
    /// list its legs last, after the strike labels. The helper has no Stock, ExpiryLabels or
    /// StrikeRanks parameter. Entries that need those wrap the result in a with expression, which
    /// copies the definition and replaces the named property. CoveredPut is one example: it takes a
    /// sold stock template that way. The labels array should have one entry per distinct strike
    /// position used by the legs, as every entry in both lists does.
    /// </summary>
    private static OptionStrategyDefinition Lab(
        OptionStrategyKind kind, string persian, string english, string structure,
        string whenToUse, OptionStrategyOutlook outlook, OptionStrategyFamily family,
        bool riskDefined, string[] strikeLabels, params OptionStrategyLegTemplate[] legs)
    {
        // Only the properties passed in are set. Stock, ExpiryLabels and StrikeRanks keep whatever
        // defaults the definition type gives them, unless a following with expression supplies
        // them. IsRiskDefinedByDesign comes straight from the caller and is not worked out from
        // the legs. A change to an entry's legs or stock therefore leaves the flag as written, and
        // the flag must be checked by hand.
        return new OptionStrategyDefinition
        {
            Kind = kind,
            PersianName = persian,
            EnglishName = english,
            Structure = structure,
            WhenToUse = whenToUse,
            Outlook = outlook,
            Family = family,
            Legs = legs,
            StrikeLabels = strikeLabels,
            IsRiskDefinedByDesign = riskDefined
        };
    }

    /// <summary>Looks a structure up in the lesson catalog first, then in <see cref="LabExtras"/>.</summary>
    public static OptionStrategyDefinition? Find(OptionStrategyKind kind)
    {
        // Scans the lesson list first and falls back to LabExtras only when nothing matched, so if
        // a Kind appeared in both lists the lesson entry would win. Both scans are linear and stop
        // at the first match. When the Kind is in neither list, both FirstOrDefault calls yield
        // null and so does this method. For example, LongCall is found in the lesson list,
        // CoveredCall only in the second scan, and an enum value without a definition returns
        // null.
        return AllDefinitions.FirstOrDefault(d => d.Kind == kind)
            ?? LabExtras.FirstOrDefault(d => d.Kind == kind);
    }

    /// <summary>
    /// Strict form of Find for callers that cannot handle a missing structure: it returns a
    /// definition or throws, never null.
    /// </summary>
    public static OptionStrategyDefinition Get(OptionStrategyKind kind)
    {
        // The exception carries the parameter name and the offending kind value, so the failing
        // input can be read from the exception without a separate log. It is an
        // ArgumentOutOfRangeException because an unknown enum value is treated as outside the
        // catalog's range.
        return Find(kind) ?? throw new ArgumentOutOfRangeException(
            nameof(kind), kind, "ساختار آپشن ناشناخته — کاتالوگ تعریفی برای آن ندارد.");
    }

    /// <summary>
    /// Filters the lesson list only; lab structures are never returned here even when their Family
    /// matches. ByFamily(Calendar) yields CallCalendar and PutCalendar but not the diagonal
    /// spreads, and ByFamily(Combo) yields just the two risk reversals, none of the stock-based
    /// combos. Results keep the lesson list's order.
    /// </summary>
    public static IReadOnlyList<OptionStrategyDefinition> ByFamily(OptionStrategyFamily family)
    {
        // ToList materializes a fresh list on each call, so callers get a snapshot and cannot
        // reach the catalog through it. A family with no lesson entries gives an empty list, not
        // null.
        return AllDefinitions.Where(d => d.Family == family).ToList();
    }

    /// <summary>
    /// Same pattern as ByFamily: only the lesson list is searched, and the order follows that list.
    /// ByOutlook(Bullish), for example, returns LongCall, ShortPut, BullCallSpread, BullPutSpread
    /// and BullishRiskReversal, in that order. ByOutlook(Volatile) returns the long straddle, long
    /// strangle, strap and strip, none of the lab's volatile structures.
    /// </summary>
    public static IReadOnlyList<OptionStrategyDefinition> ByOutlook(OptionStrategyOutlook outlook)
    {
        // As in ByFamily, each call builds a new list. An outlook that no lesson entry uses gives
        // an empty list.
        return AllDefinitions.Where(d => d.Outlook == outlook).ToList();
    }

    /// <summary>
    /// The lesson list, which All returns as is and which Find, ByFamily and ByOutlook read. This
    /// field sits below the methods but above nothing that needs it: static initializers run in
    /// textual order, so it is filled after LabExtras, and any new static field whose initializer
    /// reads it must be declared after it. Every entry here is options-only with no Stock. Only the
    /// two calendar spreads use expiry position 1, and each of them supplies two ExpiryLabels to
    /// name positions 0 and 1.
    /// </summary>
    private static readonly IReadOnlyList<OptionStrategyDefinition> AllDefinitions =
    [
        new()
        {
            // The order of entries in this list is the order All, ByFamily and ByOutlook report
            // them, so moving an entry changes what callers list first. Across all entries, strike
            // position 0 is labelled as the lowest strike and higher positions as higher strikes.
            // Legs that share a strike position share one label: the straddle's call and put both
            // use position 0 and so have one label. The iron butterfly's sold put and sold call
            // both sit at position 1, giving three labels for four legs.
            Kind = OptionStrategyKind.LongCall,
            PersianName = "خرید کال",
            EnglishName = "Long Call",
            Structure = "خرید یک کال",
            WhenToUse = "انتظار صعود قابل‌توجه؛ زیان محدود به پریمیوم، سود بی‌کران.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Single,
            Legs = [Leg(Buy, C, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.LongPut,
            PersianName = "خرید پوت",
            EnglishName = "Long Put",
            Structure = "خرید یک پوت",
            WhenToUse = "انتظار نزول، یا بیمهٔ یک پوزیشن لانگ؛ زیان محدود به پریمیوم.",
            Outlook = OptionStrategyOutlook.Bearish,
            Family = OptionStrategyFamily.Single,
            Legs = [Leg(Buy, P, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.ShortCall,
            PersianName = "فروش کال (برهنه)",
            EnglishName = "Short Call",
            Structure = "فروش یک کال بدون پوشش",
            WhenToUse = "انتظار رکود یا نزول؛ سود محدود به پریمیوم و زیان بی‌کران — نیازمند اجازهٔ صریح شورت.",
            Outlook = OptionStrategyOutlook.Bearish,
            Family = OptionStrategyFamily.Single,
            Legs = [Leg(Sell, C, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = false
        },
        new()
        {
            Kind = OptionStrategyKind.ShortPut,
            PersianName = "فروش پوت (برهنه)",
            EnglishName = "Short Put",
            Structure = "فروش یک پوت بدون پوشش",
            WhenToUse = "تمایل به خرید دارایی در قیمت پایین‌تر؛ زیان تا صفر شدن دارایی ادامه دارد.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Single,
            Legs = [Leg(Sell, P, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = false
        },
        new()
        {
            Kind = OptionStrategyKind.BullCallSpread,
            PersianName = "اسپرد صعودی کال",
            EnglishName = "Bull Call Spread",
            Structure = "خرید کال پایین + فروش کال بالا",
            WhenToUse = "صعود محدود؛ هزینهٔ خرید کال را با فروش کال بالاتر کم می‌کند. سود و زیان هر دو کران‌دار.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Vertical,
            Legs = [Leg(Buy, C, 0), Leg(Sell, C, 1)],
            StrikeLabels = ["استرایک خرید (پایین)", "استرایک فروش (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.BearCallSpread,
            PersianName = "اسپرد نزولی کال (کردیت)",
            EnglishName = "Bear Call Spread",
            Structure = "فروش کال پایین + خرید کال بالا",
            WhenToUse = "انتظار ماندن زیر یک سطح؛ کردیت می‌گیرید و بال بالا زیان را کران‌دار می‌کند.",
            Outlook = OptionStrategyOutlook.Bearish,
            Family = OptionStrategyFamily.Vertical,
            Legs = [Leg(Sell, C, 0), Leg(Buy, C, 1)],
            StrikeLabels = ["استرایک فروش (پایین)", "استرایک خرید/بال (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.BullPutSpread,
            PersianName = "اسپرد صعودی پوت (کردیت)",
            EnglishName = "Bull Put Spread",
            Structure = "خرید پوت پایین + فروش پوت بالا",
            WhenToUse = "انتظار ماندن بالای یک سطح؛ کردیت می‌گیرید و بال پایین زیان را کران‌دار می‌کند.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Vertical,
            Legs = [Leg(Buy, P, 0), Leg(Sell, P, 1)],
            StrikeLabels = ["استرایک خرید/بال (پایین)", "استرایک فروش (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.BearPutSpread,
            PersianName = "اسپرد نزولی پوت",
            EnglishName = "Bear Put Spread",
            Structure = "فروش پوت پایین + خرید پوت بالا",
            WhenToUse = "نزول محدود؛ هزینهٔ خرید پوت را با فروش پوت پایین‌تر کم می‌کند.",
            Outlook = OptionStrategyOutlook.Bearish,
            Family = OptionStrategyFamily.Vertical,
            Legs = [Leg(Sell, P, 0), Leg(Buy, P, 1)],
            StrikeLabels = ["استرایک فروش (پایین)", "استرایک خرید (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.LongStraddle,
            PersianName = "استرادل خرید",
            EnglishName = "Long Straddle",
            Structure = "خرید کال + خرید پوت روی یک استرایک",
            WhenToUse = "انتظار حرکت بزرگ بدون نظر دربارهٔ جهت (رویداد خبری). زیان محدود به مجموع دو پریمیوم.",
            Outlook = OptionStrategyOutlook.Volatile,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Buy, C, 0), Leg(Buy, P, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.ShortStraddle,
            PersianName = "استرادل فروش",
            EnglishName = "Short Straddle",
            Structure = "فروش کال + فروش پوت روی یک استرایک",
            WhenToUse = "انتظار آرامش و افت IV؛ بیشترین کردیت و بی‌کران‌ترین زیان ساختارهای رایج.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Sell, C, 0), Leg(Sell, P, 0)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = false
        },
        new()
        {
            Kind = OptionStrategyKind.LongStrangle,
            PersianName = "استرنگل خرید",
            EnglishName = "Long Strangle",
            Structure = "خرید پوت پایین + خرید کال بالا",
            WhenToUse = "همان نیّت استرادل با هزینهٔ کمتر، ولی حرکت لازم بزرگ‌تر است.",
            Outlook = OptionStrategyOutlook.Volatile,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Buy, P, 0), Leg(Buy, C, 1)],
            StrikeLabels = ["استرایک پوت (پایین)", "استرایک کال (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.ShortStrangle,
            PersianName = "استرنگل فروش",
            EnglishName = "Short Strangle",
            Structure = "فروش پوت پایین + فروش کال بالا",
            WhenToUse = "انتظار ماندن در یک کریدور؛ کردیت کمتر از استرادل ولی محدودهٔ سود پهن‌تر. زیان بی‌کران.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Sell, P, 0), Leg(Sell, C, 1)],
            StrikeLabels = ["استرایک پوت (پایین)", "استرایک کال (بالا)"],
            IsRiskDefinedByDesign = false
        },
        new()
        {
            Kind = OptionStrategyKind.Strap,
            PersianName = "استرپ",
            EnglishName = "Strap",
            Structure = "خرید ۲ کال + خرید ۱ پوت روی یک استرایک",
            WhenToUse = "انتظار حرکت بزرگ با تمایل صعودی — استرادل وزن‌دار به سمت بالا.",
            Outlook = OptionStrategyOutlook.Volatile,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Buy, C, 0, 2), Leg(Buy, P, 0, 1)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.Strip,
            PersianName = "استریپ",
            EnglishName = "Strip",
            Structure = "خرید ۱ کال + خرید ۲ پوت روی یک استرایک",
            WhenToUse = "انتظار حرکت بزرگ با تمایل نزولی — استرادل وزن‌دار به سمت پایین.",
            Outlook = OptionStrategyOutlook.Volatile,
            Family = OptionStrategyFamily.Volatility,
            Legs = [Leg(Buy, C, 0, 1), Leg(Buy, P, 0, 2)],
            StrikeLabels = ["استرایک"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.IronCondor,
            PersianName = "آیرون کاندور",
            EnglishName = "Iron Condor",
            Structure = "خرید پوت بال + فروش پوت + فروش کال + خرید کال بال",
            WhenToUse = "پرچم فروش پریمیوم کران‌دار: کردیت می‌گیرید تا قیمت در کریدور بماند، و هر دو بال زیان را قفل می‌کنند.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Wing,
            Legs = [Leg(Buy, P, 0), Leg(Sell, P, 1), Leg(Sell, C, 2), Leg(Buy, C, 3)],
            StrikeLabels = ["بال پوت (۱)", "فروش پوت (۲)", "فروش کال (۳)", "بال کال (۴)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.IronButterfly,
            PersianName = "آیرون باترفلای",
            EnglishName = "Iron Butterfly",
            Structure = "خرید پوت بال + فروش پوت و کال هم‌استرایک + خرید کال بال",
            WhenToUse = "همان نیّت کاندور با کریدور صفر — کردیت بیشتر، احتمال کمتر.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Wing,
            Legs = [Leg(Buy, P, 0), Leg(Sell, P, 1), Leg(Sell, C, 1), Leg(Buy, C, 2)],
            StrikeLabels = ["بال پوت (پایین)", "مرکز (فروش هر دو)", "بال کال (بالا)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.LongCallButterfly,
            PersianName = "باترفلای کال",
            EnglishName = "Long Call Butterfly",
            Structure = "خرید کال پایین + فروش ۲ کال میانی + خرید کال بالا",
            WhenToUse = "شرط‌بندی روی نشستن قیمت دقیقاً نزدیک استرایک میانی در سررسید؛ هزینهٔ کم، سود نقطه‌ای.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Wing,
            Legs = [Leg(Buy, C, 0), Leg(Sell, C, 1, 2), Leg(Buy, C, 2)],
            StrikeLabels = ["بال پایین", "مرکز", "بال بالا"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.LongPutButterfly,
            PersianName = "باترفلای پوت",
            EnglishName = "Long Put Butterfly",
            Structure = "خرید پوت پایین + فروش ۲ پوت میانی + خرید پوت بالا",
            WhenToUse = "نظیر باترفلای کال با پاهای پوت — انتخاب بر اساس نقدشوندگی بهتر همان سمت.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Wing,
            Legs = [Leg(Buy, P, 0), Leg(Sell, P, 1, 2), Leg(Buy, P, 2)],
            StrikeLabels = ["بال پایین", "مرکز", "بال بالا"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.CallCalendar,
            PersianName = "کالندر کال",
            EnglishName = "Call Calendar Spread",
            Structure = "فروش کال سررسید نزدیک + خرید کال سررسید دور (یک استرایک)",
            WhenToUse = "فروش زوال سریع‌تر سررسید نزدیک. توجه: چون سررسیدها یکی نیستند، نمودار سررسید بی‌معناست.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Calendar,
            Legs = [Leg(Sell, C, 0), Leg(Buy, C, 0, 1, 1)],
            StrikeLabels = ["استرایک"],
            ExpiryLabels = ["سررسید نزدیک (فروش)", "سررسید دور (خرید)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.PutCalendar,
            PersianName = "کالندر پوت",
            EnglishName = "Put Calendar Spread",
            Structure = "فروش پوت سررسید نزدیک + خرید پوت سررسید دور (یک استرایک)",
            WhenToUse = "نظیر کالندر کال با پاهای پوت. نمودار سررسید برای این خانواده رسم نمی‌شود.",
            Outlook = OptionStrategyOutlook.Neutral,
            Family = OptionStrategyFamily.Calendar,
            Legs = [Leg(Sell, P, 0), Leg(Buy, P, 0, 1, 1)],
            StrikeLabels = ["استرایک"],
            ExpiryLabels = ["سررسید نزدیک (فروش)", "سررسید دور (خرید)"],
            IsRiskDefinedByDesign = true
        },
        new()
        {
            Kind = OptionStrategyKind.BullishRiskReversal,
            PersianName = "ریسک‌ریورسال صعودی",
            EnglishName = "Bullish Risk Reversal",
            Structure = "فروش پوت پایین + خرید کال بالا",
            WhenToUse = "صعود قوی با هزینهٔ نزدیک صفر — پریمیوم کال را با فروش پوت تأمین می‌کنید. زیان سمت پایین بزرگ است.",
            Outlook = OptionStrategyOutlook.Bullish,
            Family = OptionStrategyFamily.Combo,
            Legs = [Leg(Sell, P, 0), Leg(Buy, C, 1)],
            StrikeLabels = ["استرایک پوت (پایین)", "استرایک کال (بالا)"],
            IsRiskDefinedByDesign = false
        },
        new()
        {
            Kind = OptionStrategyKind.BearishRiskReversal,
            PersianName = "ریسک‌ریورسال نزولی",
            EnglishName = "Bearish Risk Reversal",
            Structure = "خرید پوت پایین + فروش کال بالا",
            WhenToUse = "نزول قوی با هزینهٔ نزدیک صفر. زیان سمت بالا بی‌کران است.",
            Outlook = OptionStrategyOutlook.Bearish,
            Family = OptionStrategyFamily.Combo,
            Legs = [Leg(Buy, P, 0), Leg(Sell, C, 1)],
            StrikeLabels = ["استرایک پوت (پایین)", "استرایک کال (بالا)"],
            IsRiskDefinedByDesign = false
        }
    ];
}
