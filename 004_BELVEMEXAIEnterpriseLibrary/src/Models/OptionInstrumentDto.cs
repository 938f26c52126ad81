using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using BELVEMEX.AI.Enterprise.Library.Models.Options;

namespace BELVEMEX.AI.Enterprise.Library.Models;

/// <summary>Option instrument from the Bybit instruments-info endpoint, with the
/// fields a caller needs to price, size and schedule orders against it. Tick and
/// quantity steps are exposed as decimals because strings almost always go through
/// rounding before they reach an order.</summary>
public sealed record OptionInstrumentDto
{
    public required string Symbol
    {
        get => _symbol;
        init
        {
            _symbol = value;
            _cache = new ParseCache();
        }
    }

    private readonly string _symbol = "";

    /// <summary>Bybit's literal: "Call" or "Put".</summary>
    public string OptionsType { get; init; } = "";

    public string BaseCoin { get; init; } = "";
    public string SettleCoin { get; init; } = "";

    /// <summary>"Trading", or a non-trading state such as "Settling".</summary>
    public string Status { get; init; } = "";

    public DateTime DeliveryTimeUtc { get; init; }

    public decimal TickSize { get; init; }
    public decimal QtyStep { get; init; }
    public decimal MinOrderQty { get; init; }
    public decimal MaxOrderQty { get; init; }

    /// <summary>Fraction of the settlement price charged at expiry, handed back as a
    /// margin credit on winners. Optional because Bybit does not always supply it.</summary>
    [JsonPropertyName("deliveryFeeRate")]
    public decimal? DeliveryFeeRate { get; init; }

    /// <summary>
    /// Typed shape of <see cref="Symbol"/>, parsed on first read rather than at
    /// decode time: BTCUSDT's USDT-settled perpetual rows decode into this same
    /// instrument type and would otherwise be rejected for not matching the
    /// BTC-25SEP26-90000-C-USDT shape. Null exactly when the symbol is not an
    /// option (a perpetual, spot or linear row).
    /// </summary>
    public OptionSymbol? Parsed
    {
        get
        {
            // Caches failures too: a non-option symbol parses once and then keeps returning null
            // without retrying. The flag pair is not synchronised, so concurrent first reads may
            // each parse, with equal results.
            if (_cache.ParseAttempted) return _cache.Parsed;
            _cache.Parsed = OptionSymbol.TryParse(Symbol, out var parsed) ? parsed : null;
            _cache.ParseAttempted = true;
            return _cache.Parsed;
        }
    }

    /// <summary>
    /// Number of base coin one contract represents, read from
    /// <c>lotSizeFilter.sizeStep</c> on instruments-info. Null on BTC and ETH
    /// USDT-margined options, which Bybit does not attach a size step to —
    /// treat null as the 1.0 base-coin convention those instruments observe.
    /// </summary>
    public decimal? ContractSize { get; init; }

    /// <summary>
    /// Owning-strategy marker recognised by the UI and autonomous paths —
    /// <see cref="AutonomousActivityDto.SourceTag"/> in the options-shortcut format —
    /// so a single-leg order is claimed by the same rows that consume its
    /// structured counterpart.
    /// </summary>
    public string? DisplayName { get; init; }

    /// <summary>
    /// The strategy inputs to analyse this instrument with, independent of the
    /// venue's own validity rules. The exchange refuses settlement-day quotes,
    /// but the prior day's book is still a legitimate, deliberate thing to
    /// analyse — Black-Scholes takes any time to expiry as two ordinary inputs,
    /// and nothing about the pricing depends on the venue being willing to
    /// serve the quote.
    ///
    /// Deliberately a distinct property rather than a mutation of
    /// <see cref="Parsed"/>. That property is the one the venue's read-back
    /// expiry check relies on, and consumers treat it as the parse of the
    /// symbol as the exchange wrote it.
    ///
    /// Falls back from <see cref="Parsed"/> to
    /// <see cref="OptionAnalysisSymbol.ReadVenueOnly"/>, a report-only read of
    /// the symbol's own shape — so a symbol the parser cannot place still gets
    /// a read, and anything unreadable still returns null rather than a stand-in.
    /// </summary>
    [JsonIgnore]
    public OptionSymbol? AnalysisSymbol
    {
        get
        {
            if (_cache.AnalysisAttempted) return _cache.Analysis;
            // Exchange parse wins; the venue-only read is tried only when it yields null.
            _cache.Analysis = Parsed
                ?? OptionAnalysisSymbol.ReadVenueOnly(Symbol, BaseCoin);
            // Set after the value is stored, so a throw from either read leaves nothing cached and
            // the next read tries again.
            _cache.AnalysisAttempted = true;
            return _cache.Analysis;
        }
    }

    private readonly ParseCache _cache = new();

    private sealed class ParseCache
    {
        public OptionSymbol? Parsed;
        public bool ParseAttempted;
        public OptionSymbol? Analysis;
        public bool AnalysisAttempted;

        // Cached reads derive from the symbol, so they take no part in record equality.
        public override bool Equals(object? obj) => obj is ParseCache;
        public override int GetHashCode() => 0;
    }

    /// <summary>Whether the instrument is currently accepting orders.</summary>
    public bool IsTradable =>
        string.Equals(Status, "Trading", StringComparison.OrdinalIgnoreCase);

    /// <summary>Decimal places implied by a step size, e.g. 0.0001 → 4.</summary>
    internal static int DecimalsOf(decimal step)
    {
        // Zero or negative steps report zero decimals instead of a scale taken from a meaningless
        // step.
        if (step <= 0) return 0;
        var bits = decimal.GetBits(step);
        // Bits 16 to 23 of the fourth element hold the decimal scale, so trailing zeros count:
        // 0.0100m gives 4, while 0.01m gives 2.
        return (bits[3] >> 16) & 0xFF;
    }
}
