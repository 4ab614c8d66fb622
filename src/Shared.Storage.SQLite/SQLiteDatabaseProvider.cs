/*
 * Hands out SQLiteDatabase instances for a connection string. Each instance draws either on a pool
 * shared per connection string, or on fresh connections that are opened on a worker thread and
 * disposed on release. Pools are created lazily and cached. Creation and disposal share one lock,
 * so no pool can be added once Dispose has disposed the existing ones. Creating connections,
 * mapping exceptions and finding the database path are left to the platform-specific provider.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Database;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite
{
	public class SQLiteDatabaseParameters
	{
		public string ConnectionString { get; private set; }

		public bool UseConnectionPool { get; private set; }

		public SQLiteDatabaseParameters(string connectionString, bool useConnectionPool)
		{
			this.ConnectionString = connectionString;
			this.UseConnectionPool = useConnectionPool;
		}
	}

	public class SQLiteDatabaseProvider : ISqlDatabaseProvider, IDisposable
	{
		private readonly ISQLiteDatabaseProvider _databaseProvider;
		/// <summary>
		/// Keys are the exact connection-string text under ordinal comparison, so two spellings of
		/// the same file get separate pools.
		/// </summary>
		private readonly ConcurrentDictionary<string, DbConnectionPool> _connectionPools = new ConcurrentDictionary<string, DbConnectionPool>();
		private readonly object _syncRoot = new object();

		private bool _isDisposed = false;

		public SQLiteDatabaseProvider(ISQLiteDatabaseProvider databaseProvider)
		{
			_databaseProvider = databaseProvider;
		}

		ISqlDatabase ISqlDatabaseProvider.GetDatabase(string connectionString)
		{
			return GetDatabase(connectionString);
		}

		public SqlDatabaseExceptionType? GetExceptionType(Exception ex)
		{
			return _databaseProvider.GetExceptionType(ex);
		}

		public SQLiteDatabase GetDatabase(string connectionString, bool useConnectionPool = true)
		{
			if (useConnectionPool)
			{
				DbConnectionPool connectionPool;
				// The lock keeps the disposed check and GetOrAdd atomic with respect to Dispose.
				lock (_syncRoot)
				{
					if (_isDisposed)
						throw new ObjectDisposedException("", "Database factory has been disposed");
					connectionPool = _connectionPools.GetOrAdd(connectionString, CreateConnectionPool);
				}
				// The SQLiteDatabase is new on each call, but its delegates are bound to the
				// shared pool.
				return new SQLiteDatabase(connectionPool.GetConnectionAsync, connectionPool.ReleaseConnection);
			}
			else
			{
				return new SQLiteDatabase(
					ct => Task.Run(() =>
					{
						var c = _databaseProvider.CreateConnection(connectionString);
						try
						{
							c.Open();
						}
						catch
						{
							// A connection that fails to open is disposed before the error
							// propagates, so it is not left behind.
							c.Dispose();
							throw;
						}
						return c;
					}, ct),
					c => c.Dispose());
			}
		}

		public void Dispose()
		{
			lock (_syncRoot)
			{
				if (_isDisposed)
					return;

				// The pools are disposed but stay in the dictionary; the flag is what blocks later
				// GetDatabase calls.
				_connectionPools.Values.Each(cp => cp.Dispose());

				_isDisposed = true;
			}
		}

		private DbConnectionPool CreateConnectionPool(string connectionString)
		{
			// The pool is named after the database file without its extension; a path ending in
			// Core.db gives the name Core.
			return new DbConnectionPool(
				() => _databaseProvider.CreateConnection(connectionString),
				1, 10, TimeSpan.FromMinutes(1),
				Path.GetFileNameWithoutExtension(_databaseProvider.GetDatabasePath(connectionString)));
		}
	}
}
