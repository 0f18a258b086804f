/*
 * Checks that MusicTrack.FromPath builds a track from a real temporary file, taking the name,
 * extension and formatted size from it.
 */
using System.Globalization;
using System.IO;
using Xunit;

namespace QuaroZo.Tests;

public sealed class MusicTrackTests
{
    [Theory]
    [InlineData("Night Drive.mp3", 512, "MP3", "0.5 KB")]
    [InlineData("intro.flac", 1048575, "FLAC", "1024.0 KB")]
    [InlineData("outro.ogg", 1048576, "OGG", "1.0 MB")]
    [InlineData("Long Mix.Wav", 1572864, "WAV", "1.5 MB")]
    public void FromPathReadsNameExtensionAndSizeFromTheFile(string fileName, int length, string extension, string sizeText)
    {
        // SizeText is formatted in the current culture, so the decimal point is pinned here.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var folder = Directory.CreateTempSubdirectory();
        try
        {
            var path = Path.Combine(folder.FullName, fileName);
            File.WriteAllBytes(path, new byte[length]);

            var track = MusicTrack.FromPath(path);

            Assert.Equal(new MusicTrack(path, Path.GetFileNameWithoutExtension(fileName), fileName, extension, sizeText), track);
        }
        finally
        {
            // The recursive delete also removes the written file, even when an assertion fails.
            folder.Delete(true);
        }
    }
}
