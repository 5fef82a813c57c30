using System.IO;
using System.Text.Json;

namespace VideoWallpaper.Services;

/// <summary>
/// Einstellungen, die mit der App ausgeliefert werden (appsettings.json neben der exe).
/// </summary>
public class AppSettings
{
    private static string PathOnDisk => Path.Combine(AppContext.BaseDirectory, "appsettings.json");

    /// <summary>Adresse des Online-Katalogs (JSON-Liste der Videos).</summary>
    public string CatalogUrl { get; set; } = "https://www.wallpaper-host.example/wallpaper/videos.json";

    public static AppSettings Load()
    {
        try
        {
            if (File.Exists(PathOnDisk))
            {
                var loaded = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(PathOnDisk));
                if (loaded != null)
                {
                    return loaded;
                }
            }
        }
        catch { }
        return new AppSettings();
    }
}
