/*
 * Reads the change-log index connection string and builds the SQL that manages the per-change-log
 * index tables. It names a table from a change-log key and an index name, checks whether a table
 * has rows, lists existing index tables and drops one.
 */
using System;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs.Indexes
{
    public class PostgreSqlChangeLogIndexDatabaseProvider : ISqlChangeLogIndexDatabaseProvider
    {
        public string ConnectionString { get; private set; }

        public PostgreSqlChangeLogIndexDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            // A missing setting makes the constructor throw, so resolving this provider fails at
            // once.
            ConnectionString = appSettingsSnapshot.GetConnectionString("ChangeLogIndex", DatabaseTypes.Other);
            if (ConnectionString == null)
            {
                throw new InvalidOperationException("Sql Server connection string missing at changeLogIndex.database.connectionString");
            }
        }

        public string GetChangeLogIndexTableName(string changeLogKey, string indexName)
        {
            return SqlChangeLogIndexTableNameGenerator.GetChangeLogIndexTableName(changeLogKey, indexName);
        }

        public string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName)
        {
            // Returns at most one row, so the check stops at the first row it finds.
            return $"select 1 from {GetChangeLogIndexTableName(changeLogKey, indexName)} limit 1";
        }

        public string GetChangeLogIndexTablesSql()
        {
            return "select table_name from information_schema.tables " 
                   + $"where lower(table_name) like '{SqlChangeLogIndexTableNameGenerator.TableNamePrefix.Replace("_", "\\_").ToLowerInvariant()}%' " 
                   + "and table_type <> 'view'";
        }

        public string DeleteTableSql(string tableName)
        {
            // "if exists" makes the drop a no-op for a table that is already gone.
            return $"drop table if exists {tableName}";
        }
    }
}
