using VideoWallpaper.Services;

namespace VideoWallpaper.Tests;

public class LocalDataTests
{
    [Fact]
    public void LocalLibrary_AddsLoadsAndRemoves_AndIgnoresUnknownPaths()
    {
        using var appData = new TempAppData();
        var source = Path.Combine(appData.Root, "Mein Urlaub.mp4");
        File.WriteAllBytes(source, [1, 2, 3]);
        var library = new LocalVideoLibrary();

        library.Add(source);
        var item = Assert.Single(library.Load());
        Assert.Equal("Mein Urlaub", item.Title);
        Assert.True(item.IsLocal);
        Assert.Equal([1, 2, 3], File.ReadAllBytes(item.VideoUrl));

        library.Remove(Path.Combine(appData.Root, "anderes.mp4"));
        Assert.Single(library.Load());
        Assert.True(File.Exists(item.VideoUrl));

        library.Remove(item.VideoUrl);
        Assert.Empty(library.Load());
        Assert.False(File.Exists(item.VideoUrl));
        Assert.True(File.Exists(source));

        var index = Path.Combine(appData.Root, "VideoWallpaper", "local-videos", "index.json");
        File.WriteAllText(index, "[ kaputt");
        Assert.Throws<System.Text.Json.JsonException>(() => library.Add(source));
        Assert.Equal("[ kaputt", File.ReadAllText(index));
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(index)!));
    }

    [Fact]
    public void Preferences_LoadWhatWasSaved_AndDefaultsWhenDamaged()
    {
        using var appData = new TempAppData();
        var saved = UserPreferences.Load();
        saved.MonitorVideos[@"\\.\DISPLAY2"] = new MonitorVideoPreference
        {
            VideoUrl = "https://example.test/strand.mp4",
            VideoTitle = "Strand",
        };
        saved.ApplyLastVideoOnStart = true;
        saved.StartMinimizedOnAutostart = false;
        saved.Save();

        var loaded = UserPreferences.Load();
        var video = loaded.MonitorVideos[@"\\.\DISPLAY2"];
        Assert.Equal(("https://example.test/strand.mp4", "Strand", false), (video.VideoUrl, video.VideoTitle, video.IsLocal));
        Assert.True(loaded.ApplyLastVideoOnStart);
        Assert.False(loaded.StartMinimizedOnAutostart);

        File.WriteAllText(Path.Combine(appData.Root, "VideoWallpaper", "preferences.json"), "{ kaputt");
        var defaults = UserPreferences.Load();
        Assert.Empty(defaults.MonitorVideos);
        Assert.False(defaults.ApplyLastVideoOnStart);
        Assert.True(defaults.StartMinimizedOnAutostart);
    }
}
