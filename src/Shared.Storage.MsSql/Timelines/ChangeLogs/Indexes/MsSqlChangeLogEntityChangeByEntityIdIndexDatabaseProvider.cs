/*
 * Builds the SQL Server statements for a change-log index that keeps, for each entity id, the
 * sequence and type of its latest change, plus the script that creates that table.
 */
using System.Collections.Generic;
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes
{
    public class MsSqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider : ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider
    {
        public string GetEntriesSql(string tableName, IEnumerable<string> entityIdParameters)
        {
            // The entity id parameter names are joined with commas into the IN list, so a caller
            // passing two names such as @Id0 and @Id1 gets "in (@Id0,@Id1)" and must bind each of
            // those parameters itself.
            return string.Format("select EntityId, CurrentChangeSequence, CurrentChangeType " +
                "from {0} " + 
                "where EntityId in ({1}) ",
                tableName, string.Join(",", entityIdParameters));
        }

        public string CreateOrUpdateEntitySql(string tableName)
        {
            // Upsert in one batch: inserts the row when no row has the entity id, otherwise
            // overwrites its change sequence and type, so each entity id keeps at most one row
            // through this statement.
            return string.Format("if not exists (select * from {0} where EntityId = @EntityId) " + 
                "  insert into {0}(EntityId, CurrentChangeSequence, CurrentChangeType) " +
                "  values (@EntityId, @CurrentChangeSequence, @CurrentChangeType)" +
                "else " +
                "  update {0} set CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeType = @CurrentChangeType " +
                "  where EntityId = @EntityId", tableName);
        }

        public string CreateIndexTableSqlScript()
        {
            return ChangeLogDbScripts.CreateEntityChangeByEntityIdIndexTable;
        }
    }
}
