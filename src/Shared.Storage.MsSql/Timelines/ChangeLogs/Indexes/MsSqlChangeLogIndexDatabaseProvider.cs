/*
 * Supplies the shared pieces for SQL Server change-log index tables: the connection string, read
 * once from app settings in the constructor, table names formed from a change-log key and an index
 * name, and SQL to test a table for rows, list index tables and drop a table. The constructor
 * throws when the connection string is missing, so a built instance always holds one.
 */
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines.Indexes;
using Oblatix.ManicTime.Shared;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes
{
    public class MsSqlChangeLogIndexDatabaseProvider : ISqlChangeLogIndexDatabaseProvider
    {
        public string ConnectionString { get; private set; }

        public MsSqlChangeLogIndexDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("ChangeLogIndex", DatabaseTypes.Other);

            if (ConnectionString == null)
            {
                throw new System.InvalidOperationException("Sql Server connection string missing at changeLogIndex.database.connectionString");
            }
        }

        public string GetChangeLogIndexTableName(string changeLogKey, string indexName)
        {
            return SqlChangeLogIndexTableNameGenerator.GetChangeLogIndexTableName(changeLogKey, indexName);
        }

        public string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName)
        {
            // "select top 1 1" returns one row only when the table has any rows, serving as an
            // existence test without reading data.
            return string.Format("select top 1 1 from {0}", GetChangeLogIndexTableName(changeLogKey, indexName));
        }

        public string GetChangeLogIndexTablesSql()
        {
            // In LIKE an underscore matches any single character, so each underscore in the prefix
            // is wrapped as [_] to match literally; views are left out so only tables are listed.
            return string.Format("select table_name from information_schema.tables where table_name like '{0}%' and table_type <> 'view'",
                SqlChangeLogIndexTableNameGenerator.TableNamePrefix.Replace("_", "[_]"));
        }

        public string DeleteTableSql(string tableName)
        {
            // object_id with type 'U' is null unless a user table of that name exists, so the drop
            // is skipped for a missing table instead of failing.
            return string.Format("if object_id('{0}', 'U') is not null drop table {0}", tableName);
        }
    }
}
