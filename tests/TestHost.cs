/*
 * Builds a server controller for a test from a settings JSON string. Each host gets a new folder
 * in the temp directory and writes the settings file there, with dataDir defaulting to the
 * folder's Data subfolder, then optionally runs Initialize. SQLite and PostgreSql give the two
 * standard setups, and PostgreSql first creates a fresh database on the cluster named by an
 * environment variable. Dispose releases the controller's container and removes the folder.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Autofac;
using Npgsql;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Shared;

namespace ManicTimeServer.Tests
{
    /// <summary>
    /// The program's controller initialized from a settings file in a folder of its own (dataDir: its Data folder).
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public string Folder { get; }
        public string DataDir => Path.Combine(Folder, "Data");
        public WebHostController Controller { get; }
        /// <summary>
        /// Dispose reads this with ?., so a host whose container was never built can still be
        /// disposed.
        /// </summary>
        public IContainer Container => Controller.Container;

        private TestHost(string settingsJson, bool initialize)
        {
            // A GUID-named folder per host keeps hosts, and tests run side by side, apart.
            Folder = Path.Combine(Path.GetTempPath(), "mts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var settings = JsonNode.Parse(settingsJson).AsObject();
            // ??= keeps a dataDir the JSON already holds; Restart depends on this to reuse the
            // first host's data folder.
            settings["dataDir"] ??= DataDir;
            var settingsPath = Path.Combine(Folder, "ManicTimeServerSettings.json");
            File.WriteAllText(settingsPath, settings.ToJsonString());
            Controller = new WebHostController(new GlobalAppSettings(settingsPath));
            if (initialize)
                Controller.Initialize();
        }

        public static TestHost Create(string settingsJson, bool initialize = true) => new TestHost(settingsJson, initialize);

        /// <summary>Every connection on SQLite.</summary>
        public static TestHost SQLite() =>
            Create(@"{""other"":{""database"":{""provider"":""SQLite""}},""reporting"":{""database"":{""provider"":""SQLite""}}}");

        /// <summary>Document, change-log index and reports on a new PostgreSQL database; the timeline on SQLite.</summary>
        public static TestHost PostgreSql()
        {
            var connectionString = JsonValue.Create(CreatePostgreSqlDatabase()).ToJsonString();
            // The timeline gets its own SQLite file in the temp directory, outside the host
            // folder, and its connection string is JSON-encoded before it is spliced into the
            // settings.
            var timeline = JsonValue.Create("Data Source=" + Path.Combine(Path.GetTempPath(), "mts-" + Guid.NewGuid().ToString("N") + ".db")).ToJsonString();
            return Create($@"{{""timeline"":{{""database"":{{""provider"":""SQLite"",""connectionString"":{timeline}}}}}," +
                          $@"""other"":{{""database"":{{""provider"":""PostgreSql"",""connectionString"":{connectionString}}}}}," +
                          $@"""reporting"":{{""database"":{{""provider"":""PostgreSql"",""connectionString"":{connectionString}}}}}}}");
        }

        /// <summary>
        /// A new empty database on the test cluster that the test command starts (ManicTimeTestPostgreSql).
        /// </summary>
        public static string CreatePostgreSqlDatabase()
        {
            var server = Environment.GetEnvironmentVariable("ManicTimeTestPostgreSql")
                ?? throw new InvalidOperationException("ManicTimeTestPostgreSql is not set: run the tests with tests/run.sh.");
            // Only lower-case letters, digits and underscore, so the name needs no quoting in the
            // create statement and PostgreSQL keeps it as written.
            var name = "test_" + Guid.NewGuid().ToString("N");
            using (var connection = new NpgsqlConnection(server))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "create database " + name;
                    command.ExecuteNonQuery();
                }
            }
            // Pooling is off so that closing a connection to the test database closes it rather
            // than leaving it idle in a pool.
            return new NpgsqlConnectionStringBuilder(server) { Database = name, Pooling = false }.ConnectionString;
        }

        public void Dispose()
        {
            Container?.Dispose();
            // An IOException, such as a file still in use, leaves the folder behind without
            // failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
