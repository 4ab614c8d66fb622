using System;
using System.IO;

namespace Oblatix.ManicTime.Shared.Logging
{
    /// <summary>
    /// Appends to ManicTimeServer.log in the settings folder.
    /// </summary>
    public static class ApplicationLog
    {
        private static readonly object _syncRoot = new object();

        public static void WriteInfo(string message)
        {
            Write("INFO", message);
        }

        public static void WriteError(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        private static void Write(string level, string message)
        {
            lock (_syncRoot)
            {
                try
                {
                    File.AppendAllText(Path.Combine(Paths.ApplicationSettingsDir, "ManicTimeServer.log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
