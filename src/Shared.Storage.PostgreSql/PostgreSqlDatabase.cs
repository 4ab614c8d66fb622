/*
 * Represents one PostgreSQL database as two delegates, one that opens a connection and one that
 * hands it back. Connections and transactions carry the release delegate, so disposing them
 * returns the IDbConnection by the same route that produced it, either to a pool or straight to
 * disposal. Explicit interface methods expose the typed results as ISqlDatabase abstractions.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.PostgreSql
{
    public class PostgreSqlDatabase : ISqlDatabase
    {
        private readonly Func<CancellationToken, Task<IDbConnection>> _openConnectionAsync;
        private readonly Action<IDbConnection> _releaseConnection;

        public PostgreSqlDatabase(Func<CancellationToken, Task<IDbConnection>> openConnectionAsync, Action<IDbConnection> releaseConnection)
        {
            _openConnectionAsync = openConnectionAsync;
            _releaseConnection = releaseConnection;
        }

        /// <summary>
        /// These forward to the public methods, so callers that hold the concrete type get the
        /// PostgreSQL wrapper types.
        /// </summary>
        async Task<IDatabaseConnection> ISqlDatabase.OpenConnectionAsync(CancellationToken cancellationToken)
        {
            return await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        }

        async Task<IDatabaseTransaction> ISqlDatabase.StartTransactionAsync(CancellationToken cancellationToken)
        {
            return await StartTransactionAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<PostgreSqlDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
        {
            var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
            return new PostgreSqlDatabaseConnection(this, connection, _releaseConnection);
        }

        public async Task<PostgreSqlDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
        {
            var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var transaction = connection.BeginTransaction();
                // Cancellation is checked after the transaction starts. A cancel at that point
                // lands in the catch below, so the connection is still released.
                cancellationToken.ThrowIfCancellationRequested();

                return new PostgreSqlDatabaseTransaction(this, transaction, _releaseConnection);
            }
            catch (Exception)
            {
                // A failure while releasing is logged and swallowed, so that the rethrow below
                // passes on the original exception with its stack trace.
                try { _releaseConnection(connection); }
                catch (Exception exc) { ApplicationLog.WriteError(exc); }

                throw;
            }
        }
    }
}
