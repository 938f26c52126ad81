using System;
using System.Collections.Generic;

namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>یک دارایی پایه که دست‌کم یک قرارداد دارد، همراه تعداد جفت‌ها، سررسیدها و قیمتش.</summary>
public sealed record TsetmcUnderlying(
    string InsCode,
    string Name,
    int PairCount,
    IReadOnlyList<DateOnly> Expiries,
    decimal LastPrice);
