/*
 * Immutable records for the market server's answer bodies: an error code and message, a candle
 * list, and instruments with category and tick size.
 */
using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.MarketData.Client;

/// <summary>A non-2xx answer's body.</summary>
public sealed record LensErrorAnswer(string Code, string Message);

public sealed record LensKlineAnswer(IReadOnlyList<CandleDto> Candles);

public sealed record LensInstrumentListAnswer(IReadOnlyList<LensInstrumentAnswer> Instruments);

public sealed record LensInstrumentAnswer(string Symbol, string Category, decimal TickSize);
