/*
 * Polls the foreground window every 1.5 seconds on a DispatcherTimer and decides whether it hides
 * one monitor's desktop, raising CoveredChanged only when that verdict flips. A window counts when
 * it is not minimized, is not the desktop, the taskbar or one of this app's own WPF windows, and
 * covers more than 95 % of either the full monitor or its work area. The owner subscribes to the
 * event and calls Dispose to stop the timer.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;

namespace VideoWallpaper.Services;

/// <summary>
/// Beobachtet, ob ein Vollbildfenster (z. B. ein Spiel) die Sicht auf den Desktop
/// auf dem eigenen Monitor vollständig verdeckt. Dann wird das Video pausiert.
/// </summary>
public sealed class DesktopVisibilityWatcher : IDisposable
{
    private readonly DispatcherTimer _timer;
    private readonly Rectangle _monitorBounds;
    private readonly Rectangle _workArea;
    /// <summary>
    /// Starts as null so the first tick always raises the event, whatever the result.
    /// </summary>
    private bool? _lastCovered;

    public event Action<bool>? CoveredChanged; // true = Desktop verdeckt, pausieren

    public DesktopVisibilityWatcher(Rectangle monitorBounds)
    {
        _monitorBounds = monitorBounds;
        // Matches the monitor by exact bounds; with no match, the work area falls back to the
        // whole monitor.
        var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.Bounds == monitorBounds);
        _workArea = screen?.WorkingArea ?? monitorBounds;

        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
        _timer.Tick += (_, _) => Check();
        _timer.Start();
    }

    private void Check()
    {
        var fg = GetForegroundWindow();
        var covered = false;

        if (fg != nint.Zero && !IsIconic(fg))
        {
            var className = GetClassNameOf(fg);
            // Desktop/Taskleiste/eigene App-Fenster zählen nicht als "Verdeckung"
            var isDesktopShell = className is "WorkerW" or "Progman" or "Shell_TrayWnd"
                || className.StartsWith("HwndWrapper[VideoWallpaper", StringComparison.Ordinal);

            if (!isDesktopShell && GetWindowRect(fg, out var rect))
            {
                var fgRect = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
                // Checking the work area too catches maximized windows that leave the taskbar
                // free: a 1920x1020 window on a 1920x1080 monitor with a 60-pixel taskbar covers
                // only about 0.944 of the monitor but all of the work area.
                covered = Coverage(fgRect, _monitorBounds) > 0.95 || Coverage(fgRect, _workArea) > 0.95;
            }
        }

        if (covered != _lastCovered)
        {
            _lastCovered = covered;
            CoveredChanged?.Invoke(covered);
        }
    }

    private static double Coverage(Rectangle fgRect, Rectangle area)
    {
        var intersection = Rectangle.Intersect(fgRect, area);
        // An empty area yields 0 instead of dividing by zero, and rectangles that do not overlap
        // intersect to an empty rectangle that also gives 0.
        if (area.Width * area.Height == 0) return 0;
        return (double)(intersection.Width * intersection.Height) / (area.Width * area.Height);
    }

    private static string GetClassNameOf(nint hWnd)
    {
        var sb = new StringBuilder(256);
        GetClassName(hWnd, sb, 256);
        return sb.ToString();
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint hWnd, out RECT lpRect);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern int GetClassName(nint hWnd, StringBuilder lpClassName, int nMaxCount);

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint hWnd);

    public void Dispose()
    {
        _timer.Stop();
    }
}
