namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>وثیقهٔ یک قرارداد فروش اختیار خرید یا فروش</summary>
public sealed record TsetmcShortMargin(bool IsCall,
                                       decimal I1,
                                       decimal I2,
                                       decimal Base,
                                       decimal ContractValue)
{
    /// <summary>وثیقه به ازای یک قرارداد</summary>
    public decimal PerContract => Base + ContractValue;
}

/// <summary>یک پای موقعیت برای محاسبهٔ وثیقه</summary>
public sealed record TsetmcMarginLeg(string Key,
                                     bool IsCall,
                                     bool IsShort,
                                     decimal Strike,
                                     DateOnly Expiry,
                                     decimal Premium,
                                     decimal Contracts);
