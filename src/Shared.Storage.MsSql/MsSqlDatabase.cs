using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.MsSql
{
    public class MsSqlDatabase : ISqlDatabase
    {
        private readonly Func<CancellationToken, Task<IDbConnection>> _openConnectionAsync;
        private readonly Action<IDbConnection> _releaseConnection;

        public MsSqlDatabase(Func<CancellationToken, Task<IDbConnection>> openConnectionAsync, Action<IDbConnection> releaseConnection)
        {
            _openConnectionAsync = openConnectionAsync;
            _releaseConnection = releaseConnection;
        }

        async Task<IDatabaseConnection> ISqlDatabase.OpenConnectionAsync(CancellationToken cancellationToken)
        {
            return await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        }

        async Task<IDatabaseTransaction> ISqlDatabase.StartTransactionAsync(CancellationToken cancellationToken)
        {
            return await StartTransactionAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<MsSqlDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
        {
            var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
            return new MsSqlDatabaseConnection(this, connection, _releaseConnection);
        }

        /// <summary>
        /// A transaction at snapshot isolation, which the database updater allows on the database.
        /// </summary>
        public Task<MsSqlDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
        {
            return StartTransactionAsync(IsolationLevel.Snapshot, cancellationToken);
        }

        public async Task<MsSqlDatabaseTransaction> StartTransactionAsync(IsolationLevel isolationLevel, CancellationToken cancellationToken)
        {
            var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var transaction = connection.BeginTransaction(isolationLevel);
                cancellationToken.ThrowIfCancellationRequested();

                return new MsSqlDatabaseTransaction(this, transaction, _releaseConnection);
            }
            catch (Exception)
            {
                try { _releaseConnection(connection); }
                catch (Exception exc) { ApplicationLog.WriteError(exc); }

                throw;
            }
        }
    }
}
