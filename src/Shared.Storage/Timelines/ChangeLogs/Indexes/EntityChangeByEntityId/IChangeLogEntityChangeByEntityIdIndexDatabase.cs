using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId
{
	/// <summary>
	/// The current change of each entity, by entity id.
	/// </summary>
	public interface IChangeLogEntityChangeByEntityIdIndexDatabase
	{
		List<ChangeLogEntityChangeRow> GetEntries(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> entityIds);

		/// <summary>
		/// One entry per entity id, so a second call for the same id replaces the first.
		/// </summary>
		void CreateOrUpdateEntity(IDatabaseQueryable queryable, string changeLogKey, ChangeLogEntityChangeRow entity);
	}
}
