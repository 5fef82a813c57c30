/*
 * Caches remote thumbnail images on disk, keyed by the SHA-256 of the URL, so TryGetCachedPath
 * answers without network access and GetLocalPathAsync downloads only on a miss.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace VideoWallpaper.Services;

public class ThumbnailCacheService
{
    private readonly HttpClient _httpClient = new();
    private readonly string _cacheDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VideoWallpaper", "thumbnails");

    public string? TryGetCachedPath(string thumbnailUrl)
    {
        var localPath = GetCachePath(thumbnailUrl);
        return File.Exists(localPath) ? localPath : null;
    }

    public async Task<string> GetLocalPathAsync(string thumbnailUrl)
    {
        var localPath = GetCachePath(thumbnailUrl);
        if (File.Exists(localPath))
        {
            return localPath;
        }

        Directory.CreateDirectory(_cacheDir);
        // zuerst in eine .part-Datei schreiben, damit ein Absturz nicht
        // eine halbe Datei hinterlässt, die beim nächsten Start für gültig gehalten wird
        var tempPath = localPath + ".part";
        // A failed download throws before anything is written, leaving neither the .part file nor
        // the final file.
        var bytes = await _httpClient.GetByteArrayAsync(thumbnailUrl);
        await File.WriteAllBytesAsync(tempPath, bytes);
        // Overwrite lets this move replace a file that another call for the same URL finished
        // first, without an error.
        File.Move(tempPath, localPath, overwrite: true);
        return localPath;
    }

    private string GetCachePath(string url)
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
        // Produces 64 hex characters plus .jpg, whatever image format the server sends.
        return Path.Combine(_cacheDir, hash + ".jpg");
    }
}
