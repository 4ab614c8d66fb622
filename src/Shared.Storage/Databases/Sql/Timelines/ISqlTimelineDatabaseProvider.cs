/*
 * Supplies, for each SQL dialect, the statements and table shapes for a change-log store. Most
 * members take a change-log key and return SQL for that log's own tables.
 */
using System.Collections.Generic;

namespace Shared.Storage.Databases.Sql.Timelines
{
	/// <summary>
	/// The timeline SQL of a dialect: the ChangeLog table and, per change log, its change, content and entity source map tables.
	/// </summary>
	public interface ISqlTimelineDatabaseProvider
	{
		string ConnectionString { get; }

		/// <summary>
		/// Creates the ChangeLog table when it is absent.
		/// </summary>
		string CreateChangeLogTableSql();

		string GetChangeLogTablesSql();

		string GetChangeRowsSql(string changeLogKey);

		string GetContentSql(string changeLogKey);

		/// <summary>
		/// These queries let a caller test whether a log's tables hold rows without reading them.
		/// </summary>
		string ChangeRowsExistSql(string changeLogKey);

		string ContentRowsExistSql(string changeLogKey);

		string CreateChangeLogSql();

		string UpdateChangeLogSql();

		string GetChangeLogSql();

		string CreateChangeSql(string changeLogKey);

		/// <summary>
		/// Returned as a DbTable so that content rows can go through IDatabaseTransaction.Insert in
		/// column order.
		/// </summary>
		DbTable ContentTable(string changeLogKey);

		string CreateChangeLogChangeTableSql(string changeLogKey);

		string CreateChangeLogContentTableSql(string changeLogKey);

		string CreateEntitySourceMapTableSql(string publicChangeLogKey);

		/// <summary>
		/// Takes the names of parameters the caller binds, one per value, so a single statement
		/// covers several values.
		/// </summary>
		string DeleteChangesSql(string changeLogKey, IEnumerable<string> lastSequenceParameters);

		string DeleteAllChangesSql(string changeLogKey);

		string DeleteAllContentSql(string changeLogKey);

		string DeleteContentSql(string changeLogKey, IEnumerable<string> contentIdParameters);

		string DeleteTableSql(string tableName);

		string GetChangeLogChangeTableName(string changeLogKey);

		string GetChangeLogContentTableName(string changeLogKey);

		string GetEntitySourceMapTableName(string changeLogKey);

		string GetEntitySourceMapChangeIdsSql(string publicChangeLogKey, IEnumerable<string> entitySourceIdParameters);

		string GetEntitySourceMapSourceIdsSql(string publicChangeLogKey, IEnumerable<string> entityIdParameters);

		/// <summary>
		/// Like ContentTable, this is a DbTable so that map rows can be inserted in batches.
		/// </summary>
		DbTable EntitySourceMapTable(string publicChangeLogKey);

		string UpdateEntitySourceMapEntrySql(string publicChangeLogKey);
	}
}
