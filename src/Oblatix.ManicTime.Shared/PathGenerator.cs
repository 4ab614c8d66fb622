using System.IO;

namespace Oblatix.ManicTime.Shared
{
    public static class PathGenerator
    {
        /// <summary>
        /// Inserts the suffix before the extension of the path and, while such a file exists, a number after it.
        /// </summary>
        public static string GetNextFreeFilePath(string path, string suffix)
        {
            var directory = Path.GetDirectoryName(path) ?? "";
            var name = Path.GetFileNameWithoutExtension(path) + suffix;
            var extension = Path.GetExtension(path);
            var candidate = Path.Combine(directory, name + extension);
            for (var i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
            {
                candidate = Path.Combine(directory, name + i + extension);
            }
            return candidate;
        }
    }
}
