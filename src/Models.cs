/*
 * Data models for the app: a music track built from a file on disk, prayer time rows and
 * occurrences, a prayer day read from JSON with lower-case keys, user settings with their
 * defaults, and state for rotating selections. Only the track record holds logic, building its
 * display fields from a path.
 */
using System;
using System.IO;
using System.Text.Json.Serialization;

namespace QuaroZo;

public sealed record MusicTrack(string FilePath, string Title, string FileName, string Extension, string SizeText)
{
    public static MusicTrack FromPath(string path)
    {
        // Reading Length on a FileInfo throws if the file is missing. The extension loses its dot
        // and is upper-cased, so "song.mp3" gives "MP3", and a file without an extension gives an
        // empty string.
        var info = new FileInfo(path);
        return new MusicTrack(
            path,
            Path.GetFileNameWithoutExtension(path),
            Path.GetFileName(path),
            info.Extension.TrimStart('.').ToUpperInvariant(),
            FormatSize(info.Length));
    }
    /// <summary>
    /// 1048576 is 1024 × 1024. For example, 2621440 bytes gives "2.5 MB" and 512000 bytes gives
    /// "500.0 KB".
    /// </summary>
    private static string FormatSize(long bytes) => bytes >= 1048576 ? $"{bytes / 1024.0 / 1024.0:0.0} MB" : $"{bytes / 1024.0:0.0} KB";
}
public sealed record PrayerRow(string Name, string Time);
public sealed record PrayerOccurrence(string Name, DateTime Time);
public sealed class PrayerDay
{
    [JsonPropertyName("day")] public string? Day { get; set; }
    [JsonPropertyName("month")] public string? Month { get; set; }
    /// <summary>
    /// Null when the JSON has no "time" key.
    /// </summary>
    [JsonPropertyName("time")] public string[]? Time { get; set; }
}
public sealed class AppSettings
{
    public string Language { get; set; } = "en";
    public double Volume { get; set; } = 0.65;
    public bool AutoAthan { get; set; } = true;
    public bool AutoplayEnabled { get; set; } = true;
    /// <summary>
    /// Stored as display text such as "4:00 PM", not as a time value.
    /// </summary>
    public string AutoplayStartTime { get; set; } = "4:00 PM";
    public string AutoplayEndTime { get; set; } = "10:30 PM";
    public string? MusicDirectory { get; set; }
    public bool OnlyMusic { get; set; }
    public int OnlyMusicPauseMinutes { get; set; }
    public string? LastMusicTrackPath { get; set; }
    public string? NextMusicTrackPath { get; set; }
}
public sealed class RotationState
{
    public string? LastRun { get; set; }
    public string? LastSelectedName { get; set; }
    public string? LastSelectedPath { get; set; }
    public int LastIndex { get; set; }
    public string? SourceFolder { get; set; }
    public string? TargetFile { get; set; }
    public string? LastWeeklyMarker { get; set; }
}
