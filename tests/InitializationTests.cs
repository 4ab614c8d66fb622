/*
 * Checks database initialization on SQLite and PostgreSQL. A first run creates the tables and the
 * version rows in the Registry table, and a second run leaves the Registry unchanged. An older
 * reports schema is upgraded with its rows kept, and a newer one makes Initialize throw. Rows and
 * Execute each open and commit their own transaction on the reports database that Reports
 * resolves. Restart disposes the container and builds a second host on the same settings file, on
 * which the test calls Initialize. The last test runs the script updater directly to check how
 * batches are split.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Autofac;
using Npgsql;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Shared;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.PostgreSql;
using Shared.Storage.SQLite;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class InitializationTests
    {
        /// <summary>The reports database (SQLite: ManicTimeReports.db; PostgreSQL: the one database of the settings).</summary>
        private static (ISqlDatabaseProvider Provider, string ConnectionString) Reports(TestHost host, bool postgreSql)
        {
            var settings = host.Container.Resolve<IGlobalAppSettingsSnapshot>();
            return postgreSql
                ? (host.Container.Resolve<PostgreSqlDatabaseProvider>(), settings.GetConnectionString("ActivityReport", DatabaseTypes.Reporting))
                : (host.Container.Resolve<SQLiteDatabaseProvider>(), SQLiteHelper.CreateConnectionString(Path.Combine(settings.DataDir(), "ManicTimeReports.db")));
        }

        /// <summary>
        /// Returns zero when the temp directory doesn't exist yet. The upgrade test compares this
        /// count before and after an upgrade, so backup files left by earlier runs don't affect it.
        /// </summary>
        private static int UpgradeBackups() =>
            Directory.Exists(new TempFileHandler().TempDirectory) ? Directory.GetFiles(new TempFileHandler().TempDirectory, "ManicTimeReports.Upgrade*.Backup*.db").Length : 0;

        private static List<string> Rows(TestHost host, bool postgreSql, string sql)
        {
            var (provider, connectionString) = Reports(host, postgreSql);
            using (var transaction = provider.GetDatabase(connectionString).StartTransactionAsync(CancellationToken.None).Result)
            {
                // Flattens each row to one string with its columns joined by '|'. Byte arrays
                // become hex and other values go through Convert.ToString, which turns DBNull into
                // an empty string, so rows from either provider compare as plain strings.
                var rows = transaction.ExecuteReader(sql, r => string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i] is byte[] b ? Convert.ToHexString(b) : Convert.ToString(r[i]))));
                transaction.Commit();
                return rows;
            }
        }

        private static void Execute(TestHost host, bool postgreSql, string sql)
        {
            var (provider, connectionString) = Reports(host, postgreSql);
            using (var transaction = provider.GetDatabase(connectionString).StartTransactionAsync(CancellationToken.None).Result)
            {
                transaction.ExecuteNonQuery(sql);
                transaction.Commit();
            }
        }

        /// <summary>A host on the same settings (data folder, databases), its container not yet built.</summary>
        private static TestHost Restart(TestHost host)
        {
            host.Container.Dispose();
            return TestHost.Create(File.ReadAllText(Path.Combine(host.Folder, "ManicTimeServerSettings.json")), false);
        }

        private static TestHost Host(bool postgreSql) => postgreSql ? TestHost.PostgreSql() : TestHost.SQLite();

        private const string VersionsSql = "select RegistryKey, Value from Registry where RegistryKey like 'DatabaseVersion/%' order by RegistryKey";

        [Theory, InlineData(false), InlineData(true)]
        public void Initialize_CreatesDatabasesWithTablesAndVersionRows_SecondRunChangesNothing(bool postgreSql)
        {
            using var host = Host(postgreSql);
            // On PostgreSQL neither SQLite file may exist in the data folder; on SQLite both must.
            Assert.All(new[] { "ManicTimeCore.db", "ManicTimeReports.db" }, name => Assert.Equal(!postgreSql, File.Exists(Path.Combine(host.DataDir, name))));
            // Names are lower-cased because PostgreSQL folds unquoted names to lower case, while
            // SQLite keeps them as they were created.
            var tables = Rows(host, postgreSql, postgreSql
                ? "select table_name from information_schema.tables where table_schema = 'public'"
                : "select name from sqlite_master where type = 'table'").Select(t => t.ToLowerInvariant()).ToList();
            Assert.Subset(tables.ToHashSet(), new HashSet<string> { "registry", "sequence", "document", "ar_activity" });
            // The group report tables only need to exist; their exact names are not pinned.
            Assert.Contains(tables, t => t.StartsWith("gr_"));
            Assert.Equal(new[] { "DatabaseVersion/ActivityReport|1.0.1.0", "DatabaseVersion/Document|1.0.1.0", "DatabaseVersion/GroupReport|1.0.0.0", "DatabaseVersion/Sequence|1.0.0.0" },
                Rows(host, postgreSql, VersionsSql));

            // The whole Registry before the restart is the baseline. An equal list after the
            // second Initialize shows that the rerun changed nothing in it.
            var registry = Rows(host, postgreSql, "select * from Registry order by RegistryKey");
            using var again = Restart(host);
            again.Controller.Initialize();
            Assert.Equal(registry, Rows(again, postgreSql, "select * from Registry order by RegistryKey"));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ExistingDatabase_OlderIsUpgradedOnCopyKeepingRows_NewerIsRefused(bool postgreSql)
        {
            using var host = Host(postgreSql);
            Execute(host, postgreSql, "drop index Ar_ActivityId_Index; drop index Ar_Activity_GroupList; drop index Ar_Activity_Time_GroupList; " +
                                   "alter table Ar_Activity drop column SourceId; update Registry set Value = '1.0.0.0' where RegistryKey = 'DatabaseVersion/ActivityReport'; " +
                                   "insert into Sequence(Name, Value) values('kept', 7)");

            // Taken before the restart so that only backups made by this upgrade count in the
            // comparison below.
            var backups = UpgradeBackups();
            using var upgraded = Restart(host);
            upgraded.Controller.Initialize();
            Assert.Contains("DatabaseVersion/ActivityReport|1.0.1.0", Rows(upgraded, postgreSql, VersionsSql));
            Assert.Equal(new[] { "7" }, Rows(upgraded, postgreSql, "select Value from Sequence where Name = 'kept'"));
            // The query only runs if SourceId was added back; count of 0 means no row holds a
            // value in it.
            Assert.Equal(new[] { "0" }, Rows(upgraded, postgreSql, "select count(SourceId) from Ar_Activity"));
            // An upgrade on SQLite is expected to leave exactly one new backup file, and one on
            // PostgreSQL none.
            Assert.Equal(postgreSql ? backups : backups + 1, UpgradeBackups());

            // Sets a GroupReport version above the one the code creates; Initialize must then
            // refuse to run and name that part in its message.
            Execute(upgraded, postgreSql, "update Registry set Value = '9.0.0.0' where RegistryKey = 'DatabaseVersion/GroupReport'");
            using var older = Restart(upgraded);
            var exception = Assert.Throws<InvalidOperationException>(() => older.Controller.Initialize());
            Assert.Contains("'GroupReport'", exception.Message);
        }

        [Fact]
        public void PostgreSqlWithoutConnectionString_GivesTheProvidersMessage()
        {
            using var host = TestHost.Create(@"{""timeline"":{""database"":{""provider"":""SQLite""}},""other"":{""database"":{""provider"":""PostgreSql""}}}", false);
            var exception = Record.Exception(() => host.Controller.Initialize());
            // Walks to the innermost exception so that the check holds however many layers wrap
            // the provider's error.
            while (exception.InnerException != null)
                exception = exception.InnerException;
            Assert.Equal("Sql Server connection string missing at document.database.connectionString", exception.Message);
        }

        [Fact]
        public void PostgreSqlDatabaseThatDoesNotExist_IsToBeCreatedManually()
        {
            // Points the test cluster's connection string at a database named missing. JsonValue
            // encodes it so that quotes or backslashes in it can't break the settings JSON.
            var connectionString = JsonValue.Create(new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("ManicTimeTestPostgreSql")) { Database = "missing" }.ConnectionString).ToJsonString();
            using var host = TestHost.Create($@"{{""document"":{{""database"":{{""provider"":""PostgreSql"",""connectionString"":{connectionString}}}}}," +
                                             @"""other"":{""database"":{""provider"":""SQLite""}},""reporting"":{""database"":{""provider"":""SQLite""}}}", false);
            var exception = Record.Exception(() => host.Controller.Initialize());
            while (exception.InnerException != null)
                exception = exception.InnerException;
            Assert.Equal("Database needs to be created manually.", exception.Message);
        }

        [Fact]
        public void Script_IsRunBatchByBatch_SplitOnGoLines()
        {
            using var host = TestHost.SQLite();
            var (provider, connectionString) = Reports(host, false);
            using (var transaction = provider.GetDatabase(connectionString).StartTransactionAsync(CancellationToken.None).Result)
            {
                // The first script has a column named go inside a line, which must not split it,
                // so only a line that is just go splits. The second starts with a padded
                // upper-case GO on a CRLF line, so an empty leading batch is expected to do no
                // harm.
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0), "create table A (go int);\ngo\ncreate table B (x int)", "  GO \r\ninsert into A values (1)").Update(transaction);
                transaction.Commit();
            }
            // "1|0" means table A holds the one row from the second script and B exists but is
            // empty, so every batch ran.
            Assert.Equal(new[] { "1|0" }, Rows(host, false, "select count(*), (select count(*) from B) from A"));
        }
    }
}
