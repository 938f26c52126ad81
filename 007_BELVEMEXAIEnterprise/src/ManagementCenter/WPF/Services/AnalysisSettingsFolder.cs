namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Services;

/// <summary>
/// Which folder below <c>%LOCALAPPDATA%</c> the settings are read from and written to.
///
/// The main application and every module share <see cref="MainApp"/> unless a module
/// picks its own folder through <see cref="Use"/>.
/// </summary>
public static class AnalysisSettingsFolder
{
    /// <summary>
    /// The settings folder of the main application; it is also the default.
    /// </summary>
    public const string MainApp = "BELVEMEX.AI.Enterprise";

    /// <summary>
    /// This starts equal to MainApp, so every reader gets the shared folder until Use is called.
    /// </summary>
    private static string _name = "BELVEMEX.AI.Enterprise";

    /// <summary>
    /// Volatile read and write let another thread see a change made by Use without a lock; the last
    /// write wins.
    /// </summary>
    public static string Name => System.Threading.Volatile.Read(ref _name);

    /// <summary>
    /// Points the settings below <c>%LOCALAPPDATA%</c> at <paramref name="folderName"/> for the
    /// rest of this process.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="folderName"/> is empty or is not a valid file name.
    /// </exception>
    public static void Use(string folderName)
    {
        // This rejects separators and other invalid file-name characters, so the name stays one
        // folder directly below the local application data folder and cannot be a nested path.
        if (string.IsNullOrWhiteSpace(folderName) ||
            folderName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException(
                "the settings folder is a single folder name", nameof(folderName));
        }

        System.Threading.Volatile.Write(ref _name, folderName);
    }

    /// <summary>
    /// <paramref name="fileName"/> below <c>%LOCALAPPDATA%</c>, inside the current
    /// <see cref="Name">settings folder</see>.
    /// </summary>
    public static string PathOf(string fileName) => PathOf(Name, fileName);

    /// <summary>
    /// <paramref name="fileName"/> below <c>%LOCALAPPDATA%</c>, inside
    /// <paramref name="folderName"/>.
    /// </summary>
    public static string PathOf(string folderName, string fileName)
        => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            folderName,
            fileName);
}
