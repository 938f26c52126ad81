/*
 * The option's right, call or put, kept separate from the order side.
 */
namespace BELVEMEX.AI.Enterprise.Library.Models;

public enum OptionType
{
    Call,
    Put
}
