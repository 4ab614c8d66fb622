/*
 * Reads the JSON settings file once and answers lookups from a cloned root, which stays usable
 * after the parsed document is disposed.
 */
using System.IO;
using System.Text.Json;

namespace Oblatix.ManicTime.Shared
{
    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        private readonly JsonElement _root;

        public string Url { get; }

        public bool DemoMode { get; }

        public GlobalAppSettings(string settingsFilePath)
        {
            using (var document = JsonDocument.Parse(File.ReadAllText(settingsFilePath)))
            {
                _root = document.RootElement.Clone();
            }
            Url = GetString(_root, "url") ?? "http://localhost:8080/";
            // Only a JSON true literal turns demo mode on; the string "true" does not.
            DemoMode = _root.TryGetProperty("demoMode", out var demoMode) && demoMode.ValueKind == JsonValueKind.True;
        }

        public string GetDatabaseSetting(string databaseName, string databaseType, string setting)
        {
            // "GroupReport" becomes "groupReport", so the lookup tries
            // groupReport.database.provider and then the section named by the type.
            var camelCaseName = char.ToLowerInvariant(databaseName[0]) + databaseName.Substring(1);
            return GetString(_root, camelCaseName, "database", setting) ?? GetString(_root, databaseType, "database", setting);
        }

        public string GetConnectionString(string databaseName, string databaseType)
        {
            return GetDatabaseSetting(databaseName, databaseType, "connectionString");
        }

        public string DataDir()
        {
            // A missing dataDir means "Data". The folder is resolved to an absolute path and
            // created on every call.
            var dataDir = Paths.GetAbsolutePath(GetString(_root, "dataDir") ?? "Data");
            Directory.CreateDirectory(dataDir);
            return dataDir;
        }

        private static string GetString(JsonElement element, params string[] path)
        {
            foreach (var name in path)
            {
                // A missing step, or a step through a non-object, gives null. A final value that
                // is a number or a boolean also gives null.
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
                {
                    return null;
                }
            }
            return element.ValueKind == JsonValueKind.String ? element.GetString() : null;
        }
    }
}
