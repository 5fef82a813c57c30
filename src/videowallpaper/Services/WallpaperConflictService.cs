using System.Diagnostics;

namespace VideoWallpaper.Services;

/// <summary>
/// Erkennt andere Live-Wallpaper-Programme, die die Desktop-Ebene (WorkerW) belegen,
/// und beendet sie auf Wunsch des Nutzers.
/// </summary>
public static class WallpaperConflictService
{
    // Lively Wallpaper, Wallpaper Engine, Wallpaper Animator
    private static readonly string[] ProcessNames =
    [
        "Lively", "livelywpf", "wallpaper32", "wallpaper64", "WallpaperAnimator",
    ];

    public static IReadOnlyList<Process> FindBlockingProcesses()
    {
        return ProcessNames.SelectMany(Process.GetProcessesByName).ToList();
    }

    public static async Task TerminateAsync(IReadOnlyList<Process> processes)
    {
        foreach (var process in processes)
        {
            try
            {
                process.Kill(entireProcessTree: true);
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await process.WaitForExitAsync(timeout.Token);
            }
            catch
            {
                // Schon beendet oder nicht beendbar — das Anwenden wird trotzdem versucht.
            }
        }
    }
}
