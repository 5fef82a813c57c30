using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace VideoWallpaper.Services;

/// <summary>
/// Lädt Katalog-Videos einmalig in den App-Datenordner herunter, damit LibVLC
/// eine lokale Datei abspielt und ein erneutes Anwenden nichts mehr lädt.
/// </summary>
public class VideoCacheService
{
    private readonly HttpClient _httpClient = new();
    private readonly string _cacheDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VideoWallpaper", "videos");

    public async Task<string> GetLocalPathAsync(string videoUrl)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(videoUrl)));
        var localPath = Path.Combine(_cacheDir, hash + Path.GetExtension(new Uri(videoUrl).AbsolutePath));
        if (File.Exists(localPath))
        {
            return localPath;
        }

        Directory.CreateDirectory(_cacheDir);
        // wie bei den Thumbnails: erst .part, dann umbenennen — ein Abbruch hinterlässt kein halbes Video
        var tempPath = localPath + ".part";
        await using (var stream = await _httpClient.GetStreamAsync(videoUrl))
        await using (var file = File.Create(tempPath))
        {
            await stream.CopyToAsync(file);
        }
        File.Move(tempPath, localPath, overwrite: true);
        return localPath;
    }
}
