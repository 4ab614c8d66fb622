/*
 * Declares an index of pairs within a change log, each recording that entityId is referenced by
 * referencedByEntityId. IsReferenced is given only entityId.
 */
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReference
{
	/// <summary>
	/// Which entities an entity is referenced by.
	/// </summary>
	public interface IChangeLogEntityReferenceIndexDatabase
	{
		bool IsReferenced(IDatabaseQueryable queryable, string changeLogKey, int entityId);

		void CreateEntity(IDatabaseQueryable queryable, string changeLogKey, int entityId, int referencedByEntityId);

		bool DeleteEntity(IDatabaseQueryable queryable, string changeLogKey, int entityId, int referencedByEntityId);
	}
}
