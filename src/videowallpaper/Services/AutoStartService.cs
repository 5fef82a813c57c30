/*
 * Turns the per-user Windows autostart on or off by writing or deleting one value under the
 * current user's Run key, and reports whether that value is present.
 */
using System.Diagnostics;

using Microsoft.Win32;

namespace VideoWallpaper.Services;

/// <summary>
/// Startet die Anwendung beim Windows-Login (HKCU\...\Run). Braucht keine
/// Admin-Rechte, da nur die eigene Benutzereinstellung angepasst wird.
/// </summary>
public static class AutoStartService
{
    private const string ValueName = "VideoWallpaper";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static bool IsEnabled()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
        // Counts as enabled whenever a string value exists, without checking that it points at the
        // current executable.
        return key?.GetValue(ValueName) is string;
    }

    public static void SetEnabled(bool enabled)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true)
                        ?? Registry.CurrentUser.CreateSubKey(RunKeyPath);
        if (enabled)
        {
            var exePath = Process.GetCurrentProcess().MainModule?.FileName;
            if (!string.IsNullOrEmpty(exePath))
            {
                // Quotes the path so spaces survive and appends --autostart; when no executable
                // path can be resolved, nothing is written.
                key.SetValue(ValueName, $"\"{exePath}\" --autostart");
            }
        }
        else
        {
            key.DeleteValue(ValueName, throwOnMissingValue: false);
        }
    }
}
