/*
 * The trader's objective for the radar: income, capital gain or hedging.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum RadarGoal
{
    Income,
    CapitalGain,
    Hedging
}
