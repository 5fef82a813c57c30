using System.Net.Http;
using System.Text.Json;
using VideoWallpaper.Models;

namespace VideoWallpaper.Services;

public class UpdateCheckService
{
    private readonly HttpClient _httpClient = new();
    private const string VersionUrl = "https://www.wallpaper-host.example/wallpaper/version.json";

    /// <summary>
    /// Liefert die neuesten Update-Infos, oder null wenn kein Update vorhanden ist
    /// (oder die Prüfung nicht erreichbar ist — das soll nie die App blockieren).
    /// </summary>
    public async Task<UpdateInfo?> CheckAsync()
    {
        try
        {
            var json = await _httpClient.GetStringAsync(VersionUrl);
            // Any network or JSON failure ends up in the catch and is reported as "no update".
            var info = JsonSerializer.Deserialize<UpdateInfo?>(json);
            if (info == null || string.IsNullOrWhiteSpace(info.Version)) return null;

            // A missing assembly version counts as 0.0.0, so any parseable remote version is
            // treated as newer.
            var current = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new(0, 0, 0);
            if (!Version.TryParse(info.Version, out var latest)) return null;

            // Versions are compared component by component, so 1.10 is newer than 1.9.
            return latest > current ? info : null;
        }
        catch
        {
            return null;
        }
    }
}
