/*
 * Keeps a per-user collection of video files. Add copies a chosen file into a folder under local
 * application data, gives it a sanitized, time-stamped name and records it in index.json. Load
 * turns the index into VideoItems that carry full file paths, and Remove drops an entry and
 * deletes its copy. Every operation rereads the index from disk, so no state is held between
 * calls.
 */
using System.IO;
using System.Text.Json;
using VideoWallpaper.Models;

namespace VideoWallpaper.Services;

/// <summary>
/// Eigene Video-Bibliothek auf dem Gerät. Kopiert eine vom Nutzer
/// ausgewählte Datei in den App-Datenordner und pflegt einen
/// einfachen Index.
/// </summary>
public class LocalVideoLibrary
{
    private readonly string _dir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "VideoWallpaper", "local-videos");

    public List<VideoItem> Load()
    {
        var entries = LoadEntries();
        return entries.Select(e => new VideoItem
        {
            Title = e.Title,
            VideoUrl = Path.Combine(_dir, e.FileName),
            ThumbnailUrl = "",
            IsLocal = true
        }).ToList();
    }

    public VideoItem Add(string sourcePath, string? title = null)
    {
        Directory.CreateDirectory(_dir);

        // Replaces everything except letters, digits, '-' and '_', so "My clip (1).mp4" is stored
        // as "My_clip__1__<seconds>.mp4"; two adds of the same name within one second collide, and
        // the copy throws.
        string safeName = string.Concat(Path.GetFileNameWithoutExtension(sourcePath)
            .Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '_'));
        string ext = Path.GetExtension(sourcePath);
        string stored = $"{safeName}_{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}{ext}";
        string dest = Path.Combine(_dir, stored);

        // Ein unlesbarer Index wirft hier, statt beim Speichern alle Einträge zu überschreiben.
        var entries = LoadEntries(throwOnError: true);
        // The index is read before the copy, so a broken index aborts before any file lands in the
        // folder.
        File.Copy(sourcePath, dest, overwrite: false);

        var entry = new Entry
        {
            FileName = stored,
            Title = title ?? Path.GetFileNameWithoutExtension(sourcePath)
        };
        entries.Add(entry);
        SaveEntries(entries);

        return new VideoItem
        {
            Title = entry.Title,
            VideoUrl = dest,
            ThumbnailUrl = "",
            IsLocal = true
        };
    }

    public void Remove(string videoUrl)
    {
        var entries = LoadEntries();
        // Matches only on the file name part, so any path ending in a stored name removes that
        // entry.
        string fileName = Path.GetFileName(videoUrl);
        var existing = entries.FirstOrDefault(e => e.FileName == fileName);
        if (existing == null) return;

        entries.Remove(existing);
        SaveEntries(entries);

        // The index is already saved at this point, so a failed delete leaves the file on disk
        // without an entry.
        try { File.Delete(Path.Combine(_dir, fileName)); } catch { }
    }

    // ---- intern ----

    private class Entry
    {
        public string FileName { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
    }

    private List<Entry> LoadEntries(bool throwOnError = false)
    {
        try
        {
            if (File.Exists(IndexPath))
            {
                // A file containing the JSON literal null also yields an empty list.
                return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(IndexPath)) ?? new();
            }
        }
        catch when (!throwOnError) { }
        return new List<Entry>();
    }

    private void SaveEntries(List<Entry> entries)
    {
        Directory.CreateDirectory(_dir);
        File.WriteAllText(IndexPath, JsonSerializer.Serialize(entries, new JsonSerializerOptions { WriteIndented = true }));
    }

    private string IndexPath => Path.Combine(_dir, "index.json");
}
