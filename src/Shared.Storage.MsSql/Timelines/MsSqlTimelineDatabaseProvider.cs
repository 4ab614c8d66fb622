/*
 * Supplies SQL Server statement text and table descriptions for timeline change logs. Each change
 * log key has its own change table and content table, and each public key has an entity source
 * map. All table names come from SqlChangeLogTableNameGenerator, and the create scripts are
 * ChangeLogDbScripts resources with {TableName} substituted. Statements use named parameters that
 * callers bind. The IN-list builders take parameter names and emit @-prefixed placeholders for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.MsSql.Timelines.ChangeLogs;

namespace Shared.Storage.MsSql.Timelines
{
    /// <summary>
    /// Timeline sql server database provider
    /// </summary>
    public class MsSqlTimelineDatabaseProvider : ISqlTimelineDatabaseProvider
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public string ConnectionString { get; private set; }

        public MsSqlTimelineDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("Timeline", DatabaseTypes.Other);

            // A missing setting fails construction rather than the first query. Only null is
            // rejected here.
            if (ConnectionString == null)
            {
                throw new InvalidOperationException("Sql Server connection string missing at timeline.database.connectionString");
            }
        }

        public string CreateChangeLogTableSql()
        {
            return ChangeLogDbScripts.CreateChangeLogTable;
        }

        public string GetChangeLogTablesSql()
        {
            // In a SQL Server LIKE pattern an underscore matches any single character, so each one
            // in the prefix is wrapped as [_] to match literally. A prefix of Cl_ would become the
            // pattern 'Cl[_]%'. Views are excluded so that only real tables are listed.
            return string.Format("select table_name from information_schema.tables where table_name like '{0}%' and table_type <> 'view'",
                SqlChangeLogTableNameGenerator.TableNamePrefix.Replace("_", "[_]"));
        }

        public string GetChangeRowsSql(string changeLogKey)
        {
            // BETWEEN includes both bounds. A range of 5 to 8 returns the rows with LastSequence
            // 5, 6, 7 and 8.
            return string.Format("select LastSequence, ContentId from {0} where LastSequence between @FromLastSequence and @ToLastSequence", GetChangeLogChangeTableName(changeLogKey));
        }

        public string GetContentSql(string changeLogKey)
        {
            return string.Format("select Content from {0} where ContentId = @ContentId", GetChangeLogContentTableName(changeLogKey));
        }

        public string ChangeRowsExistSql(string changeLogKey)
        {
            // Returns one row when the table has any row and none when it is empty, without
            // counting the rows.
            return string.Format("select top 1 1 from {0}", GetChangeLogChangeTableName(changeLogKey));
        }

        public string ContentRowsExistSql(string changeLogKey)
        {
            return string.Format("select top 1 1 from {0}", GetChangeLogContentTableName(changeLogKey));
        }

        public string CreateChangeLogSql()
        {
            return "insert into ChangeLog(ChangeLogKey, State, Timestamp) values (@ChangeLogKey, @State, @Timestamp)";
        }

        public string UpdateChangeLogSql()
        {
            // Optimistic concurrency: the row changes only if its stored Timestamp still equals
            // @CurrentTimestamp. Zero affected rows means another writer changed it first.
            return "update ChangeLog set State = @State, Timestamp = @Timestamp where ChangeLogKey = @ChangeLogKey and Timestamp = @CurrentTimestamp";
        }

        public string GetChangeLogSql()
        {
            return "select ChangeLogKey, State, Timestamp from ChangeLog where ChangeLogKey = @ChangeLogKey";
        }

        public string CreateChangeSql(string changeLogKey)
        {
            return string.Format("insert into {0} (LastSequence, ContentId) values(@LastSequence, @ContentId)", GetChangeLogChangeTableName(changeLogKey));
        }

        /// <summary>
        /// Describes the content table of this change log with its ContentId and Content columns,
        /// for callers that need a DbTable instead of SQL text.
        /// </summary>
        public DbTable ContentTable(string changeLogKey)
        {
            return DbTable.Create(GetChangeLogContentTableName(changeLogKey), ContentTableColumns);
        }

        public string CreateChangeLogChangeTableSql(string changeLogKey)
        {
            // The resource script holds a {TableName} placeholder, which is replaced with the
            // per-key change table name.
            return ChangeLogDbScripts.CreateChangeLogChangeTable.Replace("{TableName}", GetChangeLogChangeTableName(changeLogKey));
        }

        public string CreateChangeLogContentTableSql(string changeLogKey)
        {
            return ChangeLogDbScripts.CreateChangeLogContentTable.Replace("{TableName}", GetChangeLogContentTableName(changeLogKey));
        }

        public string CreateEntitySourceMapTableSql(string publicChangeLogKey)
        {
            return ChangeLogDbScripts.CreateEntitySourceMapTable.Replace("{TableName}", GetEntitySourceMapTableName(publicChangeLogKey));
        }

        public string DeleteChangesSql(string changeLogKey, IEnumerable<string> lastSequenceParameters)
        {
            // Turns parameter names into placeholders, so the names s0 and s1 give "delete from T
            // where LastSequence in (@s0,@s1)". The caller must bind a value for each name, and
            // needs at least one name for the IN list to be valid.
            return string.Format("delete from {0} where LastSequence in ({1})", GetChangeLogChangeTableName(changeLogKey), string.Join(",", lastSequenceParameters.Select(p => "@" + p)));
        }

        public string DeleteAllChangesSql(string changeLogKey)
        {
            return string.Format("delete from {0}", GetChangeLogChangeTableName(changeLogKey));
        }

        public string DeleteAllContentSql(string changeLogKey)
        {
            return string.Format("delete from {0}", GetChangeLogContentTableName(changeLogKey));
        }

        public string DeleteContentSql(string changeLogKey, IEnumerable<string> contentIdParameters)
        {
            return string.Format("delete from {0} where ContentId in ({1})", GetChangeLogContentTableName(changeLogKey), string.Join(",", contentIdParameters.Select(p => "@" + p)));
        }

        public string DeleteTableSql(string tableName)
        {
            // object_id with type 'U' looks only for user tables, so the drop runs only when that
            // table exists. The statement does not fail when the table is already gone.
            return string.Format("if object_id('{0}', 'U') is not null drop table {0}", tableName);
        }

        /// <summary>
        /// These three name methods go through the shared generator, so every statement built here
        /// for a key targets the same tables.
        /// </summary>
        public string GetChangeLogChangeTableName(string changeLogKey)
        {
            return SqlChangeLogTableNameGenerator.GetChangeLogChangeTableName(changeLogKey);
        }

        public string GetChangeLogContentTableName(string changeLogKey)
        {
            return SqlChangeLogTableNameGenerator.GetChangeLogContentTableName(changeLogKey);
        }

        public string GetEntitySourceMapTableName(string changeLogKey)
        {
            return SqlChangeLogTableNameGenerator.GetEntitySourceMapTableName(changeLogKey);
        }

        public string GetEntitySourceMapChangeIdsSql(string publicChangeLogKey, IEnumerable<string> entitySourceIdParameters)
        {
            return string.Format("select EntitySourceId, CurrentChangeSequence from {0} where EntityTypeId = @EntityTypeId and EntitySourceId in ({1})",
                GetEntitySourceMapTableName(publicChangeLogKey), string.Join(",", entitySourceIdParameters.Select(p => "@" + p)));
        }

        public string GetEntitySourceMapSourceIdsSql(string publicChangeLogKey, IEnumerable<string> entityIdParameters)
        {
            return string.Format("select EntityId, EntitySourceId from {0} where EntityTypeId = @EntityTypeId and EntityId in ({1})",
                GetEntitySourceMapTableName(publicChangeLogKey), string.Join(",", entityIdParameters.Select(p => "@" + p)));
        }

        public DbTable EntitySourceMapTable(string publicChangeLogKey)
        {
            return DbTable.Create(GetEntitySourceMapTableName(publicChangeLogKey), EntitySourceMapTableColumns);
        }

        public string UpdateEntitySourceMapEntrySql(string publicChangeLogKey)
        {
            // Updates one map row, found by entity type and source id.
            return string.Format("update {0} set CurrentChangeSequence = @CurrentChangeSequence where EntityTypeId = @EntityTypeId and EntitySourceId = @EntitySourceId",
                GetEntitySourceMapTableName(publicChangeLogKey));
        }

        /// <summary>
        /// Column names and CLR types for EntitySourceMapTable. They match the column names the map
        /// statements above use.
        /// </summary>
        private static readonly DbColumn[] EntitySourceMapTableColumns = new DbColumn[]
        {
            DbColumn.Create<int>("EntityTypeId"),
            DbColumn.Create<string>("EntitySourceId"),
            DbColumn.Create<int>("EntityId"),
            DbColumn.Create<int>("CurrentChangeSequence")
        };

        /// <summary>
        /// Content is stored as a byte array and looked up by its integer ContentId.
        /// </summary>
        private static readonly DbColumn[] ContentTableColumns = new DbColumn[]
        {
            DbColumn.Create<int>("ContentId"),
            DbColumn.Create<byte[]>("Content"),
        };
    }
}
