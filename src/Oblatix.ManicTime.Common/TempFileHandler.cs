using System.IO;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Common
{
    /// <summary>
    /// Temporary files live in the Temp folder beside the settings.
    /// </summary>
    public class TempFileHandler
    {
        public string TempDirectory
        {
            get { return Path.Combine(Paths.ApplicationSettingsDir, "Temp"); }
        }

        public string GetFullPath(string path)
        {
            // Path.GetFileName keeps only the last segment, so any folder part of path is dropped:
            // "a/b.txt" maps to Temp\b.txt.
            return Path.Combine(TempDirectory, Path.GetFileName(path));
        }

        public void EnsureTempDirectoryExists()
        {
            Directory.CreateDirectory(TempDirectory);
        }
    }
}
