namespace Licensing;
public interface IRecordStore
{
    /// <summary>
    /// Returns the stored record bytes.
    /// </summary>
    byte[] ReadRecord();
    /// <summary>
    /// Receives the full record bytes to store.
    /// </summary>
    void WriteRecord(byte[] record);
}
