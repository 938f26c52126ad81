/*
 * Names the two sides an order can take, buy or sell.
 */
namespace BELVEMEX.AI.Enterprise.Library.Enums;

public enum OrderSide
{
    Buy,
    Sell
}
