using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>Puts the program's shortcut in a folder once per machine.</summary>
/// <remarks>
/// A marker file records that the shortcut was made. Once it exists, a deleted shortcut
/// stays deleted and a shortcut already pointing at the program is left alone; only a
/// shortcut pointing elsewhere is made again.
/// </remarks>
internal static class ShortcutService
{
    /// <summary>
    /// The shortcut's file name, used when the caller gives none.
    /// </summary>
    public const string FileName = "لنز ICT.lnk";
    /// <summary>
    /// The marker holds the program path it was written for, but only its existence is checked.
    /// </summary>
    public const string MarkerName = "shortcut-made.txt";

    /// <remarks>
    /// <c>IShellLinkW.GetPath</c> writes into a buffer the caller supplies and returns nothing
    /// about its length, so the buffer is made big enough for any path.
    /// </remarks>
    private const int MaxPath = 32768;

    /// <summary>Creates the shortcut unless the program lies inside <paramref name="programFolder"/> or it was made before.</summary>
    public static bool TryCreateShortcut(string? program, string target, string markerFolder, string programFolder, string fileName = FileName)
    {
        try
        {
            // A program running from inside programFolder gets no shortcut, and neither does an
            // empty path.
            if (string.IsNullOrEmpty(program) || Inside(program, programFolder))
            {
                return false;
            }

            string file = Path.Combine(target, fileName);
            string marker = Path.Combine(markerFolder, MarkerName);

            // Created already?
            if (File.Exists(marker) && (!File.Exists(file) || string.Equals(ReadShortcutTarget(file), program, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // The shortcut is made before the marker is written. If making it fails, no marker
            // exists and the next run tries again.
            Make(file, program);
            Directory.CreateDirectory(markerFolder);
            File.WriteAllText(marker, program);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or COMException)
        {
            return false;
        }
    }

    /// <summary>
    /// What the shortcut points at: <c>IShellLinkW</c> + <c>IPersistFile</c>. The stock
    /// COM pair.
    /// </summary>
    internal static string ReadShortcutTarget(string shortcut)
    {
        // The Load mode is 0, and GetPath is called with flags 0 and no find-data buffer.
        IShellLink link = (IShellLink) new ShellLink();
        ((IPersistFile) link).Load(shortcut, 0);
        StringBuilder path = new(MaxPath);
        link.GetPath(path, path.Capacity, 0, 0);
        return path.ToString();
    }

    private static void Make(string shortcut, string program)
    {
        IShellLink link = (IShellLink) new ShellLink();
        link.SetPath(program);
        // The working directory is the program's folder, so relative paths resolve there when the
        // shortcut is launched.
        link.SetWorkingDirectory(Path.GetDirectoryName(program));
        link.SetIconLocation(program, 0);
        link.SetDescription(Appearance.ProductName);
        ((IPersistFile) link).Save(shortcut, fRemember: true);
    }

    /// <remarks>
    /// Lexical, by design: the wording means "inside the programme's own folder". Equal paths
    /// count as inside.
    /// </remarks>
    private static bool Inside(string file, string directory)
    {
        // The added separator stops a folder matching a sibling with a longer name, such as C:\App
        // against C:\Apps\x.exe.
        string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(directory)) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>CLSID of the shell's own <c>ShellLink</c> object.</summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    [ClassInterface(ClassInterfaceType.None)]
    private class ShellLink;

    /// <summary>
    /// Slots in vtable order, which is the entire contract of a COM interface.
    /// </summary>
    [ComImport]
    [Guid("000214F9-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellLink
    {
        /// <summary>
        /// Slot order must match the native interface. Reordering, adding or removing a member
        /// shifts every later call.
        /// </summary>
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int length, IntPtr data, uint flags);
        void GetIDList(out IntPtr list);
        void SetIDList(IntPtr list);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder text, int length);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string text);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder directory, int length);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string directory);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder args, int length);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string args);
        void GetHotkey(out short key);
        void SetHotkey(short key);
        void GetShowCmd(out int show);
        void SetShowCmd(int show);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int length, out int index);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string file, int index);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string path, uint flags);
        void Resolve(IntPtr window, uint flags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
    }
}
