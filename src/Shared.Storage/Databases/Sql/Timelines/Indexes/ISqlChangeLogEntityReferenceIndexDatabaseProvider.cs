/*
 * Per-dialect SQL to look up, add and delete rows of an entity-reference index table.
 */
namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public interface ISqlChangeLogEntityReferenceIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
	{
		string GetEntityIdSql(string tableName);

		string CreateEntitySql(string tableName);

		string DeleteEntitySql(string tableName);
	}
}
