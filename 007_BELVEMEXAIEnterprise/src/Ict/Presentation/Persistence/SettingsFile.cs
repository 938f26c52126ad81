using System.Text.Json;

namespace BELVEMEX.AI.Enterprise.Ict.Presentation.Persistence;

/// <summary>
/// Reads and writes one settings object as a JSON file. A missing or unreadable file reads as null;
/// a failed write returns false.
/// </summary>
public static class SettingsFile
{
    private static readonly JsonSerializerOptions Default = new() { WriteIndented = true };

    public static T? Read<T>(string path)
    {
        try { return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Default) : default; }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or NotSupportedException) { return default; }
    }

    public static bool Write<T>(string path, T value, JsonSerializerOptions? options = null)
    {
        try
        {
            var text = JsonSerializer.Serialize(value, options ?? Default);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            // Written beside the file first, so a crash mid-write leaves the old file intact.
            var temp = $"{path}.{Guid.NewGuid():N}.tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException) { return false; }
    }

    public static Task<bool> WriteAsync<T>(string path, T value) => Task.Run(() => Write(path, value));
}
