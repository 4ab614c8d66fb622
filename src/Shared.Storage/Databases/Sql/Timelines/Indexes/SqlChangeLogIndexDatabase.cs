/*
 * Wraps one SQL database, opened from the provider's connection string, and runs the dialect's
 * change-log index SQL on queryables that callers pass in. Index-specific classes call
 * GetIndexTable before each statement; it builds the table name and runs that index's create
 * script with the name substituted. The other members list index tables, check for rows, drop a
 * table, and start transactions on the wrapped database.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;
using Shared.Storage.Timelines.ChangeLogs.Indexes;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	/// <summary>
	/// Runs the common change-log index SQL of a dialect; an index table is created, when absent, as it is used.
	/// </summary>
	public class SqlChangeLogIndexDatabase : IChangeLogIndexDatabase
	{
		private readonly ISqlDatabase _database;
		private readonly ISqlChangeLogIndexDatabaseProvider _databaseProvider;

		public SqlDocumentDatabase DocumentDatabase { get; }

		public SqlChangeLogIndexDatabase(SqlDocumentDatabase documentDatabase, ISqlDatabaseProvider database, ISqlChangeLogIndexDatabaseProvider databaseProvider)
		{
			DocumentDatabase = documentDatabase;
			// The database is resolved once here; only StartTransactionAsync uses it, while the
			// other methods run on whatever queryable they are given.
			_database = database.GetDatabase(databaseProvider.ConnectionString);
			_databaseProvider = databaseProvider;
		}

		public Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
		{
			return _database.StartTransactionAsync(cancellationToken);
		}

		public string GetChangeLogIndexTableName(string changeLogKey, string indexName)
		{
			return _databaseProvider.GetChangeLogIndexTableName(changeLogKey, indexName);
		}

		public bool ChangeLogIndexRowsExist(IDatabaseQueryable queryable, string changeLogKey, string indexName)
		{
			// True when the scalar query yields any non-null value; a query that returns no row
			// gives null and so false.
			return queryable.ExecuteScalar(_databaseProvider.ChangeLogIndexRowsExistSql(changeLogKey, indexName)) != null;
		}

		public List<string> GetChangeLogIndexTables(IDatabaseQueryable queryable)
		{
			return queryable.ExecuteReader(_databaseProvider.GetChangeLogIndexTablesSql(), r => Convert.ToString(r[0]));
		}

		public void DeleteTable(IDatabaseQueryable queryable, string tableName)
		{
			queryable.ExecuteNonQuery(_databaseProvider.DeleteTableSql(tableName));
		}

		/// <summary>
		/// The index's table of the change log, created first, when absent, by <paramref name="indexTableProvider"/>'s script ({TableName}).
		/// </summary>
		public string GetIndexTable(IDatabaseQueryable queryable, string changeLogKey, string indexName, ISqlChangeLogIndexTableProvider indexTableProvider)
		{
			var tableName = GetChangeLogIndexTableName(changeLogKey, indexName);
			// The script runs on every call, so it must leave an existing table untouched; every
			// {TableName} in it is replaced, not just the first.
			queryable.ExecuteNonQuery(indexTableProvider.CreateIndexTableSqlScript().Replace("{TableName}", tableName));
			return tableName;
		}
	}
}
