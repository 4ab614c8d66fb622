/*
 * Declares storage for change-log index tables. A table name comes from a change-log key and an
 * index name. Callers start a transaction, then use its queryable to check for rows, list the
 * tables or drop one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes
{
	/// <summary>
	/// The change-log index database: one table per change log and index.
	/// </summary>
	public interface IChangeLogIndexDatabase
	{
		Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken);

		string GetChangeLogIndexTableName(string changeLogKey, string indexName);

		bool ChangeLogIndexRowsExist(IDatabaseQueryable queryable, string changeLogKey, string indexName);

		List<string> GetChangeLogIndexTables(IDatabaseQueryable queryable);

		void DeleteTable(IDatabaseQueryable queryable, string tableName);
	}
}
