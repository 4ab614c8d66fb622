/*
 * Connects a PostgreSQL database to the updater-provider contract used when initializing and
 * upgrading a schema. The constructor resolves the database once through the provider and derives
 * a key and a display name from the connection string. The connection and transaction methods
 * block on the async database calls. Existence is probed by opening a connection, and a missing
 * catalog is reported as false. The database is never created here, backup is a no-op, and version
 * decisions are delegated to SqlUpgradeHelper.
 */
using System;
using System.Threading;
using Npgsql;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.PostgreSql.DatabaseInitialization
{
    public class PostgreSqlDatabaseUpdateProvider : IDatabaseUpdaterProvider
    {
        private readonly PostgreSqlDatabase _database;

        public string DatabaseKey { get; }
        public string DatabaseName { get; }

        public PostgreSqlDatabaseUpdateProvider(PostgreSqlDatabaseProvider databaseProvider, string connectionString)
        {
            _database = databaseProvider.GetDatabase(connectionString, false);
            // The key is the whole connection string behind a "postgresql:" prefix, so two
            // providers built from the same string get the same key.
            DatabaseKey = "postgresql:" + connectionString;
            DatabaseName = CreateDatabaseName(connectionString);
        }

        public IDatabaseConnection OpenConnection()
        {
            // Blocking on Result wraps any failure in an AggregateException, which is the shape
            // the filter in DatabaseExists expects.
            return _database.OpenConnectionAsync(CancellationToken.None).Result;
        }

        public IDatabaseQueryable StartUpdate()
        {
            return _database.StartTransactionAsync(CancellationToken.None).Result;
        }

        /// <summary>
        /// The argument must be the transaction returned by StartUpdate; any other
        /// IDatabaseQueryable fails the cast.
        /// </summary>
        public void CommitUpdate(IDatabaseQueryable queryable)
        {
            ((PostgreSqlDatabaseTransaction)queryable).Commit();
        }

        public bool DatabaseExists()
        {
            try
            {
                // The connection is opened and disposed at once as a probe; only the
                // invalid-catalog-name error gives false, and any other failure propagates.
                using (OpenConnection())
                {
                }
            }
            catch (AggregateException x) when (x.InnerException is PostgresException { SqlState: PostgresErrorCodes.InvalidCatalogName })
            {
                return false;
            }

            return true;
        }

        public void CreateDatabase()
        {
            if (DatabaseExists())
                return;

            // Reached only when the probe reports the database missing, so the call succeeds only
            // when there is nothing to create.
            throw new InvalidOperationException("Database needs to be created manually.");
        }

        public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
        {
            // The instance returns itself as its own backup, so SwitchDatabaseWithTemporaryBackup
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

        private string CreateDatabaseName(string connectionString)
        {
            try
            {
                var builder = new NpgsqlConnectionStringBuilder(connectionString);
                // For example, "Host=db1;Database=app" yields "db1, app".
                return $"{builder.Host}, {builder.Database}";
            }
            catch
            {
                // A connection string that cannot be parsed gives this placeholder, so the
                // constructor does not throw because of the name.
                return "(invalid connection string)";
            }
        }
    }
}
