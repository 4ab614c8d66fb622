/*
 * Builds the SQL Server statements for a change-log index that maps an entity type and a hash of
 * the entity key to an entity id and its change sequence, plus the script that creates that table.
 */
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes
{
    public class MsSqlChangeLogEntityKeyIndexDatabaseProvider : ISqlChangeLogEntityKeyIndexDatabaseProvider
    {
        public string GetSql(string tableName)
        {
            // Lookups go by the pair of entity type and key hash, and the insert and delete below
            // use the same pair, so one row is found, added or removed per type and hash.
            return string.Format("select CurrentChangeSequence, EntityId from {0} where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash",
                tableName);
        }

        public string CreateEntitySql(string tableName)
        {
            return string.Format("insert into {0}(EntityType, EntityKeyHash, CurrentChangeSequence, EntityId) values(@EntityType, @EntityKeyHash, @CurrentChangeSequence, @EntityId)",
                tableName);
        }

        public string DeleteEntitySql(string tableName)
        {
            return string.Format("delete from {0} where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash",
                tableName);
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityKeyIndexTable;
        }
    }
}
