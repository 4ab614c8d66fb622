/*
 * Declares the reads and writes for a report's timeline, folders, groups and group lists. Each of
 * these is addressed by the int report id that GetReportId returns for a report key. Reads accept
 * any IDatabaseQueryable, while every create, update, delete and garbage collection needs an
 * IDatabaseTransaction, so a caller starts one with StartTransactionAsync before writing. In
 * SqlEntityReportDatabase, the bool results mean that the statement affected at least one row.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting
{
	/// <summary>
	/// The report ids and the timeline, folder, group and group-list tables of a report database.
	/// </summary>
	public interface IEntityReportDatabase
	{
		Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken);

		/// <summary>
		/// In the SQL implementation, an unknown key is given a new id from a sequence and gets a
		/// document, so this call can write.
		/// </summary>
		int GetReportId(IDatabaseQueryable queryable, string reportKey);

		ReportTimelineRow GetTimeline(IDatabaseQueryable queryable, int reportId);

		void CreateTimeline(IDatabaseTransaction transaction, int reportId, ReportTimelineRow timeline);

		bool UpdateTimeline(IDatabaseTransaction transaction, int reportId, ReportTimelineRow timeline);

		void CollectTimelineGarbage(IDatabaseTransaction transaction, int reportId);

		List<ReportFolderRow> GetFolders(IDatabaseQueryable queryable, int reportId, IEnumerable<string> folderIds);

		void CreateFolder(IDatabaseTransaction transaction, int reportId, ReportFolderRow folder);

		bool UpdateFolder(IDatabaseTransaction transaction, int reportId, ReportFolderRow folder);

		bool DeleteFolder(IDatabaseTransaction transaction, int reportId, string folderId);

		void CollectFolderGarbage(IDatabaseTransaction transaction, int reportId);

		List<ReportGroupRow> GetGroups(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupIds);

		/// <summary>
		/// Takes the whole batch in one call, unlike folders and group lists, which are created one
		/// at a time.
		/// </summary>
		void CreateGroups(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportGroupRow> groups);

		bool UpdateGroup(IDatabaseTransaction transaction, int reportId, ReportGroupRow group);

		bool DeleteGroup(IDatabaseTransaction transaction, int reportId, string groupId);

		void CollectGroupGarbage(IDatabaseTransaction transaction, int reportId);

		List<ReportGroupListRow> GetGroupLists(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupListIds);

		/// <summary>
		/// Takes group list ids and returns the items of those lists, each with its group id and
		/// display order.
		/// </summary>
		List<ReportGroupListItemRow> GetGroupListItems(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupListIds);

		/// <summary>
		/// All items of the group lists that hold any of the groups.
		/// </summary>
		List<ReportGroupListItemRow> GetGroupListItemsForGroupListsContainingGroupIds(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupIds);

		void CreateGroupList(IDatabaseTransaction transaction, int reportId, ReportGroupListRow groupList);

		bool UpdateGroupList(IDatabaseTransaction transaction, int reportId, ReportGroupListRow groupList);

		bool DeleteGroupList(IDatabaseTransaction transaction, int reportId, string groupListId);

		void CreateGroupListItems(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportGroupListItemRow> items);

		/// <summary>
		/// Returns the number of items removed from the list, which is zero for an empty or unknown
		/// list.
		/// </summary>
		int DeleteGroupListItems(IDatabaseTransaction transaction, int reportId, string groupListId);

		void CollectGroupListGarbage(IDatabaseTransaction transaction, int reportId);

		void CollectGroupListItemGarbage(IDatabaseTransaction transaction, int reportId);
	}
}
