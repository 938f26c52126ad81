namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public sealed partial record OptionFeePolicy
{
    /// <summary>True when the style has both a rate and a cap, so RateFor and CapFor do not throw.</summary>
    public bool HasRateFor(OptionFeeStyle style) => style switch
    {
        OptionFeeStyle.Taker => TakerRate is not null && TakerFeeCap is not null,
        OptionFeeStyle.Maker => MakerRate is not null && MakerFeeCap is not null,
        _ => false
    };

    /// <summary>True when the delivery rate and its cap are both set, so settlement fees can be priced.</summary>
    public bool CanSettle => DeliveryRate is not null && DeliveryFeeCap is not null;
}
