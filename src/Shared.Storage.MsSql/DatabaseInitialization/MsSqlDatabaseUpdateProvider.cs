/*
 * Adapts one SQL Server database, identified by its connection string, to the updater-provider
 * contract used while initializing and upgrading a schema. Connections and serializable
 * transactions come from a database obtained once from MsSqlDatabaseProvider, and the async calls
 * are blocked on synchronously. The existence probe opens a connection and, as a side effect,
 * turns on snapshot isolation when it is off. Creation and backup are not performed here:
 * CreateDatabase only checks existence, and the backup members return this instance or do nothing.
 * Version checks and upgrader selection are passed through to SqlUpgradeHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;

namespace Shared.Storage.MsSql.DatabaseInitialization
{
    public class MsSqlDatabaseUpdateProvider : IDatabaseUpdaterProvider
    {
        /// <summary>
        /// SqlException.Number that DatabaseExists treats as meaning the catalog is missing rather
        /// than as a failure.
        /// </summary>
        private const int CannotOpenDatabase = 4060;

        private readonly string _connectionString;
        private readonly MsSqlDatabase _database;
        
        public string DatabaseKey { get; }

        public string DatabaseName { get; }

        public MsSqlDatabaseUpdateProvider(MsSqlDatabaseProvider databaseProvider, string connectionString)
        {
            _connectionString = connectionString;
            _database = databaseProvider.GetDatabase(connectionString, false);

            // The key embeds the whole connection string, so providers built from the same string
            // get equal keys.
            DatabaseKey = "mssql:" + connectionString;
            // Display text only, for example "Data Source=srv;Initial Catalog=Db" gives "srv, Db".
            DatabaseName = CreateDatabaseName(connectionString);
        }

        public IDatabaseConnection OpenConnection()
        {
            // Blocking on Result wraps any failure in AggregateException, which is why
            // DatabaseExists filters on AggregateException and not on SqlException directly.
            return _database.OpenConnectionAsync(CancellationToken.None).Result;
        }

        public IDatabaseQueryable StartUpdate()
        {
            // The returned queryable is a serializable transaction; it must be handed back to
            // CommitUpdate to take effect.
            return _database.StartTransactionAsync(IsolationLevel.Serializable, CancellationToken.None).Result;
        }

        /// <summary>
        /// The cast assumes the queryable came from StartUpdate; any other type throws
        /// InvalidCastException.
        /// </summary>
        public void CommitUpdate(IDatabaseQueryable queryable)
        {
            ((MsSqlDatabaseTransaction) queryable).Commit();
        }

        public bool DatabaseExists()
        {
            try
            {
                using (var connection = OpenConnection())
                {
                    // Checks the catalog named by Initial Catalog, which is the one the connection
                    // was opened against.
                    EnsureSnapshotIsolationAllowed(connection, new SqlConnectionStringBuilder(_connectionString).InitialCatalog);
                }
            }
            catch (AggregateException x) when (x.InnerException is SqlException { Number: CannotOpenDatabase })
            {
                // Only the wrapped 4060 error means "missing"; every other failure propagates to
                // the caller.
                return false;
            }

            return true;
        }

        public void CreateDatabase()
        {
            if (!DatabaseExists())
            {
                // No automatic creation: an existing database passes, a missing one stops
                // initialization with this error.
                throw new InvalidOperationException("Database needs to be created manually.");
            }
        }

        public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
        {
            // Returning itself means no copy is made, and SwitchDatabaseWithTemporaryBackup below
            // has nothing to swap.
            return this;
        }

        public virtual void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
        {
        }

        public DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            return SqlUpgradeHelper.CheckDatabaseVersion(latestVersionRow, lastUseRow, updaters);
        }

        public ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            return SqlUpgradeHelper.GetUpgraders(latestVersionRow, lastUseRow, updaters);
        }

        private void EnsureSnapshotIsolationAllowed(IDatabaseConnection connection, string databaseName)
        {
            var snapshotIsolation = ((IDatabaseQueryable) connection).ExecuteScalar(@"select snapshot_isolation_state FROM sys.databases WHERE name = @DatabaseName", DbQueryParameter.Create("DatabaseName", databaseName)).AsInt32();
            // A state of 0 in sys.databases means snapshot isolation is off; a closing bracket in
            // the name is doubled so it stays inside the bracketed identifier.
            if (snapshotIsolation == 0)
            {
                ((IDatabaseQueryable) connection).ExecuteNonQuery($"alter database [{(databaseName ?? "").Replace("]", "]]")}] set allow_snapshot_isolation on");
                ApplicationLog.WriteInfo("Snapshot isolation enabled.");
            }
        }

        private string CreateDatabaseName(string connectionString)
        {
            try
            {
                var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                return $"{connectionStringBuilder.DataSource}, {connectionStringBuilder.InitialCatalog}";
            }
            catch
            {
                // Keeps a malformed connection string from failing the constructor; the error
                // surfaces later when a connection is opened.
                return "(invalid connection string)";
            }
        }
    }
}
