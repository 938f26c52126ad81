using System;
using BELVEMEX.AI.Enterprise.Library.IranOptions;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>اختیار خرید و فروشِ یک قرارداد، روی یک دارایی پایه.</summary>
public sealed record TsetmcOptionPair
{
    /// <summary>کد ابزار دارایی پایه ـ کلید واقعی؛ نماد را به جای آن به کار نبر.</summary>
    public required string UnderlyingInsCode { get; init; }

    /// <summary>نماد سهم پایه.</summary>
    public required string UnderlyingName { get; init; }

    /// <summary>قیمت اعمال (ریال).</summary>
    public required decimal Strike { get; init; }

    /// <summary>تعداد سهم در هر قرارداد.</summary>
    public required int ContractSize { get; init; }

    /// <summary>تاریخ شروع معاملات قرارداد.</summary>
    public required DateOnly BeginDate { get; init; }

    /// <summary>تاریخ سررسید قرارداد.</summary>
    public required DateOnly ExpiryDate { get; init; }

    /// <summary>تعداد روز مانده، چنان که در داده آمده.</summary>
    public int SourceRemainingDays { get; init; }

    /// <summary>آخرین قیمت سهم پایه.</summary>
    public decimal UnderlyingLastPrice { get; init; }

    /// <summary>قیمت پایانی سهم پایه.</summary>
    public decimal UnderlyingClosingPrice { get; init; }

    /// <summary>قیمت پایانی روز قبل سهم پایه.</summary>
    public decimal UnderlyingYesterdayPrice { get; init; }

    /// <summary>خرید.</summary>
    public required TsetmcOptionQuote Call { get; init; }

    /// <summary>فروش.</summary>
    public required TsetmcOptionQuote Put { get; init; }

    /// <summary>قیمتِ مبنا: آخرین معامله وقتی معامله‌ای هست، وگرنه پایانی.</summary>
    public decimal UnderlyingPrice =>
        UnderlyingLastPrice > 0 ? UnderlyingLastPrice : UnderlyingClosingPrice;

    /// <summary>لحظه سررسیدِ قرارداد، به وقت تهران و به صورت UTC.</summary>
    public DateTime ExpiryUtc => TehranMarketClock.ExpiryUtc(ExpiryDate);

    /// <summary>نمادِ قرارداد خریدِ این جفت در منبع.</summary>
    public string CallSymbol => TsetmcOptionSymbol.Compose(UnderlyingInsCode, ExpiryDate, Strike, isCall: true);

    /// <summary>نمادِ قرارداد فروشِ این جفت در منبع.</summary>
    public string PutSymbol => TsetmcOptionSymbol.Compose(UnderlyingInsCode, ExpiryDate, Strike, isCall: false);
}
