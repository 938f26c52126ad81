/*
 * Declares a host contract with paired apply and reset calls for last-candle extreme styles.
 */
namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Views.Appearance;

public interface ILastCandleExtremeStyleHost
{
    void ApplyLastCandleExtremeStyles();
    void ResetLastCandleExtremeStyles();
}
