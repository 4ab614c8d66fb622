/*
 * Builds the SQL for an index table of entities keyed by id and grouped by type. Each row holds
 * the current change sequence, the change type and a base state. The caller names the table, and
 * GetEntitiesSql reads it page by page.
 */
using System.Collections.Generic;

namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs.Indexes
{
    public class PostgreSqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider
        : Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider
    {
        public string GetEntitiesSql(string tableName)
        {
            // Keyset paging: returns at most @MaxCount rows of one type in ascending id order,
            // starting at @FromEntityId. The bound is inclusive, so starting at the last id of the
            // previous page returns that row again.
            return $"select EntityId, CurrentChangeSequence, CurrentChangeType, BaseState from {tableName} "
                   + "where EntityType = @EntityType and EntityId >= @FromEntityId "
                   + "order by EntityId limit @MaxCount";
        }

        /// <summary>
        /// Parameter names are inserted verbatim, with no '@' added.
        /// </summary>
        public string GetEntityIdsSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            return $"select EntityId from {tableName} " +
                $"where EntityId in ({string.Join(",", entityIdParameters)})";
        }

        public string CreateEntitySql(string tableName)
        {
            return $"insert into {tableName}(EntityId, EntityType, CurrentChangeSequence, CurrentChangeType, BaseState) "
                   + "values(@EntityId, @EntityType, @CurrentChangeSequence, @CurrentChangeType, @BaseState)";
        }

        /// <summary>
        /// Only the sequence and change type change; EntityType and BaseState keep their inserted
        /// values.
        /// </summary>
        public string UpdateEntitySql(string tableName)
        {
            return $"update {tableName} set CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeType = @CurrentChangeType "
                   + "where EntityId = @EntityId ";
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityTypeAndIdIndexTable;
        }
    }
}
