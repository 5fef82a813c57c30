/*
 * Main window of a desktop video-wallpaper tool. It lists videos from an online catalog merged
 * with a local library and plays a chosen one behind the desktop of the monitor picked in the
 * combo box. One WallpaperSurface is kept per monitor in _activeWallpapers, and each choice is
 * saved in UserPreferences.MonitorVideos. Both are keyed by the screen's DeviceName, and
 * OnLoadedAsync uses that key to restore videos on startup. Closing the window only hides it to
 * the tray; _reallyExit, set from the tray menu or after an update download, allows a real exit.
 * Update checks run on load and on a 12-hour timer, and can show a banner, show a tray balloon or
 * install silently.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;
using VideoWallpaper.Models;
using VideoWallpaper.Services;

namespace VideoWallpaper;

public partial class MainWindow : Window
{
    /// <summary>
    /// The return code of this DWM call is ignored in OnSourceInitialized, so a failed call just
    /// leaves the default title bar.
    /// </summary>
    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

    /// <summary>
    /// Attribute id for DwmSetWindowAttribute; it is sent with the value 1 to ask for a dark title
    /// bar.
    /// </summary>
    private const int DwmwaUseImmersiveDarkMode = 20;

    /// <summary>
    /// Fill colours for the status dot, one per state: idle, busy while work runs, active when at
    /// least one wallpaper plays, and error.
    /// </summary>
    private static readonly Brush DotIdle = new SolidColorBrush(Color.FromRgb(0xB9, 0xB4, 0xA5));
    private static readonly Brush DotBusy = new SolidColorBrush(Color.FromRgb(0xD9, 0xB4, 0x5A));
    private static readonly Brush DotActive = new SolidColorBrush(Color.FromRgb(0x7F, 0xB0, 0x69));
    private static readonly Brush DotError = new SolidColorBrush(Color.FromRgb(0xE0, 0x6C, 0x5C));

    private readonly VideoCatalogService _catalogService;
    private readonly VideoCacheService _cacheService;
    private readonly ThumbnailCacheService _thumbnailCache;
    private readonly LocalVideoLibrary _localLibrary;
    private readonly UpdateCheckService _updateCheck;
    private readonly AppSettings _settings;
    // Mehrere WallpaperSurfaces gleichzeitig, je einer pro Monitor.
    private readonly Dictionary<string, WallpaperSurface> _activeWallpapers = new();

    private readonly UserPreferences _preferences;
    /// <summary>
    /// Set by every successful update check and never cleared, so it keeps the last update found
    /// even when later checks return null.
    /// </summary>
    private UpdateInfo? _pendingUpdate;
    /// <summary>
    /// Version for which a tray balloon was already shown, so later timer ticks do not repeat the
    /// balloon for the same version.
    /// </summary>
    private string? _notifiedUpdateVersion;
    /// <summary>
    /// Stops a second download from starting, e.g. a timer-triggered silent install while the user
    /// clicks Install. It is reset only on failure, because success closes the app.
    /// </summary>
    private bool _updateInProgress;
    private System.Windows.Threading.DispatcherTimer? _updateTimer;

    private readonly System.Windows.Forms.NotifyIcon _trayIcon;
    /// <summary>
    /// True only when the process got "--autostart" and the user enabled minimised start.
    /// </summary>
    private readonly bool _startedViaAutostart;
    /// <summary>
    /// Lets MonitorCombo_SelectionChanged ignore the selection made by InitSettingsUi, so startup
    /// does not write it back to preferences.
    /// </summary>
    private bool _initializingSettingsUi;
    /// <summary>
    /// Read by MainWindow_Closing to choose between hiding to the tray and really shutting down.
    /// </summary>
    private bool _reallyExit;

    public MainWindow()
    {
        InitializeComponent();
        _settings = AppSettings.Load();
        _preferences = UserPreferences.Load();
        // Settings must be loaded first because the catalog service takes its URL from them.
        _catalogService = new VideoCatalogService(_settings.CatalogUrl);
        _cacheService = new VideoCacheService();
        _thumbnailCache = new ThumbnailCacheService();
        _localLibrary = new LocalVideoLibrary();
        _updateCheck = new UpdateCheckService();

        var version = Assembly.GetExecutingAssembly().GetName().Version;
        VersionLabel.Text = version is not null
            ? $"v{version.Major}.{version.Minor}.{version.Build}"
            : "";

        // Startet der Windows-Autostart die App, direkt minimiert ins Tray — und nur wenn der
        // Nutzer diese Einstellung aktiviert hat. Ein manuelles Öffnen über die Verknüpfung
        // zeigt das Fenster dagegen normal an.
        _startedViaAutostart = Environment.GetCommandLineArgs().Contains("--autostart")
            && _preferences.StartMinimizedOnAutostart;

        // Needs _preferences already loaded, to restore the last selected monitor.
        InitSettingsUi();

        _trayIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath!)!,
            Text = "Video Wallpaper",
            Visible = true,
        };
        var menu = new System.Windows.Forms.ContextMenuStrip();
        menu.Items.Add("Öffnen", null, (_, _) => ShowFromTray());
        menu.Items.Add("Beenden", null, (_, _) => ExitFully());
        _trayIcon.ContextMenuStrip = menu;
        _trayIcon.DoubleClick += (_, _) => ShowFromTray();
        _trayIcon.BalloonTipClicked += (_, _) => ShowFromTray();

        // Schlankes Update-Modell: automatisch nach Updates suchen und neue Versionen auf Wunsch
        // selbst installieren. Zehrt keine Ressourcen (ein billiger GET pro Intervall, kein Empfangen
        // eingehender Verbindungen — kein offener Port nötig).
        _updateTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromHours(12),
        };
        // DispatcherTimer ticks on the UI thread, so the check may update the banner and tray
        // directly. The first tick comes only after 12 hours; the startup check is made in
        // OnLoadedAsync.
        _updateTimer.Tick += async (_, _) => await CheckForUpdateAsync();
        _updateTimer.Start();

        // Klick auf X versteckt lediglich (sonst verliert man den Zugriff aufs Tray-Icon und
        // damit die Möglichkeit, das Wallpaper zu wechseln). Ein echtes Beenden geht über das
        // Tray-Kontextmenü.
        Closing += MainWindow_Closing;
        // Starts minimised and off the taskbar so the window stays out of sight until
        // OnLoadedAsync hides it.
        if (_startedViaAutostart)
        {
            WindowState = WindowState.Minimized;
            ShowInTaskbar = false;
        }

        // Catalog loading and wallpaper restore wait until the window's controls are loaded.
        Loaded += async (_, _) => await OnLoadedAsync();
    }

    private void ShowFromTray()
    {
        Show();
        // Restoring Normal is needed because autostart leaves the window Minimized, and Show alone
        // would keep it that way.
        WindowState = WindowState.Normal;
        ShowInTaskbar = true;
        Activate();
    }

    private void ExitFully()
    {
        _reallyExit = true;
        Close();
    }

    private void MainWindow_Closing(object? sender, CancelEventArgs e)
    {
        if (_reallyExit)
        {
            // On a real exit, every surface is stopped and dropped, and the tray icon is removed,
            // before the window closes.
            foreach (var surface in _activeWallpapers.Values)
            {
                surface.Stop();
            }
            _activeWallpapers.Clear();
            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            return;
        }

        // Any other close is cancelled and the window is only hidden, so the app keeps running in
        // the tray.
        e.Cancel = true;
        Hide();
        ShowInTaskbar = false;
    }

    private void InitSettingsUi()
    {
        _initializingSettingsUi = true;
        // Primary screen first, then the rest from left to right. For example, a primary at x=0
        // and a second at x=-1920 become "Bildschirm 1 (Haupt)" and "Bildschirm 2".
        var monitors = System.Windows.Forms.Screen.AllScreens
            .OrderByDescending(s => s.Primary)
            .ThenBy(s => s.Bounds.Left)
            .Select((s, i) => new MonitorItem
            {
                DisplayName = $"Bildschirm {i + 1}{(s.Primary ? " (Haupt)" : "")} — {s.Bounds.Width}×{s.Bounds.Height}",
                DeviceName = s.DeviceName,
                Bounds = s.Bounds,
            })
            .ToList();

        MonitorCombo.ItemsSource = monitors;
        // Brings back the saved monitor by device name. If it is gone or was never saved, the
        // first entry (the primary) is used; with no screens the selection is null.
        MonitorCombo.SelectedItem = monitors.FirstOrDefault(m => m.DeviceName == _preferences.MonitorDeviceName)
            ?? monitors.FirstOrDefault();
        _initializingSettingsUi = false;
    }

    private async Task OnLoadedAsync()
    {
        // The list is loaded first, so catalog errors appear before any restore starts.
        await LoadVideosAsync();

        // Nur wiederherstellen, wenn der Nutzer das aktiv in den Einstellungen aktiviert hat.
        if (_preferences.ApplyLastVideoOnStart && _preferences.MonitorVideos.Count > 0)
        {
            var monitors = (MonitorCombo.ItemsSource as IEnumerable<MonitorItem>)?.ToList()
                ?? new List<MonitorItem>();
            foreach (var (deviceName, pref) in _preferences.MonitorVideos)
            {
                var monitor = monitors.FirstOrDefault(m => m.DeviceName == deviceName);
                // A saved monitor that is not connected is skipped, but its preference is kept for
                // later.
                if (monitor is null)
                {
                    continue;
                }

                try
                {
                    // For local entries VideoUrl holds the file path itself; remote URLs go
                    // through the cache service, which may download the file first.
                    var localPath = pref.IsLocal ? pref.VideoUrl : await _cacheService.GetLocalPathAsync(pref.VideoUrl);
                    ShowWallpaper(monitor, localPath);
                }
                catch
                {
                    // Video ggf. in der Zwischenzeit entfernt – nicht hartnäckig nachbohren.
                }
            }
            // One status refresh after all monitors are handled, not one per monitor.
            UpdateCombinedStatus();
        }

        if (_startedViaAutostart)
        {
            Hide();
        }

        // Not awaited, so a slow check does not hold up startup.
        _ = CheckForUpdateAsync();
    }

    // ---- Update-Modell ----

    private async Task CheckForUpdateAsync()
    {
        var info = await _updateCheck.CheckAsync();
        // A null result means no update; the banner and _pendingUpdate are left unchanged.
        if (info is null)
        {
            return;
        }
        _pendingUpdate = info;

        // E.g. version 2.0.0 with empty notes gives "Neue Version 2.0.0 verfügbar."; if notes
        // exist, they follow a dash.
        UpdateBannerText.Text = $"Neue Version {info.Version} verfügbar" +
            (string.IsNullOrWhiteSpace(info.Notes) ? "." : $" — {info.Notes}");
        UpdateBanner.Visibility = Visibility.Visible;

        if (_preferences.AutoInstallUpdates)
        {
            // The silent path closes the app on success, so nothing after it runs.
            await DownloadAndRunUpdateAsync(silent: true);
            return;
        }

        // Optionaler Updates: Tray-Benachrichtigung, sobald das Fenster gerade nicht sichtbar ist.
        if (!IsVisible && _notifiedUpdateVersion != info.Version)
        {
            _notifiedUpdateVersion = info.Version;
            _trayIcon.ShowBalloonTip(
                15000,
                "Video Wallpaper",
                $"Version {info.Version} ist verfügbar – klicken zum Öffnen.",
                System.Windows.Forms.ToolTipIcon.Info);
        }
    }

    private async void UpdateInstallButton_Click(object sender, RoutedEventArgs e)
    {
        await DownloadAndRunUpdateAsync(silent: false);
    }

    private async Task DownloadAndRunUpdateAsync(bool silent)
    {
        // Returns when there is no pending update or a download is already running.
        if (_pendingUpdate is null || _updateInProgress)
        {
            return;
        }
        _updateInProgress = true;
        UpdateInstallButton.IsEnabled = false;
        SetStatus("Update wird heruntergeladen...", DotBusy);

        try
        {
            // Fixed file name in the temp folder, so each download overwrites the previous one.
            var tempPath = Path.Combine(Path.GetTempPath(), "VideoWallpaper-Update.exe");
            // The nested using blocks close both the stream and the file before the installer
            // starts, so the file is complete and unlocked.
            using (var http = new HttpClient())
            using (var stream = await http.GetStreamAsync(_pendingUpdate.DownloadUrl))
            using (var file = File.Create(tempPath))
            {
                await stream.CopyToAsync(file);
            }

            if (silent)
            {
                // Unbeaufsichtigt (kein MessageBox – niemand würde draufklicken, wenn die App im
                // Tray läuft): sofort installieren und still neu starten.
                _trayIcon.ShowBalloonTip(
                    8000,
                    "Video Wallpaper",
                    $"Version {_pendingUpdate.Version} wird jetzt installiert…",
                    System.Windows.Forms.ToolTipIcon.Info);
                // The switches are passed to the installer unchanged. With UseShellExecute,
                // Windows launches the file as if it had been opened by the user.
                Process.Start(new ProcessStartInfo(tempPath, "/SILENT /NORESTART /CLOSEAPPLICATIONS /SUPPRESSMSGBOXES")
                {
                    UseShellExecute = true,
                });
            }
            else
            {
                MessageBox.Show(this,
                    "Der Download ist fertig. Die App wird jetzt beendet und das Setup gestartet.",
                    "VideoWallpaper – Update", MessageBoxButton.OK, MessageBoxImage.Information);
                Process.Start(new ProcessStartInfo(tempPath) { UseShellExecute = true });
            }

            // Setting _reallyExit makes this Close skip hide-to-tray, so the app really exits
            // after launching the installer.
            _reallyExit = true;
            Close();
        }
        catch (Exception ex)
        {
            // On failure the button and the guard are reset, so the user can try again.
            SetStatus($"Update-Download fehlgeschlagen: {ex.Message}", DotError);
            UpdateInstallButton.IsEnabled = true;
            _updateInProgress = false;
        }
    }

    // ---- Einstellungen ----

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // The settings dialog edits the same preferences object and gets a callback to start an
        // update check.
        var win = new SettingsWindow(_preferences, CheckForUpdatesNowAsync) { Owner = this };
        win.ShowDialog();
    }

    private async Task<bool> CheckForUpdatesNowAsync()
    {
        await CheckForUpdateAsync();
        // Also true when an earlier check found an update, because _pendingUpdate is never
        // cleared.
        return _pendingUpdate is not null;
    }

    private void DismissUpdateBanner_Click(object sender, RoutedEventArgs e)
    {
        // Only hides the banner; _pendingUpdate stays set, and the next check shows the banner
        // again.
        UpdateBanner.Visibility = Visibility.Collapsed;
    }

    // ---- Dark-Mode Titelleisten ----

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The window handle exists only from OnSourceInitialized on, so the DWM call cannot be
        // made in the constructor.
        var hwnd = new WindowInteropHelper(this).Handle;
        int useDark = 1;
        DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref useDark, sizeof(int));
    }

    // ---- Videos laden/hinzufügen ----

    private async Task LoadVideosAsync()
    {
        SetStatus("Lade Videoliste...", DotBusy);
        try
        {
            var videos = await _catalogService.GetVideosAsync();
            // Thumbnails are resolved only for catalog videos, before the local entries are
            // appended.
            ResolveThumbnails(videos);
            var allVideos = videos.Concat(_localLibrary.Load()).ToList();
            VideoList.ItemsSource = allVideos;
            EmptyText.Visibility = allVideos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SetStatus($"{allVideos.Count} Video(s) verfügbar.", DotIdle);
        }
        catch (Exception ex)
        {
            // Katalog nicht erreichbar? Die lokale Galerie bleibt trotzdem nutzbar.
            var localOnly = _localLibrary.Load();
            VideoList.ItemsSource = localOnly;
            EmptyText.Visibility = localOnly.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            SetStatus($"Online-Katalog nicht erreichbar: {ex.Message}", DotError);
        }
    }

    private void AddLocalButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Video auswählen",
            Filter = "Videos (*.mp4;*.webm;*.mov)|*.mp4;*.webm;*.mov|Alle Dateien (*.*)|*.*",
        };
        // ShowDialog returns a nullable bool; anything but true (Cancel or closing the dialog)
        // aborts.
        if (dialog.ShowDialog(this) != true)
        {
            return;
        }

        try
        {
            _localLibrary.Add(dialog.FileName);
            // Not awaited; LoadVideosAsync reports its own errors in the status line.
            _ = LoadVideosAsync();   // einfach die gesamte Liste neu laden
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Video konnte nicht hinzugefügt werden: {ex.Message}",
                "VideoWallpaper", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void RemoveLocalButton_Click(object sender, RoutedEventArgs e)
    {
        // Each list button carries the video URL in Tag and the VideoItem in DataContext.
        if (sender is not Button { Tag: string videoUrl } button)
        {
            return;
        }

        var title = (button.DataContext as VideoItem)?.Title ?? "Video";
        var result = MessageBox.Show(this,
            $"„{title}“ aus der lokalen Galerie entfernen?",
            "VideoWallpaper", MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        _localLibrary.Remove(videoUrl);
        _ = LoadVideosAsync();
    }

    private void ResolveThumbnails(IEnumerable<VideoItem> videos)
    {
        foreach (var video in videos)
        {
            // Videos without a thumbnail URL keep it empty.
            if (string.IsNullOrEmpty(video.ThumbnailUrl))
            {
                continue;
            }
            var cached = _thumbnailCache.TryGetCachedPath(video.ThumbnailUrl);
            if (cached is not null)
            {
                video.ThumbnailUrl = new Uri(cached).AbsoluteUri;
            }
            else
            {
                // On a miss the download starts without waiting. This list keeps the remote URL,
                // and a later reload finds the cached file.
                _ = _thumbnailCache.GetLocalPathAsync(video.ThumbnailUrl);   // fire-and-forget
            }
        }
    }

    private async void RefreshButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadVideosAsync();
    }

    private void InfoButton_Click(object sender, RoutedEventArgs e)
    {
        var win = new InfoWindow { Owner = this };
        win.ShowDialog();
    }

    private async void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string videoUrl } button)
        {
            return;
        }

        var video = button.DataContext as VideoItem;
        var title = video?.Title ?? "Video";
        // Without a VideoItem the entry is treated as remote, and its URL goes through the cache
        // service.
        var isLocal = video?.IsLocal ?? false;

        var monitor = SelectedMonitor;
        if (monitor is null)
        {
            return;
        }

        // The button stays disabled while the download and attach run, so repeated clicks do not
        // start them again.
        button.IsEnabled = false;
        SetStatus(isLocal ? $"„{title}“ wird vorbereitet..." : $"„{title}“ wird heruntergeladen...", DotBusy);

        try
        {
            var localPath = isLocal
                ? videoUrl
                : await _cacheService.GetLocalPathAsync(videoUrl);

            var blockers = WallpaperConflictService.FindBlockingProcesses();
            // Processes are ended only after Yes; with No the attach is still tried.
            if (blockers.Count > 0 && ConfirmTerminate(blockers))
            {
                SetStatus("Beende blockierende Programme...", DotBusy);
                await WallpaperConflictService.TerminateAsync(blockers);
            }

            // Die Auswahl gilt nur noch für den ANGEZEIGTEN Monitor — s.
            // ShowWallpaper/_activeWallpapers. Ein zweiter Monitor bleibt, wie er ist.
            if (ShowWallpaper(monitor, localPath))
            {
                // The preference is written only after a successful attach, and it replaces any
                // earlier choice for this monitor.
                _preferences.MonitorVideos[monitor.DeviceName] = new MonitorVideoPreference
                {
                    VideoUrl = videoUrl,
                    VideoTitle = title,
                    IsLocal = isLocal,
                };
                _preferences.Save();
            }
            else
            {
                MessageBox.Show(this,
                    "Konnte das WorkerW-Fenster nicht finden bzw. das Video nicht einhängen.\n\n" +
                    "Häufigste Ursache: Ein anderes Live-Wallpaper-Programm (z. B. Lively Wallpaper, Wallpaper " +
                    "Engine, Wallpaper Animator) belegt die Desktop-Ebene.",
                    "VideoWallpaper", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            UpdateCombinedStatus();
        }
        catch (Exception ex)
        {
            // Also catches errors from conflict handling or attaching, but all are reported as a
            // download failure.
            SetStatus($"Download fehlgeschlagen: {ex.Message}", DotError);
        }
        finally
        {
            button.IsEnabled = true;
        }
    }

    private void StopButton_Click(object sender, RoutedEventArgs e)
    {
        var monitor = SelectedMonitor;
        if (monitor is null)
        {
            return;
        }

        // Affects only the selected monitor. Its preference is removed even if no surface was
        // active there.
        if (_activeWallpapers.TryGetValue(monitor.DeviceName, out var surface))
        {
            surface.Stop();
            _activeWallpapers.Remove(monitor.DeviceName);
        }
        _preferences.MonitorVideos.Remove(monitor.DeviceName);
        _preferences.Save();
        UpdateCombinedStatus();
    }

    private MonitorItem? SelectedMonitor => MonitorCombo.SelectedItem as MonitorItem;

    private bool ShowWallpaper(MonitorItem monitor, string localPath)
    {
        // Kein globaler Ein-Surface-Zustand mehr — pro Monitor ein eigenes
        // WallpaperSurface/eigener WorkerW-Parent. Ein evtl. vorhandenes auf dem GLEICHEN Monitor
        // wird einfach ersetzt; andere Monitore bleiben unberührt.
        if (_activeWallpapers.TryGetValue(monitor.DeviceName, out var existing))
        {
            // The old surface on the same monitor is stopped before the new one is attached.
            existing.Stop();
        }

        var surface = new WallpaperSurface();
        var ok = surface.Attach(localPath, monitor.Bounds, out _);
        if (ok)
        {
            _activeWallpapers[monitor.DeviceName] = surface;
        }
        else
        {
            // If the attach fails, the monitor is left with no surface, because the old one was
            // already stopped.
            _activeWallpapers.Remove(monitor.DeviceName);
        }
        return ok;
    }

    private void UpdateCombinedStatus()
    {
        var monitors = (MonitorCombo.ItemsSource as IEnumerable<MonitorItem>)?.ToList() ?? new List<MonitorItem>();
        var parts = monitors.Select(m =>
        {
            // A monitor counts as playing only if it has both an active surface and a saved
            // preference.
            var hasVideo = _activeWallpapers.ContainsKey(m.DeviceName)
                && _preferences.MonitorVideos.TryGetValue(m.DeviceName, out _);
            // Cuts off the resolution, e.g. "Bildschirm 1 (Haupt) — 2560×1440" becomes "Bildschirm
            // 1 (Haupt)".
            var shortName = m.DisplayName.Split('—')[0].Trim();
            return hasVideo
                ? $"{shortName}: {_preferences.MonitorVideos[m.DeviceName].VideoTitle}"
                : $"{shortName}: kein Video";
        });
        var any = _activeWallpapers.Count > 0;
        SetStatus(string.Join("  ·  ", parts), any ? DotActive : DotIdle);
    }

    private void MonitorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignores changes made during InitSettingsUi and a selection that is null.
        if (_initializingSettingsUi || MonitorCombo.SelectedItem is not MonitorItem monitor)
        {
            return;
        }
        _preferences.MonitorDeviceName = monitor.DeviceName;
        _preferences.Save();
        UpdateCombinedStatus();
    }

    // ---- Konflikt-Erkennung ----

    private bool ConfirmTerminate(IReadOnlyList<Process> blockers)
    {
        // Distinct merges several processes with the same name into one line.
        var names = string.Join("\n", blockers.Select(p => "   •  " + p.ProcessName).Distinct());
        var result = MessageBox.Show(this,
            "Ein anderes Live-Wallpaper-Programm läuft und würde das Video verdecken:\n\n" +
            names + "\n\nDiese Programme jetzt beenden? (Nein = trotzdem versuchen)",
            "VideoWallpaper – Konflikt erkannt", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        return result == MessageBoxResult.Yes;
    }

    // ---- kleine Hilfen ----

    private void SetStatus(string text, Brush dot)
    {
        StatusText.Text = text;
        StatusDot.Fill = dot;
    }

    /// <summary>
    /// Combo-box entry; ToString returns DisplayName because the ComboBox shows that text.
    /// </summary>
    private sealed class MonitorItem
    {
        public required string DisplayName { get; init; }
        public required string DeviceName { get; init; }
        public required System.Drawing.Rectangle Bounds { get; init; }
        public override string ToString() => DisplayName;
    }
}
