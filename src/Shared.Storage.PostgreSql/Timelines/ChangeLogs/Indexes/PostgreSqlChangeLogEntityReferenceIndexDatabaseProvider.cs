/*
 * Builds the SQL for an index table of pairs, each recording that one entity is referenced by
 * another. Pairs are inserted and deleted one at a time.
 */
namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs.Indexes
{
    public class PostgreSqlChangeLogEntityReferenceIndexDatabaseProvider
        : Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityReferenceIndexDatabaseProvider
    {
        /// <summary>
        /// Existence check: returns at most one row, whichever entity references the id.
        /// </summary>
        public string GetEntityIdSql(string tableName)
        {
            return $"select EntityId from {tableName} "
                   + "where EntityId = @EntityId limit 1";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityId, ReferencedByEntityId) "
                   + "values(@EntityId, @ReferencedByEntityId)";
        }

        /// <summary>
        /// Both ids are matched, so only that single pair is removed and other references to the
        /// entity remain.
        /// </summary>
        public string DeleteEntitySql(string tableName)
        {
            return $"delete from {tableName} "
                   +
                   "where EntityId = @EntityId and ReferencedByEntityId = @ReferencedByEntityId";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityReferenceIndexTable;
        }
    }
}
