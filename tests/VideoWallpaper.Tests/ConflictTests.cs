using System.Diagnostics;
using VideoWallpaper.Services;

namespace VideoWallpaper.Tests;

public class ConflictTests
{
    [Fact]
    public async Task BlockingWallpaperProgram_IsFound_AndTerminated()
    {
        using var appData = new TempAppData();
        // Eine Kopie von sleep, die wie Wallpaper Engine heißt.
        var fake = Path.Combine(appData.Root, "wallpaper64");
        File.Copy("/bin/sleep", fake);
        using var started = Process.Start(fake, "60");

        var blockers = WallpaperConflictService.FindBlockingProcesses();
        Assert.Contains(blockers, p => p.Id == started.Id);

        await WallpaperConflictService.TerminateAsync(blockers);
        Assert.True(started.WaitForExit(1000));
    }
}
