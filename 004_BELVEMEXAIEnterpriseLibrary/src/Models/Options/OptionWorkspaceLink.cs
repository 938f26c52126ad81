/*
 * Turns an option workspace into a single pipe-separated text link and back again, and also builds
 * a short Persian summary line for it. Encode writes a tag, the underlying, the spot and six-field
 * legs. TryDecode checks the frame structure, header and leg count, then hands each leg to
 * TryDecodeLeg. TryDecodeLeg resolves the symbol, and when the symbol cannot be read it falls back
 * to TryDecodeCanonicalLeg for twelve-field legs. Both leg paths parse numbers through
 * TryParseNumberField. After decoding, the legs must agree on settle coin and underlying, and the
 * underlying must match the header. Every failure path returns false with a Persian message
 * instead of throwing.
 */
using System.Globalization;
using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>
/// لینک متنی میز کار آپشن: <c>BLZSW1|پایه|اسپات|پاها</c> با پاهای جداشده با <c>;</c> و هر پا شش فیلد
/// جداشده با <c>,</c>: <c>نماد,سمت(B/S),حجم,ورودی_دستی,پریمیوم_بازار,حذف‌شده</c>. در بازخوانی،
/// پای دوازده‌فیلدی با نماد ناشناخته از بلوک متعارف (پایه، سررسید، استرایک، نوع، ارز تسویه) ساخته می‌شود.
/// </summary>
public static class OptionWorkspaceLink
{
    /// <summary>تگ قرارداد فعلی لینک.</summary>
    public const string CurrentTag = "BLZSW1";

    /// <summary>سقف تعداد پاهای لینک.</summary>
    private const int MaxDecodableLegs = 8;

