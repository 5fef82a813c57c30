using System.Text;
using VideoWallpaper.Services;

namespace VideoWallpaper.Tests;

public class CatalogAndCacheTests
{
    [Fact]
    public async Task Catalog_ReturnsItsEntries_AndThrowsOnErrorStatus()
    {
        const string catalog = """
            [
              { "title": "Strand", "videoUrl": "https://example.test/strand.mp4", "thumbnailUrl": "https://example.test/strand.jpg" },
              { "Title": "Wald", "VideoUrl": "https://example.test/wald.webm" }
            ]
            """;
        using var server = new LocalServer(new() { ["/videos.json"] = Encoding.UTF8.GetBytes(catalog) });

        var videos = await new VideoCatalogService(server.BaseUrl + "/videos.json").GetVideosAsync();

        Assert.Equal(2, videos.Count);
        Assert.Equal(("Strand", "https://example.test/strand.mp4", "https://example.test/strand.jpg"),
            (videos[0].Title, videos[0].VideoUrl, videos[0].ThumbnailUrl));
        Assert.Equal(("Wald", "https://example.test/wald.webm", ""),
            (videos[1].Title, videos[1].VideoUrl, videos[1].ThumbnailUrl));
        Assert.All(videos, v => Assert.False(v.IsLocal));

        await Assert.ThrowsAsync<HttpRequestException>(
            () => new VideoCatalogService(server.BaseUrl + "/fehlt.json").GetVideosAsync());
    }

    [Fact]
    public async Task VideoCache_DownloadsOnce_AndReturnsTheCachedFileLater()
    {
        using var appData = new TempAppData();
        var video = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7)).ToArray();
        using var server = new LocalServer(new() { ["/clips/meer.mp4"] = video });
        var cache = new VideoCacheService();

        var first = await cache.GetLocalPathAsync(server.BaseUrl + "/clips/meer.mp4");
        var second = await cache.GetLocalPathAsync(server.BaseUrl + "/clips/meer.mp4");

        Assert.Equal(video, File.ReadAllBytes(first));
        Assert.EndsWith(".mp4", first);
        Assert.StartsWith(appData.Root, first);
        Assert.Equal(first, second);
        Assert.Equal(1, server.Requests);
    }

    [Fact]
    public async Task Thumbnail_IsNotCachedBefore_AndCachedAfterFetching()
    {
        using var appData = new TempAppData();
        var image = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
        using var server = new LocalServer(new() { ["/strand.jpg"] = image });
        var thumbnails = new ThumbnailCacheService();
        var url = server.BaseUrl + "/strand.jpg";

        Assert.Null(thumbnails.TryGetCachedPath(url));
        var fetched = await thumbnails.GetLocalPathAsync(url);

        Assert.Equal(fetched, thumbnails.TryGetCachedPath(url));
        Assert.Equal(image, File.ReadAllBytes(fetched));
    }
}
