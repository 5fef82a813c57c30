namespace VideoWallpaper.Models;

/// <summary>Ein Video der Liste: aus dem Online-Katalog oder aus der lokalen Galerie.</summary>
public class VideoItem
{
    public string Title { get; set; } = string.Empty;
    /// <summary>Katalog: Remote-URL, lokal: Dateipfad.</summary>
    public string VideoUrl { get; set; } = string.Empty;
    public string ThumbnailUrl { get; set; } = string.Empty;
    public bool IsLocal { get; set; }
}
