/*
 * Pairs a model premium with its Greeks; IranOptionLabFigures.Theoretical builds it.
 */
namespace BELVEMEX.AI.Enterprise.Library.IranOptions.Pricing;

public sealed record IranOptionTheoretical(decimal Price, IranOptionGreeks Greeks);
