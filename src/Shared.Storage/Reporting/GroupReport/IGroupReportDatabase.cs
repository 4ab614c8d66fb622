using System;
using System.Collections.Generic;
using Shared.Storage.Databases;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.Reporting.GroupReport
{
	/// <summary>
	/// The group report database: common groups and group lists shared by every report, the seconds of each in the hours of
	/// each report by report group type, and the totals read from them. Hours are DateTime.Ticks / TimeSpan.TicksPerHour.
	/// </summary>
	public interface IGroupReportDatabase : IEntityReportDatabase
	{
		/// <summary>
		/// Key hashes are made distinct. With none, an empty list is returned without a query.
		/// </summary>
		List<GroupReportCommonId> GetCommonGroupIds(IDatabaseQueryable queryable, byte reportGroupType, IEnumerable<string> keyHashes);

		/// <summary>
		/// Stores the common group and sets its new id on it.
		/// </summary>
		int CreateCommonGroup(IDatabaseTransaction transaction, GroupReportCommonGroup commonGroup);

		/// <summary>
		/// Runs as a batch with each group's parameters suffixed by its index; each row is picked
		/// by its CommonId.
		/// </summary>
		int UpdateCommonGroups(IDatabaseTransaction transaction, IEnumerable<GroupReportCommonGroup> commonGroups);

		/// <summary>
		/// Deletes the common groups that no report's group has.
		/// </summary>
		int CollectCommonGroupGarbage(IDatabaseTransaction transaction);

		List<GroupReportCommonId> GetCommonGroupListIds(IDatabaseQueryable queryable, byte reportGroupType, IEnumerable<string> keyHashes);

		/// <summary>
		/// Stores the common group list and sets its new id on it.
		/// </summary>
		int CreateCommonGroupList(IDatabaseTransaction transaction, GroupReportCommonGroupList commonGroupList);

		bool UpdateCommonGroupList(IDatabaseTransaction transaction, GroupReportCommonGroupList commonGroupList);

		/// <summary>
		/// Deletes the common group lists that no report's group list has.
		/// </summary>
		int CollectCommonGroupListGarbage(IDatabaseTransaction transaction);

		/// <summary>
		/// A row's DayOfWeek is written only when the rule has that column; otherwise it is
		/// ignored.
		/// </summary>
		void CreateGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, IEnumerable<GroupTimeRow> times);

		/// <summary>
		/// Hours are made distinct, and no hours gives an empty list without a query. dayOfWeek is
		/// bound only when the table has the column.
		/// </summary>
		List<GroupTimeRow> GetGroupTimes(IDatabaseQueryable queryable, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
			IEnumerable<int> hours, int? dayOfWeek = null);

		/// <summary>
		/// For merging the old common group into the new one inside one report, where both hours
		/// would otherwise collide.
		/// </summary>
		List<GroupTimeDuplicateRow> GetGroupTimeDuplicates(IDatabaseQueryable queryable, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
			int oldCommonId, int newCommonId);

		/// <summary>
		/// Returns true when a row changed.
		/// </summary>
		bool UpdateGroupTime(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, GroupTimeRow time);

		/// <summary>
		/// Deletes the rows of the hours (and days of week) and common groups of <paramref name="times"/>.
		/// </summary>
		int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, IEnumerable<GroupTimeRow> times);

		/// <summary>
		/// Deletes every hour of the common group in the report.
		/// </summary>
		int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, int commonId);

		/// <summary>
		/// No hours deletes nothing and returns 0 without a query.
		/// </summary>
		int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, int commonId,
			IEnumerable<int> hours, int? dayOfWeek = null);

		/// <summary>
		/// Copies the rows of the old common group, of every report, to the new one in the tables of another report group type.
		/// </summary>
		int CopyGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte oldReportGroupType, byte newReportGroupType,
			int oldCommonId, int newCommonId);

		/// <summary>
		/// Gives the rows of the old common group, of every report, to the new one.
		/// </summary>
		int MoveGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int oldCommonId, int newCommonId);

		/// <summary>
		/// Only the rows of the given report are collected.
		/// </summary>
		void CollectTimeGarbage(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId);

		/// <summary>
		/// The common group lists of the report group type whose key starts with <paramref name="keyStart"/>.
		/// </summary>
		List<GroupReportCommonGroupList> GetCommonGroupLists(IDatabaseQueryable queryable, byte reportGroupType, string keyStart);

		/// <summary>
		/// No ids gives an empty list without a query.
		/// </summary>
		List<GroupReportCommonGroupList> GetCommonGroupLists(IDatabaseQueryable queryable, IEnumerable<int> commonIds);

		/// <summary>
		/// A column of the hour of day, named Date, for <see cref="GetQueryTimes"/>.
		/// </summary>
		string GetHourOfDayColumnSql(int shiftDayStart);

		/// <summary>
		/// The first hour of the day, week, month or year of <paramref name="hourColumn"/>, for <see cref="GetQueryTimes"/>.
		/// </summary>
		string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart);

		/// <summary>
		/// The seconds in the tag-list time tables by common group and <paramref name="groupByColumns"/> (named in <paramref name="selectColumns"/>).
		/// </summary>
		List<GroupQueryTimeRow> GetQueryTimes(IDatabaseQueryable queryable, int[] reportIds, string selectColumns, string groupByColumns,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, Dictionary<int, GroupReportCommonGroupList> groupLists,
			int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart);

		/// <summary>
		/// No key hashes gives an empty list without a query.
		/// </summary>
		List<GroupReportCommonGroup> GetGroupReportCommonGroups(IDatabaseQueryable queryable, IEnumerable<string> keyHashes, byte reportGroupType);

		List<GroupReportCommonGroup> GetGroupReportCommonGroups(IDatabaseQueryable queryable, IEnumerable<int> commonIds);

		/// <summary>
		/// Group types whose set is empty are dropped. If none remain, an empty list is returned
		/// without a query.
		/// </summary>
		List<GroupReportCommonId> GetGroupReportCommonGroupIds(IDatabaseQueryable queryable, Dictionary<byte, HashSet<string>> keyHashesByGroupType);

		/// <summary>
		/// The seconds of the reports in the hours asked.
		/// </summary>
		long GetTotalHours(IDatabaseQueryable queryable, int[] reportIds, byte reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
			DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		/// <summary>
		/// At most maxResultCount rows are returned.
		/// </summary>
		List<GroupTotalRow> GetTopGroups(IDatabaseQueryable queryable, int[] reportIds, byte reportGroupType, int maxResultCount,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		/// <summary>
		/// The seconds of each report, limited to commonIds and the hours, days of week and hours
		/// of day asked.
		/// </summary>
		List<ReportTotalRow> GetTotalSecondsByReportIds(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		List<ReportHourTotalRow> GetTotalSecondsByReportHour(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable);

		/// <summary>
		/// Day in each row is the first hour of its day, week, month or year.
		/// </summary>
		List<GroupDayTotalRow> GetTotalSecondsByReportDay(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek, int[] hoursOfDay, int shiftDayStart);
	}
}
