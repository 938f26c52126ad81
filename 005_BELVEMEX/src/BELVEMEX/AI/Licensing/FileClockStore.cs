namespace BELVEMEX.AI.Licensing;

/// <summary>
/// A tamper-evident time record kept in a file. Anyone can find and copy this file - that is the
/// point: a deleted or rolled-back copy is recognised because it is older than the one the server
/// and the other stores agree on.
/// </summary>
public sealed class FileClockStore : IClockStore
{
   private readonly string _path;
   private const int MaxLength = 4 * 1024;

   public FileClockStore(string path) => _path = path;

   /// <summary>
   /// A missing file reads as null. A file over the size cap reads as an empty array, which is
   /// never a valid record, so it is handled like a corrupted one.
   /// </summary>
   public byte[]? Read()
   {
      var info = new FileInfo(_path);
      if (!info.Exists)
         return null;

      // A genuine record is a few hundred bytes at most. A file that claims otherwise is junk.
      return info.Length <= MaxLength ? File.ReadAllBytes(_path) : [];
   }

   public void Write(byte[] record)
   {
      // The path is made absolute first, so a bare file name still yields a directory to create
      // rather than a null.
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);

      // Write-then-rename: a crash or a power cut must never leave a half-written record, because
      // a record that fails to verify is treated as a rollback - which would lock a real customer
      // out of working software over a power cut. Either the old record or the new one survives.
      var temp = _path + ".new";
      // The temporary name is fixed, so a leftover from an interrupted write is overwritten by the
      // next one.
      File.WriteAllBytes(temp, record);
      File.Move(temp, _path, overwrite: true);
   }
}
