namespace App.OptionPayoff;

/// <summary>موقعیت‌های باز اختیار خرید و فروش در یک قیمت اعمال.</summary>
internal readonly record struct StrikeOpenInterest(decimal Strike, decimal? CallOpenInterest, decimal? PutOpenInterest);
