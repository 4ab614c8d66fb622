/*
 * Wraps two delegates, one opening a connection asynchronously and one releasing it, so a single
 * class serves both pooled and unpooled connections. Each public method gets a connection from the
 * open delegate and passes the release delegate to the connection or transaction wrapper it
 * returns. The explicit ISqlDatabase members only await those methods and upcast their results.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.SQLite.Windows;

namespace Shared.Storage.SQLite
{
	public class SQLiteDatabase : ISqlDatabase
	{
		private readonly Func<CancellationToken, Task<IDbConnection>> _openConnectionAsync;
		private readonly Action<IDbConnection> _releaseConnection;

		public SQLiteDatabase(Func<CancellationToken, Task<IDbConnection>> openConnectionAsync, Action<IDbConnection> releaseConnection)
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

		public async Task<SQLiteDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken)
		{
			var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
			// The release delegate goes with the connection so the wrapper can return it to
			// wherever it came from.
			return new SQLiteDatabaseConnection(this, connection, _releaseConnection);
		}

		public async Task<SQLiteDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
		{
			var connection = await _openConnectionAsync(cancellationToken).ConfigureAwait(false);
			try
			{
				// If BeginTransaction or the cancellation check throws, the catch below releases
				// the connection, so it is not held.
				var transaction = connection.BeginTransaction();
				// Ensure cancel request is still valid as it might took long to get a connection
				cancellationToken.ThrowIfCancellationRequested();

				return new SQLiteDatabaseTransaction(this, transaction, _releaseConnection);
			}
			catch (Exception)
			{
				// If we fail to create database transaction, release opened connection
				try { _releaseConnection(connection); }
				catch (Exception exc) { ApplicationLog.WriteError(exc); }

				// A bare throw keeps the original exception; a failure while releasing is only
				// logged, so it cannot hide the first error.
				throw;
			}
		}
	}
}
