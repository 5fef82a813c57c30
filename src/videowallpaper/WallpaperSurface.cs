/*
 * Plays a looping video behind the desktop icons of one monitor. Attach finds WorkerW through
 * WorkerWService, registers the window class once per process, creates a child window over the
 * monitor's part of WorkerW and hands that window to a LibVLC player. A DesktopVisibilityWatcher
 * then pauses and resumes playback as the monitor is covered and uncovered. When playback starts,
 * OnPlaying sets a scale that fills the monitor. Dispose, also reached through Stop, releases the
 * watcher, player, media, LibVLC and window in that order, and can safely be called more than
 * once.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using LibVLCSharp.Shared;
using VideoWallpaper.Services;

namespace VideoWallpaper;

/// <summary>
/// Rendert das Video in ein natives Win32-Fenster, das als Kind des WorkerW-Fensters
/// angehängt wird — zwischen Desktop-Icons (SysListView32) und dem echten Wallpaper.
/// </summary>
public sealed class WallpaperSurface : IDisposable
{
    private const uint WS_CHILD = 0x40000000;
    private const uint WS_VISIBLE = 0x10000000;
    private const uint WS_CLIPSIBLINGS = 0x04000000;
    /// <summary>
    /// Stock black brush, used as the class background so the window shows black until the first
    /// frame is drawn.
    /// </summary>
    private const int BLACK_BRUSH = 4;

    // Statischer Callback, den RegisterClassEx für unser Fenster verwendet.
    // Gibt einfach an DefWindowProc des Systems weiter.
    private static readonly WndProcDelegate WndProc = (h, m, w, l) => DefWindowProc(h, m, w, l);
    private const string ClassName = "VideoWallpaperSurfaceClass";
    /// <summary>
    /// These per-process flags ensure the window class is registered, and Core.Initialize runs, at
    /// most once, however many surfaces attach.
    /// </summary>
    private static bool _classRegistered;
    private static bool _vlcInitialized;

    private nint _hwnd;
    private LibVLC? _libVlc;
    private MediaPlayer? _mediaPlayer;
    private Media? _media;
    private DesktopVisibilityWatcher? _visibilityWatcher;
    /// <summary>
    /// Set only when the watcher paused playback, so a later uncovered report resumes only that
    /// pause.
    /// </summary>
    private bool _pausedForCoverage;
    private Rectangle _monitorBounds;

    public bool IsAttached { get; private set; }

    /// <summary>Versucht, ein Video auf dem angegebenen Monitor als Wallpaper zu zeigen.</summary>
    public bool Attach(string videoPath, Rectangle monitorBounds, out string diagnostics)
    {
        var workerW = WorkerWService.FindWorkerW(out diagnostics);
        if (workerW == null)
        {
            IsAttached = false;
            return false;
        }

        EnsureClassRegistered();

        _monitorBounds = monitorBounds;
        // Fenstergröße/Fensterposition muss relativ zum WorkerW-Innenraum sein, daher:
        var x = monitorBounds.Left - workerW.Value.ScreenLeft;
        var y = monitorBounds.Top - workerW.Value.ScreenTop;

        // With WorkerW at screen position (-1920, 0) and this monitor at (0, 0), the child window
        // is placed at (1920, 0) inside WorkerW.
        _hwnd = CreateWindowEx(0, ClassName, "VideoWallpaperSurface",
            WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS,
            x, y, monitorBounds.Width, monitorBounds.Height,
            workerW.Value.Handle, nint.Zero, GetModuleHandle(null), nint.Zero);

        if (_hwnd == nint.Zero)
        {
            diagnostics += " (CreateWindowEx fehlgeschlagen)";
            IsAttached = false;
            return false;
        }

        // Repeats the creation geometry with repaint set, so the window is moved into place and
        // redrawn.
        MoveWindow(_hwnd, x, y, monitorBounds.Width, monitorBounds.Height, true);

        if (!_vlcInitialized)
        {
            Core.Initialize();
            _vlcInitialized = true;
        }

        // Each surface gets its own LibVLC instance, which is disposed along with it.
        _libVlc = new LibVLC("--no-osd", "--no-video-title-show", "--quiet");

        // Erzwingt ein Skaling, das jedes Format (auch ultrawide) sauber auf den
        // Zielbereich füllt, ohne Verzerrung und ohne sichtbaren Bildrand.
        // Scale wird erst gesetzt, wenn wir die Videoabmessungen kennen.
        _mediaPlayer = new MediaPlayer(_libVlc)
        {
            Hwnd = _hwnd,
            EnableHardwareDecoding = true,
        };

        // Endlosschleife per Medium-Option, kein programmweites ":input-repeat"
        _media = new Media(_libVlc, new Uri(videoPath));
        _media.AddOption(":input-repeat=65535");

        _mediaPlayer.Playing += OnPlaying;
        // OnPlaying is subscribed before Play so the first start of playback is not missed.
        _mediaPlayer.Play(_media);

        // The watcher exists only after a successful attach and is torn down in Dispose.
        _visibilityWatcher = new DesktopVisibilityWatcher(monitorBounds);
        _visibilityWatcher.CoveredChanged += OnCoveredChanged;

        IsAttached = true;
        return true;
    }

    private void OnPlaying(object? sender, EventArgs e)
    {
        try
        {
            var video = _media?.Tracks
                .FirstOrDefault(t => t.TrackType == TrackType.Video);
            // With no video track or with zero dimensions, the default scaling stays, and the
            // divisions below cannot divide by zero.
            if (video == null || video.Value.Data.Video.Width == 0 || video.Value.Data.Video.Height == 0)
            {
                return;
            }

            var widthScale = (double)_monitorBounds.Width / video.Value.Data.Video.Width;
            var heightScale = (double)_monitorBounds.Height / video.Value.Data.Video.Height;

            // 'max' = füllt den Monitor vollständig (zentriert), Teile der langen
            // Seite werden abgeschnitten — wie ein normales Hintergrundbild.
            if (_mediaPlayer != null)
            {
                // Example: a 1920x1080 video on a 3440x1440 monitor gives 1.792 and 1.333; the
                // larger value times 1.01 is about 1.810, so the width fills the monitor and the
                // height grows to about 1954 pixels and is cropped.
                _mediaPlayer.Scale = (float)(Math.Max(widthScale, heightScale) * 1.01);
            }
        }
        catch
        {
            // Nicht kritisch — im Zweifel bleibt das Standard-Skaling aktiv.
        }
    }

    private void OnCoveredChanged(bool covered)
    {
        if (_mediaPlayer == null) return;
        if (covered && !_pausedForCoverage)
        {
            // Acts only when the state changes, so repeated covered reports never pause twice.
            _mediaPlayer.SetPause(true);
            _pausedForCoverage = true;
        }
        else if (!covered && _pausedForCoverage)
        {
            _mediaPlayer.SetPause(false);
            _pausedForCoverage = false;
        }
    }

    private static void EnsureClassRegistered()
    {
        if (_classRegistered) return;
        // The class uses the static WndProc, which stays reachable through its static field for as
        // long as native code may call it.
        var wc = new WNDCLASSEX
        {
            cbSize = (uint)Marshal.SizeOf<WNDCLASSEX>(),
            style = 0,
            lpfnWndProc = WndProc,
            hInstance = GetModuleHandle(null),
            hbrBackground = GetStockObject(BLACK_BRUSH),
            lpszClassName = ClassName,
        };
        RegisterClassEx(ref wc);
        _classRegistered = true;
    }

    public void Stop() => Dispose();

    public void Dispose()
    {
        if (_visibilityWatcher != null)
        {
            _visibilityWatcher.CoveredChanged -= OnCoveredChanged;
            _visibilityWatcher.Dispose();
            _visibilityWatcher = null;
        }
        if (_mediaPlayer != null)
        {
            // Unhooked first so no Playing callback runs while the fields are being cleared.
            _mediaPlayer.Playing -= OnPlaying;
        }
        // Playback stops before the media and LibVLC are disposed, and the window is destroyed
        // last because the player renders into it.
        _mediaPlayer?.Stop();
        _mediaPlayer?.Dispose();
        _mediaPlayer = null;
        _media?.Dispose();
        _media = null;
        _libVlc?.Dispose();
        _libVlc = null;
        if (_hwnd != nint.Zero)
        {
            DestroyWindow(_hwnd);
            _hwnd = nint.Zero;
        }
        IsAttached = false;
    }

    // ---- Win32-Interop ----

    private delegate nint WndProcDelegate(nint hWnd, uint msg, nint wParam, nint lParam);

    /// <summary>
    /// Field order and Unicode strings must match the native WNDCLASSEXW layout that the Unicode
    /// RegisterClassEx import expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASSEX
    {
        public uint cbSize;
        public uint style;
        public WndProcDelegate lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public nint hInstance;
        public nint hIcon;
        public nint hCursor;
        public nint hbrBackground;
        public string? lpszMenuName;
        public string lpszClassName;
        public nint hIconSm;
    }

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName,
        uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClassEx(ref WNDCLASSEX lpwcx);

    [DllImport("user32.dll")]
    private static extern nint DefWindowProc(nint hWnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(nint hWnd);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? lpModuleName);

    [DllImport("gdi32.dll")]
    private static extern nint GetStockObject(int fnObject);

    [DllImport("user32.dll")]
    private static extern bool MoveWindow(nint hWnd, int x, int y, int width, int height, bool repaint);
}
