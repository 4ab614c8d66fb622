/*
 * Reads and writes the ChangeById index of a change log, which holds the current change sequence
 * and type for each entity id. Each call asks SqlChangeLogIndexDatabase for the index table name
 * on that queryable, passing this class's provider. It then runs the provider's SQL for that table
 * with named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;

namespace Shared.Storage.Databases.Sql.Timelines.Indexes
{
	public class SqlChangeLogEntityChangeByEntityIdIndexDatabase : IChangeLogEntityChangeByEntityIdIndexDatabase
	{
		public const string IndexName = "ChangeById";

		private readonly SqlChangeLogIndexDatabase _indexDatabase;
		private readonly ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider _provider;

		public SqlChangeLogEntityChangeByEntityIdIndexDatabase(SqlChangeLogIndexDatabase indexDatabase, ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider provider)
		{
			_indexDatabase = indexDatabase;
			_provider = provider;
		}

		public List<ChangeLogEntityChangeRow> GetEntries(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> entityIds)
		{
			// Parameters are numbered from 1, so ids 7 and 9 become @EntityId1 and @EntityId2.
			// Those names go to the SQL builder, so the statement text matches the bound values.
			var parameters = entityIds.Select((id, i) => DbQueryParameter.Create("EntityId" + (i + 1), id)).ToArray();
			return queryable.ExecuteReader(_provider.GetEntriesSql(TableName(queryable, changeLogKey), parameters.Select(p => "@" + p.Name)),
				r => new ChangeLogEntityChangeRow
				{
					EntityId = Convert.ToInt32(r["EntityId"]),
					CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
					CurrentChangeType = Convert.ToInt32(r["CurrentChangeType"])
				},
				parameters);
		}

		public void CreateOrUpdateEntity(IDatabaseQueryable queryable, string changeLogKey, ChangeLogEntityChangeRow entity)
		{
			queryable.ExecuteNonQuery(_provider.CreateOrUpdateEntitySql(TableName(queryable, changeLogKey)),
				DbQueryParameter.Create("EntityId", entity.EntityId),
				DbQueryParameter.Create("CurrentChangeSequence", entity.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeType", entity.CurrentChangeType));
		}

		private string TableName(IDatabaseQueryable queryable, string changeLogKey)
		{
			// Every member resolves the table through this method on each call, with this index's
			// name and provider.
			return _indexDatabase.GetIndexTable(queryable, changeLogKey, IndexName, _provider);
		}
	}
}