    /// <summary>
    /// میز کار را به متن لینک تبدیل می‌کند (پاهای حذف‌شده هم با پرچم ذخیره می‌شوند):
    /// <c>BLZSW1|پایه|اسپات|پاها</c>؛ اسپات نامعلوم (۰) خالی نوشته می‌شود.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> تهی است.</exception>
    public static string Encode(OptionStrategyWorkspace workspace)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        // Numbers are written with the invariant culture and at most eight decimals, so no
        // culture-specific separator appears. A missing custom entry price becomes an empty field,
        // and excluded legs keep their flag.
        List<string> legText = workspace.Legs.Select(l => string.Join(
            ',',
            l.Symbol,
            l.Side == OrderSide.Buy ? "B" : "S",
            l.Quantity.ToString("0.########", CultureInfo.InvariantCulture),
            l.CustomEntryPrice?.ToString("0.########", CultureInfo.InvariantCulture) ?? string.Empty,
            l.MarketPremium.ToString("0.########", CultureInfo.InvariantCulture),
            l.Excluded ? "1" : "0")).ToList();
        // An unknown spot of 0 is written as an empty frame, which TryDecode reads back as 0.
        string spot = workspace.UnderlyingPrice > 0m
            ? workspace.UnderlyingPrice.ToString("0.########", CultureInfo.InvariantCulture)
            : string.Empty;
        // The result always has exactly four pipe-separated frames. With no legs the last frame is
        // empty, and TryDecode treats that as zero legs.
        return string.Join(
            '|',
            CurrentTag,
            workspace.Underlying,
            spot,
            string.Join(';', legText));
    }

    /// <summary>
    /// متن لینک را به میز کار بازمی‌سازد؛ در صورت خطا <c>false</c> و پیام فارسی در <paramref name="error"/>.
    /// همهٔ پاها باید یک دارایی پایه و یک ارز تسویه داشته باشند و پایهٔ پاها با سر لینک یکی باشد.
    /// </summary>
    public static bool TryDecode(string text, out OptionStrategyWorkspace? workspace, out string? error)
    {
        workspace = null;
        error = null;
        if (string.IsNullOrWhiteSpace(text))
        {
            error = "رشتهٔ لینک خالی است.";
            return false;
        }

        // Splitting on '|' means an extra pipe anywhere changes the frame count and the link is
        // rejected.
        string[] frames = text.Trim().Split('|');
        if (frames.Length != 4)
        {
            error = $"لینک باید ۴ بخش داشته باشد (نسخه/نماد/اسپات/پاها)، {frames.Length} بخش دارد.";
            return false;
        }

        if (frames[0] != CurrentTag)
        {
            error = $"نسخهٔ لینک ({frames[0]}) پشتیبانی نمی\u200Cشود؛ نسخهٔ فعلی {CurrentTag} است.";
            return false;
        }

        // The header underlying is uppercased here and passed down as the label for six-field
        // legs. The consistency checks below therefore compare uppercase values.
        string underlying = frames[1].Trim().ToUpperInvariant();
        if (underlying.Length == 0)
        {
            error = "دارایی پایه در لینک خالی است.";
            return false;
        }

        decimal spot = 0m;
        // An empty spot frame is allowed and leaves spot at 0. A non-empty frame must parse
        // invariantly and must not be negative.
        if (frames[2].Length > 0
            && (!decimal.TryParse(frames[2], NumberStyles.Number, CultureInfo.InvariantCulture, out spot)
                || spot < 0m))
        {
            error = $"قیمت پایهٔ لینک نامعتبر است: «{frames[2]}».";
            return false;
        }

        // The empty-frame test keeps a link with no legs from yielding a single empty leg, which
        // TryDecodeLeg would reject.
        string[] legItems = frames[3].Length == 0 ? [] : frames[3].Split(';');
        // The leg limit is checked on the raw item count before any leg is parsed.
        if (legItems.Length > MaxDecodableLegs)
        {
            error = $"لینک {legItems.Length} پای دارد؛ سقف میز کار {MaxDecodableLegs} است.";
            return false;
        }

        List<OptionWorkspaceLeg> decoded = new(legItems.Length);
        // The zero-based index is carried along only so that error messages can name the leg by
        // its one-based position.
        foreach ((string legText, int index) in legItems.Select((t, i) => (t, i)))
        {
            if (!TryDecodeLeg(legText, index, underlying, out OptionWorkspaceLeg? leg, out string? legError))
            {
                error = legError;
                return false;
            }

            decoded.Add(leg!);
        }

        // With zero legs both distinct lists are empty. The checks pass, and the settle coin falls
        // back to an empty string below.
        List<string> contractSettles = decoded.Select(l => l.SettleCoin).Distinct().ToList();
        if (contractSettles.Count > 1)
        {
            error = $"پاهای لینک ارز تسویهٔ متفاوت دارند ({string.Join("/", contractSettles)}).";
            return false;
        }

        List<string> styleUnderlyings = decoded.Select(l => l.Underlying).Distinct().ToList();
        if (styleUnderlyings.Count > 1)
        {
            error = $"پاهای لینک دارایی پایهٔ متفاوت دارند ({string.Join("/", styleUnderlyings)}).";
            return false;
        }

        // Six-field legs take the header as their underlying, so this check can only fail when a
        // canonical leg names a different underlying.
        if (decoded.Count > 0 && styleUnderlyings[0] != underlying)
        {
            error = $"سر لینک «{underlying}» است ولی پاها به {styleUnderlyings[0]} تعلق دارند.";
            return false;
        }

        workspace = new OptionStrategyWorkspace
        {
            Underlying = underlying,
            UnderlyingPrice = spot,
            SettleCoin = contractSettles.FirstOrDefault() ?? string.Empty,
            Legs = decoded
        };
        return true;
    }

    /// <summary>متن کوتاه فارسی برای میز کار (<c>پایه — نام راهبرد · استرایک‌ها</c>).</summary>
    /// <exception cref="ArgumentNullException"><paramref name="workspace"/> تهی است.</exception>
    public static string Describe(OptionStrategyWorkspace workspace)
    {
        ArgumentNullException.ThrowIfNull(workspace);
        IReadOnlyList<OptionWorkspaceLeg> active = workspace.ActiveLegs;
        if (active.Count == 0)
        {
            return $"{workspace.Underlying} — میز کار خالی";
        }

        // A workspace with a stock position is matched through the stock-hedge recognizer using
        // the stock's side, while a pure-options workspace uses the plain recognizer. Both work
        // from the shapes of the active legs.
        OptionStrategyDefinition? definition = workspace.Stock is { Side: var stockSide }
            ? OptionStrategyRecognizer.RecognizeStockHedge(
                stockSide, active.Select(l => l.Shape))
            : OptionStrategyRecognizer.RecognizeDefinition(
                active.Select(l => l.Shape));
        // Strikes are deduplicated and sorted before formatting. For example, two legs at 100 and
        // one at 110 render as "100/110".
        IEnumerable<string> strikes = active.Select(l => l.Strike).Distinct()
            .OrderBy(s => s).Select(OptionSymbol.FormatStrike);
        // Three layouts are possible: a recognised strategy name, a custom structure that includes
        // stock, or a custom options-only structure. The last two show the active leg count.
        return definition != null
            ? $"{workspace.Underlying} — {definition.PersianName} · {string.Join("/", strikes)}"
            : workspace.Stock != null
                ? $"{workspace.Underlying} — ساختار سفارشی با سهم ({active.Count} پای آپشن) · {string.Join("/", strikes)}"
                : $"{workspace.Underlying} — ساختار سفارشی ({active.Count} پای) · {string.Join("/", strikes)}";
    }

    /// <summary>
    /// یک پای لینک را می‌خواند: با نماد معتبر از شش فیلد اول؛ با نماد ناشناخته و دوازده فیلد از بلوک متعارف.
    /// </summary>
    private static bool TryDecodeLeg(string legText, int index, string underlying, out OptionWorkspaceLeg? leg, out string? error)
    {
        leg = null;
        error = null;
        if (legText.Length == 0)
        {
            error = $"پای شمارهٔ {index + 1} خالی است (؛ اضافه در انتها؟).";
            return false;
        }

        // A leg must have either six fields, or twelve fields carrying the canonical block in
        // fields six through eleven.
        string[] fields = legText.Split(',');
        if (fields.Length != 6 && fields.Length != 12)
        {
            error = $"پای شمارهٔ {index + 1} باید ۶ فیلد داشته باشد، {fields.Length} فیلد دارد.";
            return false;
        }

        // A symbol that reads successfully always wins. In that case, fields six through eleven of
        // a twelve-field leg are not used.
        if (!OptionAnalysisSymbol.TryRead(fields[0], underlying, out OptionSymbol? symbol) || symbol == null)
        {
            // TryDecodeCanonicalLeg sets its own error message when it fails; that message is what
            // the caller receives.
            if (fields.Length == 12
                && TryDecodeCanonicalLeg(fields, index, out OptionWorkspaceLeg? canonicalLeg, out error))
            {
                leg = canonicalLeg;
                return true;
            }

            if (fields.Length == 6)
            {
                error = $"نماد پای شمارهٔ {index + 1} نامعتبر است: «{fields[0]}».";
            }

            return false;
        }

        // The side code is case-sensitive: only uppercase B and S are accepted, matching what
        // Encode writes.
        OrderSide? side = fields[1] switch
        {
            "B" => OrderSide.Buy,
            "S" => OrderSide.Sell,
            _ => null
        };
        if (side == null)
        {
            error = $"سمت پای شمارهٔ {index + 1} باید B یا S باشد، «{fields[1]}» است.";
            return false;
        }

        // Quantity must be greater than zero, while market premium only needs to be non-negative.
        if (!TryParseNumberField(fields[2], "حجم", index, mustBePositive: true, out decimal quantity, out error))
        {
            return false;
        }

        if (!TryParseNumberField(fields[4], "پریمیوم بازار", index, mustBePositive: false, out decimal premium, out error))
        {
            return false;
        }

        // An empty entry-price field means no custom entry. A non-empty one must be strictly
        // positive, so an explicit 0 is rejected rather than treated as empty.
        decimal entryPrice = 0m;
        if (fields[3].Length > 0
            && !TryParseNumberField(fields[3], "قیمت ورود دستی", index, mustBePositive: true, out entryPrice, out error))
        {
            return false;
        }

        // The excluded flag must be exactly "0" or "1", with no surrounding whitespace.
        if (fields[5] is not ("0" or "1"))
        {
            error = $"پرچم خارج\u200Cشدگی پای شمارهٔ {index + 1} باید 0 یا 1 باشد، «{fields[5]}» است.";
            return false;
        }

        // The link carries no other leg data, so every numeric argument after the entry price is
        // zero, the fee rate is null and the underlying label is the link's header.
        leg = OptionWorkspaceLeg.Create(
            symbol.Raw,
            side.Value,
            quantity,
            premium,
            entryPrice > 0m ? entryPrice : null,
            0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m,
            null,
            underlying) with
        {
            Excluded = fields[5] == "1"
        };
        return true;
    }

    private static bool TryDecodeCanonicalLeg(
        string[] fields,
        int index,
        out OptionWorkspaceLeg? leg,
        out string? error)
    {
        leg = null;
        error = null;
        string underlying = fields[6].Trim().ToUpperInvariant();
        // The canonical block requires a non-empty underlying, an expiry in yyyy-MM-dd format, a
        // positive strike, C or P as the type, a non-empty settle coin and a positive market
        // price. Any single failure produces one shared error message.
        if (underlying.Length == 0
            || !DateOnly.TryParseExact(
                    fields[7],
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateOnly expiry)
            || !decimal.TryParse(
                    fields[8],
                    NumberStyles.Number,
                    CultureInfo.InvariantCulture,
                    out decimal strike)
            || strike <= 0
            || fields[9].Trim().ToUpperInvariant() is not ("C" or "P")
            || fields[10].Trim().ToUpperInvariant().Length == 0
            || !decimal.TryParse(
                    fields[11],
                    NumberStyles.Number,
                    CultureInfo.InvariantCulture,
                    out decimal canonicalMarketPrice)
            || canonicalMarketPrice <= 0)
        {
            error = $"بلوک متعارف پای شمارهٔ {index + 1} نامعتبر است.";
            return false;
        }

        OrderSide? side = fields[1] switch
        {
            "B" => OrderSide.Buy,
            "S" => OrderSide.Sell,
            _ => null
        };
        if (side == null)
        {
            error = $"سمت پای شمارهٔ {index + 1} باید B یا S باشد، «{fields[1]}» است.";
            return false;
        }

        if (!TryParseNumberField(
                    fields[2],
                    "حجم",
                    index,
                    mustBePositive: true,
                    out decimal quantity,
                    out error)
            || !TryParseNumberField(
                    fields[4],
                    "پریمیوم بازار",
                    index,
                    mustBePositive: false,
                    out decimal premium,
                    out error))
        {
            return false;
        }

        decimal entryPrice = 0m;
        if (fields[3].Length > 0
            && !TryParseNumberField(
                    fields[3],
                    "قیمت ورود دستی",
                    index,
                    mustBePositive: true,
                    out entryPrice,
                    out error))
        {
            return false;
        }

        if (fields[5] is not ("0" or "1"))
        {
            error = $"پرچم خارج\u200Cشدگی پای شمارهٔ {index + 1} باید 0 یا 1 باشد، «{fields[5]}» است.";
            return false;
        }

        // A canonical leg is built directly from its fields, with the raw unresolved symbol text
        // kept as-is. Underlying, type and settle coin are uppercased, so they compare
        // consistently with the header in TryDecode.
        leg = new OptionWorkspaceLeg
        {
            Symbol = fields[0],
            Side = side.Value,
            Quantity = quantity,
            CustomEntryPrice = entryPrice > 0m ? entryPrice : null,
            MarketPremium = premium,
            Excluded = fields[5] == "1",
            Underlying = underlying,
            Expiry = expiry,
            Strike = strike,
            Type = fields[9].Trim().ToUpperInvariant() == "C"
                ? OptionType.Call
                : OptionType.Put,
            SettleCoin = fields[10].Trim().ToUpperInvariant()
        };
        return true;
    }

    /// <summary>
    /// عدد فیلد پا با <c>NumberStyles.Number</c> و فرهنگ ثابت؛ باید نامنفی باشد و با
    /// <c>mustBePositive</c> بزرگ‌تر از صفر.
    /// </summary>
    private static bool TryParseNumberField(
        string text,
        string fieldName,
        int legIndex,
        bool mustBePositive,
        out decimal value,
        out string? error)
    {
        // NumberStyles.Number allows a leading sign and surrounding whitespace, so the range
        // checks that follow are what reject negatives, and reject zero when mustBePositive is
        // set.
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value)
            && value >= 0m
            && (!mustBePositive || value > 0m))
        {
            error = null;
            return true;
        }

        string requiredRange = mustBePositive ? "عددی بزرگ\u200Cتر از صفر" : "عددی نامنفی";
        error = $"{fieldName} در پای شمارهٔ {legIndex + 1} باید {requiredRange} باشد، «{text}» است.";
        return false;
    }
}
