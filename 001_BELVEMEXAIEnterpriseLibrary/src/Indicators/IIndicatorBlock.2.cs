using BELVEMEX.AI.Enterprise.Library.Models;

namespace BELVEMEX.AI.Enterprise.Library.Indicators;

/// <summary>
/// Base interface for all indicator blocks.
/// </summary>
public interface IIndicatorBlock
{
    /// <summary>Unique identifier for this indicator (e.g., "RSI", "MacdSignal").</summary>
    string Key { get; }

    /// <summary>Display name for the indicator UI.</summary>
    string DisplayName { get; }

    /// <summary>Category for organization (e.g., "Oscillator", "Moving Average").</summary>
    string Category { get; }

    /// <summary>
    /// Evaluates the indicator against the provided candle data.
    /// Returns indicator-specific values and entry conditions.
    /// </summary>
    IndicatorResult Evaluate(
        IReadOnlyList<CandleDto> candles,
        Dictionary<string, object>? parameters = null);
}
