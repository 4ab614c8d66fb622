namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	/// <summary>
	/// The change-log index SQL of a dialect that is common to all indexes.
	/// </summary>
	public interface ISqlChangeLogIndexDatabaseProvider
	{
		string ConnectionString { get; }

		/// <summary>
		/// An index table is identified by change-log key and index name, such as ChangeById.
		/// </summary>
		string GetChangeLogIndexTableName(string changeLogKey, string indexName);

		string ChangeLogIndexRowsExistSql(string changeLogKey, string indexName);

		string GetChangeLogIndexTablesSql();

		string DeleteTableSql(string tableName);
	}
}
