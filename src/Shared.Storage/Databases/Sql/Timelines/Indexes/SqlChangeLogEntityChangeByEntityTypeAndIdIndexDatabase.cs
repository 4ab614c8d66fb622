/*
 * Reads and writes the ChangeByTypeAndId index of a change log, whose rows hold an entity's id,
 * type, current change sequence, change type and base state. Each member resolves the index table
 * through SqlChangeLogIndexDatabase with this index name and provider. It then runs the provider's
 * SQL on that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public class SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase : IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase
	{
		public const string IndexName = "ChangeByTypeAndId";

		private readonly SqlChangeLogIndexDatabase _indexDatabase;
		private readonly ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider _provider;

		public SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase(SqlChangeLogIndexDatabase indexDatabase, ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider provider)
		{
			_indexDatabase = indexDatabase;
			_provider = provider;
		}

		/// <summary>
		/// Binds the type, the starting id and the row limit for the provider's SQL. BaseState is
		/// read as byte[] and becomes null for a database NULL.
		/// </summary>
		public List<ChangeLogEntityChangeRow> GetEntities(IDatabaseQueryable queryable, string changeLogKey, int entityType, int fromEntityId, int maxCount)
		{
			return queryable.ExecuteReader(_provider.GetEntitiesSql(TableName(queryable, changeLogKey)),
				r => new ChangeLogEntityChangeRow
				{
					EntityId = Convert.ToInt32(r["EntityId"]),
					CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
					CurrentChangeType = Convert.ToInt32(r["CurrentChangeType"]),
					BaseState = r["BaseState"] as byte[]
				},
				DbQueryParameter.Create("EntityType", entityType),
				DbQueryParameter.Create("FromEntityId", fromEntityId),
				DbQueryParameter.Create("MaxCount", maxCount));
		}

		public List<int> GetEntityIds(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> entityIds)
		{
			// Numbered like the ChangeById lookup, starting at @EntityId1; the result holds only
			// the ids read back from the table.
			var parameters = entityIds.Select((id, i) => DbQueryParameter.Create("EntityId" + (i + 1), id)).ToArray();
			return queryable.ExecuteReader(_provider.GetEntityIdsSql(TableName(queryable, changeLogKey), parameters.Select(p => "@" + p.Name)),
				r => Convert.ToInt32(r["EntityId"]), parameters);
		}

		/// <summary>
		/// Only this method writes BaseState; a null value goes out as a binary null because its
		/// declared type is byte[].
		/// </summary>
		public void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, ChangeLogEntityChangeRow entity)
		{
			queryable.ExecuteNonQuery(_provider.CreateEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityId", entity.EntityId),
				DbQueryParameter.Create("EntityType", entityType),
				DbQueryParameter.Create("CurrentChangeSequence", entity.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeType", entity.CurrentChangeType),
				DbQueryParameter.Create("BaseState", entity.BaseState));
		}

		/// <summary>
		/// Returns whether any row changed; the entity type and base state are not among its
		/// parameters.
		/// </summary>
		public bool UpdateEntity(IDatabaseQueryable queryable, string changeLogKey, ChangeLogEntityChangeRow entity)
		{
			return queryable.ExecuteNonQuery(_provider.UpdateEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityId", entity.EntityId),
				DbQueryParameter.Create("CurrentChangeSequence", entity.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeType", entity.CurrentChangeType)) > 0;
		}

		private string TableName(IDatabaseQueryable queryable, string changeLogKey)
		{
			return _indexDatabase.GetIndexTable(queryable, changeLogKey, IndexName, _provider);
		}
	}
}
