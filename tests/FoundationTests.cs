using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Database;
using Shared.Storage.Databases;
using Shared.Storage.MsSql;
using Shared.Storage.SQLite;
using Shared.Storage.SQLite.Windows;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Makes a SQLite database file in a new temporary folder with a unique name and returns
        /// its connection string. The folder is not deleted.
        /// </summary>
        private static string NewDatabase()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "Test.db");
            new WindowsSQLiteDatabaseProvider().CreateDatabase(path);
            return SQLiteHelper.CreateConnectionString(path);
        }

        [Fact]
        public void Transaction_keeps_rows_only_when_committed_and_inserts_more_rows_than_a_batch()
        {
            using var provider = new SQLiteDatabaseProvider(new WindowsSQLiteDatabaseProvider());
            var database = provider.GetDatabase(NewDatabase());
            var table = DbTable.Create("Item", DbColumn.Create<int>("Id"), DbColumn.Create<string>("Name"));
            using (var transaction = database.StartTransactionAsync(CancellationToken.None).Result)
            {
                transaction.ExecuteNonQuery("create table Item (Id integer, Name text)");
                // Each object array follows the table's column order, Id then Name, for ids 1 to
                // 12.
                transaction.Insert(table, Enumerable.Range(1, 12).Select(i => new object[] { i, "item " + i }));
                transaction.Commit();
            }
            using (var transaction = database.StartTransactionAsync(CancellationToken.None).Result)
            {
                // This insert's transaction is disposed without Commit. The read below gives only
                // ids 1 to 12, so row 100 was rolled back.
                transaction.ExecuteNonQuery("insert into Item (Id, Name) values (@Id, @Name)", DbQueryParameter.Create("Id", 100), DbQueryParameter.Create<string>("Name", null));
            }

            // Reads through a separate connection outside any transaction, so only committed rows
            // can show.
            using var connection = database.OpenConnectionAsync(CancellationToken.None).Result;
            var rows = connection.ExecuteReader("select Id, Name from Item order by Id", r => (Id: Convert.ToInt32(r["Id"]), Name: (string) r["Name"]));
            Assert.Equal(Enumerable.Range(1, 12), rows.Select(r => r.Id));
            Assert.Equal("item 12", rows.Last().Name);
        }

        [Fact]
        public async Task Pool_opens_no_more_than_its_maximum_and_hands_a_released_connection_out_again()
        {
            var connectionString = NewDatabase();
            var windowsProvider = new WindowsSQLiteDatabaseProvider();
            var opened = 0;
            // The factory counts each connection it opens. In this test the pool hands out at most
            // two connections at once.
            using var pool = new DbConnectionPool(() => { opened++; return windowsProvider.CreateConnection(connectionString); }, 1, 2, TimeSpan.FromMinutes(1), "Test");
            var first = await pool.GetConnectionAsync(CancellationToken.None);
            await pool.GetConnectionAsync(CancellationToken.None);
            // Not awaited: with both connections out, this request stays pending.
            var third = pool.GetConnectionAsync(CancellationToken.None);

            // The request is still waiting after 200 ms. Releasing the first connection completes
            // it with that same connection, and no third connection is opened.
            Assert.False(third.Wait(200));
            pool.ReleaseConnection(first);
            Assert.Same(first, await third);
            Assert.Equal(2, opened);
        }

        [Fact]
        public async Task Lock_service_lets_one_holder_of_a_key_in_and_times_out_the_next()
        {
            var lockService = new LockService();
            // The "sequence" lock is held without a using block and released later by Dispose.
            var holder = await lockService.LockSingleAsync("sequence", TimeSpan.FromSeconds(1), CancellationToken.None);
            // Another key is granted while "sequence" is held, so locks on different keys do not
            // block each other.
            using (await lockService.LockSingleAsync("other", TimeSpan.FromSeconds(1), CancellationToken.None))
            {
                // A second request for a held key fails with TimeoutException after its 100 ms.
                await Assert.ThrowsAsync<TimeoutException>(() => lockService.LockSingleAsync("sequence", TimeSpan.FromMilliseconds(100), CancellationToken.None));
            }
            // Once the holder is disposed, the key can be taken again.
            holder.Dispose();
            (await lockService.LockSingleAsync("sequence", TimeSpan.FromMilliseconds(100), CancellationToken.None)).Dispose();
        }

        [Fact]
        public void Settings_read_the_database_setting_then_its_type_then_null()
        {
            var path = Path.Combine(Path.GetTempPath(), "mts-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, @"{ ""activityReport"": { ""database"": { ""connectionString"": ""Host=a"" } },
                ""reporting"": { ""database"": { ""connectionString"": ""Host=r"" } } }");
            // The file has a section for activityReport and one for the reporting database type,
            // with the settings names in camel case.
            var settings = new GlobalAppSettings(path);

            // A name with its own database section gets that section's connection string, even
            // though the reporting type has one too.
            Assert.Equal("Host=a", settings.GetConnectionString("ActivityReport", DatabaseTypes.Reporting));
            // GroupReport has no section of its own, so the Reporting type's connection string is
            // used.
            Assert.Equal("Host=r", settings.GetConnectionString("GroupReport", DatabaseTypes.Reporting));
            // A name with no section and a type with no section give null.
            Assert.Null(settings.GetConnectionString("Timeline", DatabaseTypes.Other));
        }
    }

    /// <summary>
    /// Runs after the parallel tests: once SqlClient is loaded, the SQLite registration's scan of every loaded type meets one of its types that does not load on this runtime.
    /// </summary>
    [CollectionDefinition(nameof(SqlServerClientTests), DisableParallelization = true)]
    public class SqlServerClientCollection
    {
    }

    /// <summary>
    /// Puts the class in the collection declared above, which runs with parallelization disabled.
    /// </summary>
    [Collection(nameof(SqlServerClientTests))]
    public class SqlServerClientTests
    {
        [Fact]
        public void Null_binary_goes_to_SQL_Server_as_varbinary_through_parameters_and_inserts()
        {
            var command = new SqlCommand();
            byte[] icon = null;
            // The transaction wraps a proxy transaction whose connection and commands all share
            // the one SqlCommand, so every parameter made lands in command.Parameters.
            using (var transaction = new MsSqlDatabaseTransaction(null, NoServer.Create<IDbTransaction>(command), c => { }))
            {
                // The null icon is typed byte[] through the generic argument. A null value cannot
                // give its type, so VarBinary must come from the declared type.
                transaction.ExecuteNonQuery("update", DbQueryParameter.Create("Icon", icon), DbQueryParameter.Create("Name", "name"));
                // In the insert, both nulls get their types from the table's columns: byte[] for
                // Icon and string for Name.
                transaction.Insert(DbTable.Create("T", DbColumn.Create<byte[]>("Icon"), DbColumn.Create<string>("Name")), new[] { new object[] { null, null } });
            }

            // The four parameters in order: two from ExecuteNonQuery, then two from Insert. Null
            // binary maps to VarBinary and strings to NVarChar.
            Assert.Equal(new[] { SqlDbType.VarBinary, SqlDbType.NVarChar, SqlDbType.VarBinary, SqlDbType.NVarChar },
                command.Parameters.Cast<SqlParameter>().Select(p => p.SqlDbType));
        }

        /// <summary>
        /// A transaction, connection and command that run nothing: the command's parameters are made on a real SqlCommand, no server needed.
        /// </summary>
        public class NoServer : DispatchProxy
        {
            /// <summary>
            /// The command shared by the proxy and by every proxy it creates.
            /// </summary>
            private SqlCommand _command;

            /// <summary>
            /// DispatchProxy.Create makes an object of NoServer that implements interface T. The
            /// cast through object reaches its field, since T is unconstrained.
            /// </summary>
            public static T Create<T>(SqlCommand command)
            {
                var proxy = DispatchProxy.Create<T, NoServer>();
                ((NoServer) (object) proxy)._command = command;
                return proxy;
            }

            /// <summary>
            /// Routes calls by member name. Getting the connection or creating a command returns a
            /// new proxy over the same SqlCommand, and parameters are real SqlParameters on it. Any
            /// other call returns a default: a new value-type instance such as 0 or false, or null
            /// for reference types and void.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "get_Connection" => Create<IDbConnection>(_command),
                "CreateCommand" => Create<IDbCommand>(_command),
                "CreateParameter" => _command.CreateParameter(),
                "get_Parameters" => _command.Parameters,
                _ => method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null
            };
        }
    }
}
