using System.Collections.Generic;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	/// <summary>
	/// Each member takes the index table's name as SqlChangeLogIndexDatabase.GetIndexTable resolves
	/// it.
	/// </summary>
	public interface ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
	{
		/// <param name="entityIdParameters">parameter names as the SQL writes them, '@' included</param>
		string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters);

		string CreateOrUpdateEntitySql(string tableName);
	}
}
