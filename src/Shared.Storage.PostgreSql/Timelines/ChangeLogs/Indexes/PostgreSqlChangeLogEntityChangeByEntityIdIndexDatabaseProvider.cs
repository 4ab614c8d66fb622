/*
 * Builds the SQL for an index table that keeps the latest change sequence and change type for each
 * entity id. The caller supplies the table name, and the table itself comes from a shared creation
 * script.
 */
using System.Collections.Generic;

namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs.Indexes
{
    public class PostgreSqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider
        : Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider
    {
        public string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // Parameter names are inserted verbatim, with no '@' added, so they must already carry
            // their prefix.
            return $"select EntityId, CurrentChangeSequence, CurrentChangeType from {tableName} " +
                   $"where EntityId in ({string.Join(",", entityIdParameters)}) ";
        }

        public string CreateOrUpdateEntitySql(string tableName)
        {
            // The first CTE holds the incoming row, and the update CTE changes a matching row and
            // returns it. The insert adds the row only when that update returned nothing. Example:
            // an existing id is updated and nothing is inserted, while a new id updates nothing
            // and is inserted.
            return "with updatedOrCreatedEntity (EntityId, CurrentChangeSequence, CurrentChangeType)as (" +
                   "values (@EntityId, @CurrentChangeSequence, @CurrentChangeType)), " +
                   $"upsert as (update {tableName} m set " +
                   "EntityId = entity.EntityId," +
                   "CurrentChangeSequence = entity.CurrentChangeSequence," +
                   "CurrentChangeType = entity.CurrentChangeType " +
                   "from updatedOrCreatedEntity entity where m.EntityId = entity.EntityId returning m.*)" +
                   $"insert into {tableName} (EntityId, CurrentChangeSequence, CurrentChangeType) " +
                   "select EntityId, CurrentChangeSequence, CurrentChangeType " +
                   "from updatedOrCreatedEntity where not exists (select 1 from upsert up where up.EntityId = updatedOrCreatedEntity.EntityId)";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityIdIndexTable;
        }
    }
}
