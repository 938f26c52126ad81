/*
 * Risk appetite levels for the radar, from conservative to aggressive.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models.Options;

public enum RadarRisk
{
    Conservative,
    Balanced,
    Aggressive
}
