using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId
{
	/// <summary>
	/// The current change and base state of each entity, by entity type and id.
	/// </summary>
	public interface IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase
	{
		/// <summary>
		/// Up to <paramref name="maxCount"/> entities of the type from <paramref name="fromEntityId"/> on, by id.
		/// </summary>
		List<ChangeLogEntityChangeRow> GetEntities(IDatabaseQueryable queryable, string changeLogKey, int entityType, int fromEntityId, int maxCount);

		/// <summary>
		/// Those of the ids that the index holds.
		/// </summary>
		List<int> GetEntityIds(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> entityIds);

		/// <summary>
		/// The entity type is given only on create; UpdateEntity finds the entry by entity id
		/// alone.
		/// </summary>
		void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityType, ChangeLogEntityChangeRow entity);

		/// <summary>
		/// False when no entry matched and nothing was updated; new entities go through
		/// CreateEntity.
		/// </summary>
		bool UpdateEntity(IDatabaseQueryable queryable, string changeLogKey, ChangeLogEntityChangeRow entity);
	}
}
