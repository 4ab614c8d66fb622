using Shared.Storage.Databases.Sql;

namespace Shared.Storage.DocumentDb
{
	/// <summary>
	/// The documents of the timeline database.
	/// </summary>
	public class TimelineDocumentDatabase : DocumentDatabase
	{
		/// <summary>
		/// A type of its own over DocumentDatabase, with no members added.
		/// </summary>
		public TimelineDocumentDatabase(ISqlDatabaseProvider databaseProvider, SqlDocumentDatabase documentDatabase, string connectionString)
			: base(databaseProvider, documentDatabase, connectionString)
		{
		}
	}
}
