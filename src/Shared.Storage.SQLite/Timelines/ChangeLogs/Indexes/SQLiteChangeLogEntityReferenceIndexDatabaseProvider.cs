/*
 * Supplies SQLite SQL text for a table of reference pairs. Each row records that
 * ReferencedByEntityId refers to EntityId.
 */
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.SQLite.Timelines.ChangeLogs.Indexes
{
	public class SQLiteChangeLogEntityReferenceIndexDatabaseProvider : ISqlChangeLogEntityReferenceIndexDatabaseProvider
	{
		public string GetEntityIdSql(string tableName)
		{
			// "limit 1" makes this an existence check: one returned row means at least one
			// reference to the id remains.
			return string.Format(@"select EntityId from {0} where EntityId = @EntityId limit 1", tableName);
		}

		public string CreateEntitySql(string tableName)
		{
			return string.Format(@"insert into {0}(EntityId, ReferencedByEntityId) values(@EntityId, @ReferencedByEntityId)", tableName);
		}

		public string DeleteEntitySql(string tableName)
		{
			// Both ids must match, so only the one pair is removed and other references to the
			// same entity stay.
			return string.Format(@"delete from {0} where EntityId = @EntityId and ReferencedByEntityId = @ReferencedByEntityId", tableName);
		}

		public string CreateIndexTableSqlScript()
		{
			return ChangeLogDbScripts.CreateEntityReferenceIndexTable;
		}
	}
}
