/*
 * Per-dialect SQL to read, add and delete rows of an entity-key index table.
 */
namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public interface ISqlChangeLogEntityKeyIndexDatabaseProvider : ISqlChangeLogIndexTableProvider
	{
		string GetSql(string tableName);

		string CreateEntitySql(string tableName);

		string DeleteEntitySql(string tableName);
	}
}
