/*
 * Supplies the SQL text, one method per statement, that SqlEntityReportDatabase runs for one
 * database dialect. The statements use named parameters bound by the caller, such as ReportId,
 * FolderId, GroupId and the row's columns. Each Get method receives the parameter names Id1, Id2,
 * ... for the requested ids and must put them into its query.
 */
using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// The SQL of a dialect for the timeline, folder, group and group-list tables of a report database.
	/// </summary>
	public interface ISqlEntityReportDatabaseProvider
	{
		/// <summary>
		/// Target of the bulk Insert in CreateGroups, which passes 16 values per row from ReportId
		/// through Other in a fixed order; groups have no create SQL.
		/// </summary>
		DbTable GroupTable { get; }

		string GetTimelineSql();

		string CreateTimelineSql();

		string UpdateTimelineSql();

		/// <summary>
		/// CollectGarbage reruns the other garbage statements until they affect no rows, so each of
		/// them must reach a run that deletes nothing.
		/// </summary>
		string CollectTimelineGarbageSql();

		string GetFoldersSql(IEnumerable<string> folderIdParameters);

		string CreateFolderSql();

		string UpdateFolderSql();

		string DeleteFolderSql();

		string CollectFolderGarbageSql();

		string GetGroupsSql(IEnumerable<string> groupIdParameters);

		string UpdateGroupSql();

		string DeleteGroupSql();

		string CollectGroupGarbageSql();

		string GetGroupListsSql(IEnumerable<string> groupListIdParameters);

		string GetGroupListItemsSql(IEnumerable<string> groupListIdParameters);

		/// <summary>
		/// Its parameters carry group ids, not group list ids.
		/// </summary>
		string GetGroupListItemsForGroupListsContainingGroupIdsSql(IEnumerable<string> groupIdParameters);

		string CreateGroupListSql();

		string UpdateGroupListSql();

		string DeleteGroupListSql();

		string CreateGroupListItemSql();

		string DeleteGroupListItemsSql();

		string CollectGroupListGarbageSql();

		string CollectGroupListItemGarbageSql();
	}
}
