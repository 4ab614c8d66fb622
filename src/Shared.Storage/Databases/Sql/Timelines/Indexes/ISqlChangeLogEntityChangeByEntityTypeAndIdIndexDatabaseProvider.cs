/*
 * Per-dialect SQL for the change index keyed by entity type and id; each method receives the index
 * table's name.
 */
using System.Collections.Generic;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public interface ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
	{
		string GetEntitiesSql(string tableName);

		/// <param name="entityIdParameters">parameter names as the SQL writes them, '@' included</param>
		string GetEntityIdsSql(string tableName, IEnumerable<string> entityIdParameters);

		string CreateEntitySql(string tableName);

		string UpdateEntitySql(string tableName);
	}
}
