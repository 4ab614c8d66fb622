/*
 * Wraps an ADO.NET transaction for an SQLiteDatabase. When DisposeConnection is called, the
 * connection goes to the caller's release callback rather than being disposed here. Insert batches
 * are capped at 5 rows and query batches at 1.
 */
using System;
using System.Data;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite.Windows
{
	public class SQLiteDatabaseTransaction : DatabaseTransaction
	{
		private readonly Action<IDbConnection> _releaseConnection;

		public SQLiteDatabaseTransaction(SQLiteDatabase database, IDbTransaction transaction, Action<IDbConnection> releaseConnection)
			: base(database, transaction)
		{
			_releaseConnection = releaseConnection;
		}

		protected override void DisposeConnection(IDbConnection connection)
		{
			_releaseConnection(connection);
		}

		/// <summary>
		/// Derived classes set the batch limits: at most 5 rows per multi-row insert, and queries
		/// are split into batches of 1.
		/// </summary>
		protected override int MaxInsertBatchSize
		{
			get
			{
				return 5;
			}
		}

		protected override int QueryBatchSize
		{
			get
			{
				return 1;
			}
		}
	}
}
