/*
 * Reads and writes the EntityKey index of a change log, which finds entities by type and key hash.
 * Each member resolves the index table through SqlChangeLogIndexDatabase with this index name and
 * provider. It then runs that table's provider SQL with the type and hash as parameters.
 */
using System;
using System.Collections.Generic;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public class SqlChangeLogEntityKeyIndexDatabase : IChangeLogEntityKeyIndexDatabase
	{
		public const string IndexName = "EntityKey";

		private readonly SqlChangeLogIndexDatabase _indexDatabase;
		private readonly ISqlChangeLogEntityKeyIndexDatabaseProvider _provider;

		public SqlChangeLogEntityKeyIndexDatabase(SqlChangeLogIndexDatabase indexDatabase, ISqlChangeLogEntityKeyIndexDatabaseProvider provider)
		{
			_indexDatabase = indexDatabase;
			_provider = provider;
		}

		/// <summary>
		/// Returns a list because one type and hash can match several rows, each with its entity id
		/// and current change sequence; no match gives an empty list.
		/// </summary>
		public List<ChangeLogEntityKeyRow> Get(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash)
		{
			return queryable.ExecuteReader(_provider.GetSql(TableName(queryable, changeLogKey)),
				r => new ChangeLogEntityKeyRow { CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]), EntityId = Convert.ToInt32(r["EntityId"]) },
				DbQueryParameter.Create("EntityType", entityType),
				DbQueryParameter.Create("EntityKeyHash", entityKeyHash));
		}

		/// <summary>
		/// Adds a row on each call without first checking for an existing one.
		/// </summary>
		public void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash, int currentChangeSequence, int entityId)
		{
			queryable.ExecuteNonQuery(_provider.CreateEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityType", entityType),
				DbQueryParameter.Create("EntityKeyHash", entityKeyHash),
				DbQueryParameter.Create("CurrentChangeSequence", currentChangeSequence),
				DbQueryParameter.Create("EntityId", entityId));
		}

		/// <summary>
		/// Returns the number of rows deleted, which is 0 when none matched.
		/// </summary>
		public int DeleteEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash)
		{
			return queryable.ExecuteNonQuery(_provider.DeleteEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityType", entityType),
				DbQueryParameter.Create("EntityKeyHash", entityKeyHash));
		}

		private string TableName(IDatabaseQueryable queryable, string changeLogKey)
		{
			return _indexDatabase.GetIndexTable(queryable, changeLogKey, IndexName, _provider);
		}
	}
}
