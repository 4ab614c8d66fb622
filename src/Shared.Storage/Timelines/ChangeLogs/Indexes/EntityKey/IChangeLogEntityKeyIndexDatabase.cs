/*
 * Declares an index, per change log, from an entity type and key hash to entity entries. Each
 * entry holds the entity id and its current change sequence. Get returns a list, so one type and
 * hash can match several entries, and DeleteEntity returns a count.
 */
using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey
{
	/// <summary>
	/// Entities by type and key hash.
	/// </summary>
	public interface IChangeLogEntityKeyIndexDatabase
	{
		List<ChangeLogEntityKeyRow> Get(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash);

		void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash, int currentChangeSequence, int entityId);

		int DeleteEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, string entityKeyHash);
	}

	public class ChangeLogEntityKeyRow
	{
		public int CurrentChangeSequence { get; set; }

		public int EntityId { get; set; }
	}
}
