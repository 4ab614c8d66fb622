/*
 * Supplies SQLite SQL text for an index table that maps each entity id to its current change
 * sequence and change type. Table names are formatted into the text, and values are bound as
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.SQLite.Timelines.ChangeLogs.Indexes
{
	public class SQLiteChangeLogEntityChangeByEntityIdIndexDatabaseProvider : ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider
	{
		public string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters)
		{
			// Parameter names are joined exactly as given, with no "@" added, so each one must
			// already be a complete placeholder. An empty sequence produces "in ()".
			return string.Format(@"select EntityId, CurrentChangeSequence, CurrentChangeType from {0} where EntityId in ({1}) ",
				tableName, string.Join(",", entityIdParameters));
		}

		public string CreateOrUpdateEntitySql(string tableName)
		{
			// "insert or replace" replaces a row that conflicts on a unique key, so this one
			// statement serves for both create and update.
			return string.Format(@"insert or replace into {0}(EntityId, CurrentChangeSequence, CurrentChangeType) values(@EntityId, @CurrentChangeSequence, @CurrentChangeType)",
				tableName);
		}

		public string CreateIndexTableSqlScript()
		{
			return ChangeLogDbScripts.CreateEntityChangeByEntityIdIndexTable;
		}
	}
}
