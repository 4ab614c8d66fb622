using System;
using System.IO;

namespace Oblatix.ManicTime.Shared
{
    public static class Paths
    {
        private static string _applicationSettingsDir;

        public static string ApplicationDir
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string ApplicationSettingsDir
        {
            get { return _applicationSettingsDir ?? ApplicationDir; }
            set { _applicationSettingsDir = value; }
        }

        public static string GetAbsolutePath(string path)
        {
            return Path.GetFullPath(Path.Combine(ApplicationSettingsDir, path));
        }
    }
}
