/*
 * Shows the settings dialog, loads each checkbox from the registry or the shared UserPreferences,
 * and writes every change straight back with Save. The autostart box is read from the registry
 * rather than from the preferences, and its handler updates both. The update button runs the
 * callback the caller handed in and reports the result in StatusText.
 */
using System.Windows;
using VideoWallpaper.Services;

namespace VideoWallpaper;

public partial class SettingsWindow : Window
{
    private readonly UserPreferences _preferences;
    private readonly Func<Task<bool>> _checkForUpdate;
    /// <summary>
    /// Stays true while the constructor sets IsChecked, so change handlers fired during that setup
    /// return without saving.
    /// </summary>
    private bool _initializing = true;

    public SettingsWindow(UserPreferences preferences, Func<Task<bool>> checkForUpdate)
    {
        InitializeComponent();
        _preferences = preferences;
        _checkForUpdate = checkForUpdate;

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = version != null ? $"Version {version.Major}.{version.Minor}.{version.Build}" : "Version";

        AutoStartCheck.IsChecked = AutoStartService.IsEnabled();
        StartMinimizedCheck.IsChecked = _preferences.StartMinimizedOnAutostart;
        // The minimize option only matters with autostart, so it can be edited only while that box
        // is checked.
        StartMinimizedCheck.IsEnabled = AutoStartCheck.IsChecked == true;
        ApplyOnStartCheck.IsChecked = _preferences.ApplyLastVideoOnStart;
        AutoInstallCheck.IsChecked = _preferences.AutoInstallUpdates;

        _initializing = false;
    }

    private void AutoStartCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        var enabled = AutoStartCheck.IsChecked == true;
        AutoStartService.SetEnabled(enabled);
        _preferences.AutoStartWithWindows = enabled;
        StartMinimizedCheck.IsEnabled = enabled;
        _preferences.Save();
    }

    private void StartMinimizedCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _preferences.StartMinimizedOnAutostart = StartMinimizedCheck.IsChecked == true;
        _preferences.Save();
    }

    private void ApplyOnStartCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _preferences.ApplyLastVideoOnStart = ApplyOnStartCheck.IsChecked == true;
        _preferences.Save();
    }

    private void AutoInstallCheck_Changed(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        _preferences.AutoInstallUpdates = AutoInstallCheck.IsChecked == true;
        _preferences.Save();
    }

    private async void CheckNowButton_Click(object sender, RoutedEventArgs e)
    {
        // Disabled during the check so repeated clicks cannot start overlapping checks; finally
        // re-enables it even after an error.
        CheckNowButton.IsEnabled = false;
        StatusText.Text = "Suche nach Updates…";
        try
        {
            var found = await _checkForUpdate();
            StatusText.Text = found
                ? "Neue Version verfügbar – siehe Hinweis im Hauptfenster."
                : "Du hast die aktuelle Version.";
        }
        catch
        {
            StatusText.Text = "Update-Prüfung nicht möglich (keine Verbindung?).";
        }
        finally
        {
            CheckNowButton.IsEnabled = true;
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
