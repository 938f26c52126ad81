/*
 * Write stores one byte record, and Read returns a record or null.
 */
namespace BELVEMEX.AI.Licensing;
public interface IClockStore
{
    byte[]? Read();
    void Write(byte[] record);
}
