/*
 * Builds the SQL for an index table that maps an entity type and key hash to an entity id and its
 * change sequence. Rows are found and deleted by type and hash, without the id.
 */
namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs.Indexes
{
    public class PostgreSqlChangeLogEntityKeyIndexDatabaseProvider
        : Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityKeyIndexDatabaseProvider
    {
        public string GetSql(string tableName)
        {
            return $"select CurrentChangeSequence, EntityId from {tableName} "
                   + "where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityType, EntityKeyHash, CurrentChangeSequence, EntityId) "
                   + "values(@EntityType, @EntityKeyHash, @CurrentChangeSequence, @EntityId)";
        }

        /// <summary>
        /// Removes every row with this type and hash, whichever entity id each one holds.
        /// </summary>
        public string DeleteEntitySql(string tableName)
        {
            return $"delete from {tableName} " +
                   "where EntityType = @EntityType and EntityKeyHash = @EntityKeyHash";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityKeyIndexTable;
        }
    }
}
