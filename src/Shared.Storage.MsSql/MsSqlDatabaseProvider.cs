using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.MsSql
{
    public class MsSqlDatabaseProvider : ISqlDatabaseProvider, IDisposable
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
            // 2627: unique constraint, 2601: unique index, 547: foreign key or check constraint
            if (ex is SqlException sqlException && (sqlException.Number == 2627 || sqlException.Number == 2601 || sqlException.Number == 547))
            {
                return SqlDatabaseExceptionType.Constraint;
            }

            return null;
        }

        public MsSqlDatabase GetDatabase(string connectionString, bool useConnectionPool = true)
        {
            if (useConnectionPool)
            {
                DbConnectionPool connectionPool;
                lock (_syncRoot)
                {
                    if (_isDisposed)
                        throw new ObjectDisposedException("", "Database factory has been disposed");
                    connectionPool = _connectionPools.GetOrAdd(connectionString, CreateConnectionPool);
                }
                return new MsSqlDatabase(connectionPool.GetConnectionAsync, connectionPool.ReleaseConnection);
            }

            return new MsSqlDatabase(
                async ct =>
                {
                    var connection = new SqlConnection(connectionString);
                    try
                    {
                        await connection.OpenAsync(ct).ConfigureAwait(false);
                    }
                    catch
                    {
                        connection.Dispose();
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
                if (_isDisposed)
                    return;

                _connectionPools.Values.Each(cp => cp.Dispose());
                _isDisposed = true;
            }
        }

        private static DbConnectionPool CreateConnectionPool(string connectionString)
        {
            return new DbConnectionPool(
                () => new SqlConnection(connectionString),
                1, 10, TimeSpan.FromMinutes(1),
                new SqlConnectionStringBuilder(connectionString).InitialCatalog);
        }
    }
}
