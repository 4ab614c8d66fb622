namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	/// <summary>
	/// Each index kind supplies its own creation script for its table.
	/// </summary>
	public interface ISqlChangeLogIndexTableProvider
	{
		/// <summary>
		/// Creates the index table named by the script's {TableName}, when it is absent.
		/// </summary>
		string CreateIndexTableSqlScript();
	}
}
