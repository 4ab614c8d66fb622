using System;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// Adds the document's update time (now for the documents there) and the index on its key.
	/// </summary>
	public class SqlDocumentDbVersionUpdater_1_0_1_0 : ISqlDatabaseVersionUpdater
	{
		private readonly string _keyColumn;

		public Version Version { get; } = new Version(1, 0, 1, 0);

		public SqlDocumentDbVersionUpdater_1_0_1_0(string keyColumn)
		{
			_keyColumn = keyColumn;
		}

		public void Update(IDatabaseQueryable queryable)
		{
			// PostgreSQL stores a UTC time only as timestamp with time zone; SQLite and SQL Server take datetime.
			var timeType = queryable.Database.GetType().Name.StartsWith("PostgreSql", StringComparison.Ordinal) ? "timestamp with time zone" : "datetime";
			// The column is nullable so it can be added to a table that already has rows.
			queryable.ExecuteNonQuery($"alter table Document add UpdatedUtcTime {timeType} null");
			// Every existing document gets the same time, the moment this upgrade runs.
			queryable.ExecuteNonQuery("update Document set UpdatedUtcTime = @UpdatedUtcTime", DbQueryParameter.Create("UpdatedUtcTime", DateTime.UtcNow));
			// This runs after the column changes. The index covers DocumentType, then the given
			// key column.
			queryable.ExecuteNonQuery($"create index Document_Key on Document (DocumentType, {_keyColumn})");
		}
	}
}
