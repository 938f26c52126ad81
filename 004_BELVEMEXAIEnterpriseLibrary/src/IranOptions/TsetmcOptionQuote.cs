namespace BELVEMEX.AI.Enterprise.Library.IranOptions;

/// <summary>One side (call or put) of a market-watch row: its book top and the day's trading, in rials.</summary>
public sealed record TsetmcOptionQuote
{
    public required bool IsCall { get; init; }
    /// <summary>The contract's TSETMC instrument code (digits), the key of its history and book routes.</summary>
    public string InsCode { get; init; } = "";
    /// <summary>The contract's ticker; blank when the row carries none.</summary>
    public string Ticker { get; init; } = "";
    public decimal BestBid { get; init; }
    public decimal BestBidQuantity { get; init; }
    public decimal BestAsk { get; init; }
    public decimal BestAskQuantity { get; init; }
    public decimal LastPrice { get; init; }
    public decimal ClosingPrice { get; init; }
    public decimal YesterdayPrice { get; init; }
    public decimal Volume { get; init; }
    public decimal TradeCount { get; init; }
    public decimal OpenInterest { get; init; }

    /// <summary>Mid of the book; null unless both sides are quoted.</summary>
    public decimal? Mid => BestBid > 0m && BestAsk > 0m ? (BestBid + BestAsk) / 2m : null;
}
