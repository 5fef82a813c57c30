/*
 * Holds three text fields, version, notes and download address, each initialised to an empty
 * string.
 */
namespace VideoWallpaper.Models;

/// <summary>Inhalt des Update-Feeds (version.json).</summary>
public class UpdateInfo
{
    public string Version { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public string DownloadUrl { get; set; } = string.Empty;
}
