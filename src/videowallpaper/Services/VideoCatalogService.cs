using System.Net.Http;
using System.Text.Json;
using VideoWallpaper.Models;

namespace VideoWallpaper.Services;

/// <summary>
/// Lädt den Online-Katalog: eine JSON-Liste mit title, videoUrl und thumbnailUrl.
/// </summary>
public class VideoCatalogService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpClient _httpClient = new();
    private readonly string _catalogUrl;

    public VideoCatalogService(string catalogUrl)
    {
        _catalogUrl = catalogUrl;
    }

    /// <summary>Wirft, wenn der Katalog nicht erreichbar ist — der Aufrufer zeigt dann nur die lokale Galerie.</summary>
    public async Task<List<VideoItem>> GetVideosAsync()
    {
        var json = await _httpClient.GetStringAsync(_catalogUrl);
        return JsonSerializer.Deserialize<List<VideoItem>>(json, JsonOptions) ?? new();
    }
}
