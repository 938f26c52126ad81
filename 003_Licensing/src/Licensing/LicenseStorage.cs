using System;
using System.IO;
using BELVEMEX.AI.Licensing;

namespace BELVEMEX.AI.Lens.Activation;

/// <summary>Keeps the pasted licence in a text file under the product's local data folder.</summary>
internal sealed class LensLicenseStore
{
    /// <summary>
    /// The folder is created only on write, so reads work before anything has been saved.
    /// </summary>
    private string _folder;

    public const string FileName = "license.txt";

    public LensLicenseStore(string folder)
    {
        _folder = folder;
    }

    /// <summary>
    /// Each product keeps its licence under its own folder in local app data. With no product
    /// given, Lens is used.
    /// </summary>
    public static LensLicenseStore ForProduct(LicenseProduct? product = null) =>
        new(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            (product ?? LicenseProduct.Lens).DataFolder));

    public string FilePath => Path.Combine(_folder, FileName);

    /// <summary>The stored licence, or null when there is none or it cannot be read.</summary>
    public string? Read()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return null;
            }

            // Surrounding whitespace is dropped, and a blank file reads as no licence.
            string text = File.ReadAllText(FilePath).Trim();
            return text.Length > 0 ? text : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public void Save(string text)
    {
        Directory.CreateDirectory(_folder);
        // Overwrites any earlier licence. Text is trimmed the same way as on read, so saving and
        // reading back gives the same text.
        File.WriteAllText(FilePath, text.Trim());
    }
}
