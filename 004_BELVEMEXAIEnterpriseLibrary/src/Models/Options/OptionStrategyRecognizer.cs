using BELVEMEX.AI.Enterprise.Library.Enums;

namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

/// <summary>شکل یک پای اختیار معامله، بدون نماد و قیمت.</summary>
public readonly record struct OptionLegShape(OrderSide Side, OptionType Type, decimal Strike, DateOnly Expiry, decimal Quantity);

/// <summary>شناسایی ساختار از روی پاهای آزاد.</summary>
public static class OptionStrategyRecognizer
{
    public static OptionStrategyKind? Recognize(IEnumerable<OptionLegShape> legs)
    {
        // Legs are compared only by relative order and quantity ratio, so any strikes and expiries
        // with the same pattern match.
        var signature = SignatureOf(legs);
        if (signature is null) return null;
        // The first catalog entry with the same signature wins.
        foreach (var def in OptionStrategyCatalog.All)
            if (def.LegCount == signature.Count &&
                SignatureOf(def).SequenceEqual(signature))
                return def.Kind;
        return null;
    }

    /// <summary>تعریف کاتالوگیِ ساختار شناسایی‌شده را برمی‌گرداند.</summary>
    public static OptionStrategyDefinition RecognizeDefinition(IEnumerable<OptionLegShape> legs)
    {
        if (Recognize(legs) is not { } kind) return null;
        return OptionStrategyCatalog.Find(kind);
    }

    /// <summary>تشخیص ساختار محافظت سهم و شبه سهم از پاهای شکل‌یاب‌شده.</summary>
    public static OptionStrategyDefinition RecognizeStockHedge(OrderSide stockSide, IEnumerable<OptionLegShape> legs)
    {
        var signature = SignatureOf(legs);
        if (signature is null) return null;
        // Only LabExtras entries that have a stock leg on the same side are searched.
        return OptionStrategyCatalog.LabExtras.FirstOrDefault(d =>
            d.Stock is { } stock &&
            stock.Side == stockSide &&
            d.LegCount == signature.Count &&
            SignatureOf(d).SequenceEqual(signature));
    }

    /// <summary>
    /// الگوی عددی ساختار: مقیاس حجم و مقدار استرایک/سررسید را حذف، و پای‌ها را مرتب می‌کند تا
    /// ترتیب چیدن اهمیتی نداشته باشد.
    /// </summary>
    private static List<(int Side, int Type, int StrikeIdx, int ExpiryIdx, int Ratio)> SignatureOf(IEnumerable<OptionLegShape> legs)
    {
        var list = legs?.ToList();
        // A non-positive quantity makes the legs unrecognizable, since ratios would be
        // meaningless.
        if (list is null || list.Count == 0 || list.Any(l => l.Quantity <= 0)) return null;
        var strikes = list.Select(l => l.Strike).Distinct().OrderBy(s => s).ToList();
        var expiries = list.Select(l => l.Expiry).Distinct().OrderBy(e => e).ToList();
        var baseQty = list.Min(l => l.Quantity);
        if (baseQty <= 0) return null;
        var signature = new List<(int, int, int, int, int)>(list.Count);
        foreach (var leg in list)
        {
            // Quantities are scaled by the smallest one, e.g. 2 and 4 give ratios 1 and 2; 1 and
            // 1.5 gives 1.5, which is rejected below.
            var ratio = leg.Quantity / baseQty;
            var rounded = Math.Round(ratio, MidpointRounding.AwayFromZero);
            if (Math.Abs(ratio - rounded) > RatioTolerance) return null;
            // Strike and expiry become ranks among the distinct values, in ascending order, to
            // match the definition's slot numbers.
            signature.Add(((int)leg.Side, (int)leg.Type, strikes.IndexOf(leg.Strike), expiries.IndexOf(leg.Expiry), (int)rounded));
        }
        // Tuples sort field by field, so leg order in the input does not matter.
        signature.Sort();
        return signature;
    }

    private static List<(int, int, int, int, int)> SignatureOf(OptionStrategyDefinition definition)
    {
        var signature = definition.Legs
            .Select(l => (Side: (int)l.Side, Type: (int)l.Type, StrikeIdx: l.StrikeSlot, ExpiryIdx: l.ExpirySlot, Ratio: (int)l.QuantityRatio))
            .ToList();
        signature.Sort();
        return signature;
    }

    // نسبت حجم هر پا به کوچک‌ترین حجم باید با این رواداری عدد صحیح باشد.
    private const decimal RatioTolerance = 0.001m;
}
