/*
 * Wraps an ADO.NET connection for an SQLiteDatabase. When DisposeConnection is called, the
 * connection is handed to the caller-supplied release callback rather than disposed here, so its
 * owner decides what happens to it.
 */
using System;
using System.Data;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite
{
	public class SQLiteDatabaseConnection : DatabaseConnection
	{
		private readonly Action<IDbConnection> _releaseConnection;

		public SQLiteDatabaseConnection(SQLiteDatabase database, IDbConnection connection, Action<IDbConnection> releaseConnection)
			: base(database, connection)
		{
			_releaseConnection = releaseConnection;
		}

		protected override void DisposeConnection(IDbConnection connection)
		{
			_releaseConnection(connection);
		}
	}
}
