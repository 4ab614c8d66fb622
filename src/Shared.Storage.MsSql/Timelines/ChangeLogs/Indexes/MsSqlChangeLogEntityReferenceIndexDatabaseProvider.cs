/*
 * Builds the SQL Server statements for a change-log index of references between entities, each row
 * pairing an entity id with the id of an entity that references it, plus the script that creates
 * that table.
 */
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes
{
    public class MsSqlChangeLogEntityReferenceIndexDatabaseProvider : ISqlChangeLogEntityReferenceIndexDatabaseProvider
    {
        public string GetEntityIdSql(string tableName)
        {
            // Returns at most one row, so a result means at least one reference to the entity
            // exists, however many there are.
            return string.Format("select top 1 EntityId from {0} where EntityId = @EntityId",
                tableName);
        }

        public string CreateEntitySql(string tableName)
        {
            return string.Format("insert into {0}(EntityId, ReferencedByEntityId) values(@EntityId, @ReferencedByEntityId)",
                tableName);
        }

        public string DeleteEntitySql(string tableName)
        {
            // Deletes only the row for this exact pair, leaving other references to the same
            // entity in place.
            return string.Format("delete from {0} where EntityId = @EntityId and ReferencedByEntityId = @ReferencedByEntityId",
                tableName);
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityReferenceIndexTable;
        }
    }
}
