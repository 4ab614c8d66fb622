namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	/// <summary>
	/// Index table names: the prefix, the change log's safe name (see <see cref="SqlChangeLogTableNameGenerator"/>) and the index name.
	/// </summary>
	public static class SqlChangeLogIndexTableNameGenerator
	{
		public const string TableNamePrefix = "ChangeLogIndex_";

		public static string GetChangeLogIndexTableName(string changeLogKey, string indexName)
		{
			// Key "my-log.2" and index "EntityKey" give ChangeLogIndex_mylog2_, 8 hex digits, then
			// _EntityKey.
			return TableNamePrefix + SqlChangeLogTableNameGenerator.GetSafeName(changeLogKey) + "_" + indexName;
		}
	}
}
