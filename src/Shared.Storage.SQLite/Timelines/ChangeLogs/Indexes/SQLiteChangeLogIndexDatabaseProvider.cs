/*
 * Supplies SQLite SQL text for managing change-log index tables. Their names come from
 * SqlChangeLogIndexTableNameGenerator, using a change-log key and an index name. The connection
 * string is read once from app settings at construction, under "ChangeLogIndex" with
 * "ManicTimeCore.db" as the file name.
 */
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases.Sql.Timelines.Indexes;

namespace Shared.Storage.SQLite.Timelines.ChangeLogs.Indexes
{
	public class SQLiteChangeLogIndexDatabaseProvider : ISqlChangeLogIndexDatabaseProvider
	{
		public string ConnectionString { get; private set; }

		public SQLiteChangeLogIndexDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
		{
			ConnectionString = appSettingsSnapshot.GetSQLiteConnectionString("ChangeLogIndex", DatabaseTypes.Other, "ManicTimeCore.db");
		}

		public string GetChangeLogIndexTableName(string changeLogKey, string indexName)
		{
			return SqlChangeLogIndexTableNameGenerator.GetChangeLogIndexTableName(changeLogKey, indexName);
		}

		public string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName)
		{
			// Returns one row if the table has any rows and none if it is empty.
			return string.Format(@"select 1 from {0} limit 1", GetChangeLogIndexTableName(changeLogKey, indexName));
		}

		public string GetChangeLogIndexTablesSql()
		{
			// Lists tables in sqlite_master whose names start with the prefix. In LIKE, _ matches
			// any single character, so each _ is turned into \_, which escape '\' makes match a
			// literal underscore; for example, the prefix "A_B" becomes 'A\_B%'.
			return string.Format(@"select name from sqlite_master where type='table' AND name like '{0}%' escape '\'", SqlChangeLogIndexTableNameGenerator.TableNamePrefix.Replace("_", "\\_"));
		}

		public string DeleteTableSql(string tableName)
		{
			// "if exists" makes dropping a missing table do nothing instead of raising an error.
			return "drop table if exists " + tableName;
		}
	}
}
