/*
 * Builds the SQL Server statements for a change-log index of entities filtered by type, with their
 * latest change sequence, change type and base state, plus the script that creates that table.
 * GetEntitiesSql reads in pages ordered by entity id, and the insert and update statements keep
 * the rows current.
 */
using System.Collections.Generic;
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes
{
    public class MsSqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider : ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider
    {
        public string GetEntitiesSql(string tableName)
        {
            // Reads one page: at most @MaxCount rows of the given type whose id is at least
            // @FromEntityId, in id order. The bound is inclusive, so a caller that passes the last
            // id it saw gets that row again at the start of the next page.
            return string.Format("select top (@MaxCount) " +
                "EntityId, CurrentChangeSequence, CurrentChangeType, BaseState " + 
                "from {0} where EntityType = @EntityType and EntityId >= @FromEntityId order by EntityId", tableName);
        }

        /// <summary>
        /// Entity id parameter names are joined into the IN list; the caller binds each name and
        /// learns which of those ids already have a row.
        /// </summary>
        public string GetEntityIdsSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            return string.Format("select EntityId from {0} where EntityId in ({1})",
                 tableName, string.Join(",", entityIdParameters));
        }

        public string CreateEntitySql(string tableName)
        {
            return string.Format("insert into {0}" +
               "(EntityId, EntityType, CurrentChangeSequence, CurrentChangeType, BaseState) " +
               "values(@EntityId, @EntityType, @CurrentChangeSequence, @CurrentChangeType, @BaseState)", tableName);
        }

        public string UpdateEntitySql(string tableName)
        {
            // Changes only the sequence and change type, matching on entity id alone, so entity
            // type and base state keep the values given at insert.
            return string.Format("update {0} set CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeType = @CurrentChangeType " +
                "where EntityId = @EntityId ", tableName);
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityTypeAndIdIndexTable;
        }
    }
}
