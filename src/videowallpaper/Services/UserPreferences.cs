using System.IO;
using System.Text.Json;

namespace VideoWallpaper.Services;

/// <summary>
/// Pro Monitor merken, welches Video zuletzt als Wallpaper gesetzt wurde
/// (gilt sowohl für Cloud- als auch für lokale Videos).
/// </summary>
public class MonitorVideoPreference
{
    public bool IsLocal { get; set; }
    /// <summary>Je nach IsLocal ein Dateipfad oder eine Remote-URL.</summary>
    public string VideoUrl { get; set; } = string.Empty;
    public string VideoTitle { get; set; } = string.Empty;
}

public class UserPreferences
{
    /// <summary>
    /// Recomputed on every access. Because it is static, it is never written into the JSON.
    /// </summary>
    private static string PathOnDisk => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VideoWallpaper", "preferences.json");

    /// <summary>Pro Monitor das zuletzt gesetzte Video (Cloud: URL, lokal: Dateipfad)</summary>
    public Dictionary<string, MonitorVideoPreference> MonitorVideos { get; set; } = new();

    public string? MonitorDeviceName { get; set; }

    /// <summary>Beim Windows-Start automatisch starten (Run-Eintrag in der Registry).</summary>
    public bool AutoStartWithWindows { get; set; }

    /// <summary>Letzte(n) Wallpaper direkt beim Start wiederherstellen (meist sinnvoll mit Autostart).</summary>
    public bool ApplyLastVideoOnStart { get; set; }

    /// <summary>Minimiert starten, wenn der Start von Windows (Autostart) kommt, statt das Fenster zu zeigen.</summary>
    public bool StartMinimizedOnAutostart { get; set; } = true;

    /// <summary>Neue Version automatisch installieren, sobald verfügbar.</summary>
    public bool AutoInstallUpdates { get; set; }

    public static UserPreferences Load()
    {
        try
        {
            if (File.Exists(PathOnDisk))
            {
                var loaded = JsonSerializer.Deserialize<UserPreferences>(File.ReadAllText(PathOnDisk));
                if (loaded != null)
                {
                    // A JSON value "MonitorVideos": null would leave the dictionary null.
                    // Replacing it lets callers index it without null checks.
                    loaded.MonitorVideos ??= new();
                    return loaded;
                }
            }
        }
        catch { }
        // A missing or unreadable file yields defaults. Note that StartMinimizedOnAutostart
        // defaults to true.
        return new UserPreferences();
    }

    public void Save()
    {
        // Save errors are swallowed. Changes then exist only in memory for the current session.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOnDisk)!);
            var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(PathOnDisk, json);
        }
        catch { }
    }
}
