/*
 * Keeps, per change log, a table of entity pairs in which one entity is referenced by another, and
 * does so through the shared index database. Each call first resolves the table name via
 * TableName, which also runs the provider's create script, and then runs the provider's row SQL
 * with EntityId and, for writes, ReferencedByEntityId. IsReferenced is true when the scalar query
 * returns any non-null value. DeleteEntity is true when at least one row was removed.
 */
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReference;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public class SqlChangeLogEntityReferenceIndexDatabase : IChangeLogEntityReferenceIndexDatabase
	{
		/// <summary>
		/// This is the last part of the generated table name, so changing it makes every call use a
		/// different table.
		/// </summary>
		public const string IndexName = "EntityReference";

		private readonly SqlChangeLogIndexDatabase _indexDatabase;
		private readonly ISqlChangeLogEntityReferenceIndexDatabaseProvider _provider;

		public SqlChangeLogEntityReferenceIndexDatabase(SqlChangeLogIndexDatabase indexDatabase, ISqlChangeLogEntityReferenceIndexDatabaseProvider provider)
		{
			_indexDatabase = indexDatabase;
			_provider = provider;
		}

		public bool IsReferenced(IDatabaseQueryable queryable, string changeLogKey, int entityId)
		{
			return queryable.ExecuteScalar(_provider.GetEntityIdSql(TableName(queryable, changeLogKey)), DbQueryParameter.Create("EntityId", entityId)) != null;
		}

		public void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityId, int referencedByEntityId)
		{
			queryable.ExecuteNonQuery(_provider.CreateEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityId", entityId),
				DbQueryParameter.Create("ReferencedByEntityId", referencedByEntityId));
		}

		public bool DeleteEntity(IDatabaseQueryable queryable, string changeLogKey, int entityId, int referencedByEntityId)
		{
			return queryable.ExecuteNonQuery(_provider.DeleteEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityId", entityId),
				DbQueryParameter.Create("ReferencedByEntityId", referencedByEntityId)) > 0;
		}

		private string TableName(IDatabaseQueryable queryable, string changeLogKey)
		{
			// The create script runs on each call, before every read or write, on the same
			// queryable as the statement that follows.
			return _indexDatabase.GetIndexTable(queryable, changeLogKey, IndexName, _provider);
		}
	}
}
