/*
 * Creates PostgreSqlDatabase instances from connection strings. Each one is backed either by a
 * cached DbConnectionPool for that string or by a new NpgsqlConnection opened on each request.
 * Pools are keyed by the exact connection string and disposed when the provider is disposed, after
 * which pooled requests throw. The provider also reports PostgreSQL integrity constraint
 * violations as a distinct exception type.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Npgsql;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.PostgreSql
{
    public class PostgreSqlDatabaseProvider : ISqlDatabaseProvider, IDisposable
    {
        private readonly ConcurrentDictionary<string, DbConnectionPool> _connectionPools = new ConcurrentDictionary<string, DbConnectionPool>();
        private readonly object _syncRoot = new object();
        private bool _isDisposed;

        ISqlDatabase ISqlDatabaseProvider.GetDatabase(string connectionString)
        {
            return GetDatabase(connectionString);
        }

        public SqlDatabaseExceptionType? GetExceptionType(Exception ex)
        {
            // Class 23: integrity constraint violation
            if (ex is PostgresException postgresException && postgresException.SqlState.StartsWith("23", StringComparison.Ordinal))
                return SqlDatabaseExceptionType.Constraint;

            return null;
        }

        public PostgreSqlDatabase GetDatabase(string connectionString, bool useConnectionPool = true)
        {
            if (useConnectionPool)
            {
                DbConnectionPool connectionPool;
                lock (_syncRoot)
                {
                    // Checking inside the same lock that Dispose takes stops a new pool from being
                    // added after the cached pools have been disposed.
                    if (_isDisposed)
                        throw new ObjectDisposedException("", "Database factory has been disposed");
                    // The key is the exact string, so two strings that differ only in spacing or
                    // key order get separate pools.
                    connectionPool = _connectionPools.GetOrAdd(connectionString, CreateConnectionPool);
                }
                return new PostgreSqlDatabase(connectionPool.GetConnectionAsync, connectionPool.ReleaseConnection);
            }

            // The unpooled path is not tracked by the provider. Each open creates a new
            // connection, and releasing it disposes that connection.
            return new PostgreSqlDatabase(
                async ct =>
                {
                    var connection = new NpgsqlConnection(connectionString);
                    try
                    {
                        await connection.OpenAsync(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        // A connection that failed to open is disposed before the exception is
                        // rethrown.
                        await connection.DisposeAsync().ConfigureAwait(false);
                        throw;
                    }
                    return connection;
                },
                c => c.Dispose());
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                // Later calls to Dispose return here without doing anything.
                if (_isDisposed)
                    return;

                _connectionPools.Values.Each(cp => cp.Dispose());
                _isDisposed = true;
            }
        }

        private static DbConnectionPool CreateConnectionPool(string connectionString)
        {
            // The pool gets a factory for unopened connections and the database name parsed from
            // the connection string.
            return new DbConnectionPool(
                () => new NpgsqlConnection(connectionString),
                1, 10, TimeSpan.FromMinutes(1),
                new NpgsqlConnectionStringBuilder(connectionString).Database);
        }
    }
}
