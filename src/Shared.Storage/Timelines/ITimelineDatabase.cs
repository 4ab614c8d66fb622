using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Timelines
{
	/// <summary>
	/// Change logs of the timeline database: the ChangeLog rows and, per change log, its changes, content and entity source map.
	/// </summary>
	public interface ITimelineDatabase
	{
		Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken);

		/// <summary>
		/// The change-log row: the one last written by this program in a transaction not yet ended, else the database's; or null.
		/// </summary>
		ChangeLogRow GetChangeLog(string changeLogKey);

		ChangeLogRow CreateChangeLog(IDatabaseQueryable queryable, string changeLogKey, string state);

		/// <summary>
		/// Sets the state while the change log's timestamp is still <paramref name="currentTimestamp"/>; the updated row, or null when nothing was updated.
		/// </summary>
		ChangeLogRow UpdateChangeLog(IDatabaseQueryable queryable, string changeLogKey, string state, byte[] currentTimestamp);

		List<string> GetChangeLogTables(IDatabaseQueryable queryable);

		/// <summary>
		/// The change and content tables must exist for the key before CreateChange or
		/// InsertContent writes to them.
		/// </summary>
		void CreateChangeTable(IDatabaseQueryable queryable, string changeLogKey);

		void CreateContentTable(IDatabaseQueryable queryable, string changeLogKey);

		void CreateChange(IDatabaseQueryable queryable, string changeLogKey, ChangeRow change);

		/// <summary>
		/// Needs an open transaction, as InsertEntitySourceMap does; a plain queryable is not
		/// accepted.
		/// </summary>
		void InsertContent(IDatabaseTransaction transaction, string changeLogKey, IEnumerable<ContentRow> content);

		List<ChangeRow> GetChanges(IDatabaseQueryable queryable, string changeLogKey, int fromLastSequence, int toLastSequence);

		byte[] GetContent(IDatabaseQueryable queryable, string changeLogKey, int contentId);

		bool ChangeRowsExist(IDatabaseQueryable queryable, string changeLogKey);

		bool ContentRowsExist(IDatabaseQueryable queryable, string changeLogKey);

		int DeleteChanges(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> lastSequences);

		/// <summary>
		/// Content is deleted separately from changes, by the ContentId values the changes held.
		/// </summary>
		int DeleteContent(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> contentIds);

		int DeleteAllChanges(IDatabaseQueryable queryable, string changeLogKey);

		int DeleteAllContent(IDatabaseQueryable queryable, string changeLogKey);

		/// <summary>
		/// Takes a table name as GetChangeLogTables gives it, not a change-log key.
		/// </summary>
		void DeleteTable(IDatabaseQueryable queryable, string tableName);

		void CreateEntitySourceMapTable(IDatabaseQueryable queryable, string publicChangeLogKey);

		void InsertEntitySourceMap(IDatabaseTransaction transaction, string publicChangeLogKey, IEnumerable<EntitySourceMapRow> entries);

		/// <summary>
		/// EntitySourceId and CurrentChangeSequence of the entries of the source ids.
		/// </summary>
		List<EntitySourceMapRow> GetEntitySourceMapChangeIds(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, IEnumerable<string> entitySourceIds);

		/// <summary>
		/// EntityId and EntitySourceId of the entries of the entity ids.
		/// </summary>
		List<EntitySourceMapRow> GetEntitySourceMapSourceIds(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, IEnumerable<int> entityIds);

		/// <summary>
		/// False when no entry of the type and source id exists; only the change sequence is set.
		/// </summary>
		bool UpdateEntitySourceMapEntry(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, string entitySourceId, int currentChangeSequence);
	}
}
