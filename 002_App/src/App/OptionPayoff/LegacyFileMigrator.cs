using System;
using System.IO;
using System.Runtime.InteropServices;

namespace App.OptionPayoff;

/// <summary>
/// Moves files saved under earlier names to the current name.
/// </summary>
internal static partial class LegacyFileMigrator
{
    public static readonly string[] EarlierNames =
        {
        "onepage.cs.txt",
        "OnePage.cs.txt",
    };

    /// <summary>
    /// Renames a writable file with an earlier name to the current name. When the
    /// current file already exists, the earlier one is deleted instead. Read-only
    /// files are left alone.
    /// </summary>
    public static void MigrateEarlierNames(string directory, string currentName)
    {
        try
        {
            string current = Path.Combine(directory, currentName);
            foreach (string earlier in EarlierNames)
            {
                string path = Path.Combine(directory, earlier);
                // Missing or read-only earlier files are skipped, and the loop goes on to the next
                // name.
                if (!File.Exists(path) || !IsWritable(path))
                {
                    continue;
                }
                // With two earlier names, the first one found becomes the current file and any
                // later one is then deleted.
                if (File.Exists(current))
                {
                    // Never rename over the current file; remove the superseded one.
                    File.Delete(path);
                }
                else
                {
                    File.Move(path, current);
                }
            }
        }
        // Best effort: a file that cannot be inspected or moved is left where it is.
        catch (Exception exception) when (exception is IOException
            or UnauthorizedAccessException or COMException)
        {
        }
    }

    private static bool IsWritable(string path) => !File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly);
}
