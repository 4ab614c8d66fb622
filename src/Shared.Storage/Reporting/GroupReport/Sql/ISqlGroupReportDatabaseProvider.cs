/*
 * An ISqlGroupReportDatabaseProvider gives one SQL dialect's text for SqlGroupReportDatabase,
 * which binds the parameters and maps the rows. Most members only build SQL and name the
 * parameters it expects; the caller passes in the names it binds, such as KeyHash1..n or Hour1..n.
 * The two Create...AndGetId members run their insert in the given transaction and return the new
 * CommonId. Where rows are read by position, the order of the selected columns is part of the
 * contract.
 */
using System;
using System.Collections.Generic;
using Shared.Storage.Databases;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.Reporting.GroupReport.Sql
{
	/// <summary>
	/// The SQL of a dialect for the common groups, common group lists and group time tables of the group report database.
	/// </summary>
	public interface ISqlGroupReportDatabaseProvider
	{
		/// <summary>
		/// SqlGroupReportDatabase passes this to its SqlEntityReportDatabase base constructor.
		/// </summary>
		string ConnectionString { get; }

		DbTable CommonGroupTable { get; }

		DbTable CommonGroupListTable { get; }

		string GetCommonGroupIdsSql(IEnumerable<string> keyHashParameters);

		/// <summary>
		/// The parameters come from CommonGroupParameters without an index, so they are named
		/// ReportGroupType, KeyHash, GroupType, Key, Name, Color, Icon16 and Icon32.
		/// </summary>
		int CreateCommonGroupAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters);

		/// <summary>
		/// queryIndex is the suffix on every parameter of one statement in a batch, for example
		/// KeyHash3 and CommonId3. Null gives the bare names.
		/// </summary>
		string UpdateCommonGroupSql(int? queryIndex);

		string CollectCommonGroupGarbageSql();

		string GetCommonGroupListIdsSql(IEnumerable<string> keyHashParameters);

		int CreateCommonGroupListAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters);

		string UpdateCommonGroupListSql();

		string CollectCommonGroupListGarbageSql();

		/// <summary>
		/// The columns must be in the order CreateGroupTimes writes its values: ReportId, Hour,
		/// DayOfWeek (only when the rule has it), CommonId, TotalSeconds.
		/// </summary>
		DbTable GroupTimeTable(GroupReportTimeTableRule timeTableRule, byte reportGroupType);

		/// <summary>
		/// Binds ReportId, the hour names and, when the rule has a day-of-week column, DayOfWeek.
		/// It must return Hour, CommonId and TotalSeconds.
		/// </summary>
		string GetGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, IEnumerable<string> hourParameters);

		/// <summary>
		/// Rows are read by position: hour, old seconds, new seconds, then day of week when the
		/// rule has that column. It binds ReportId, OldCommonId and NewCommonId.
		/// </summary>
		string GetGroupTimeDuplicatesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType);

		/// <summary>
		/// The values are given as arguments rather than parameters, so they must be written into
		/// the SQL text. dayOfWeek is null when the table has no such column.
		/// </summary>
		string UpdateGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, int hour, int? dayOfWeek, int commonId, int totalSeconds);

		/// <summary>
		/// Binds ReportId, Hour and CommonId with the index suffix, and DayOfWeek with the suffix
		/// when the rule has that column.
		/// </summary>
		string DeleteGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int? queryIndex);

		/// <summary>
		/// Binds ReportId and CommonId.
		/// </summary>
		string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType);

		/// <summary>
		/// Binds ReportId, DayOfWeek when the rule has that column, the hour names and CommonId.
		/// </summary>
		string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, IEnumerable<string> hourParameters);

		/// <summary>
		/// Binds OldCommonId and NewCommonId only.
		/// </summary>
		string CopyGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte oldReportGroupType, byte newReportGroupType);

		string MoveGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType);

		string CollectTimeGarbageSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType);

		/// <summary>
		/// The common group lists of @ReportGroupType whose key is like @KeyStart.
		/// </summary>
		string GetCommonGroupListSql();

		/// <summary>
		/// The ids go into the SQL text. The caller never passes an empty set.
		/// </summary>
		string GetCommonGroupListSql(IEnumerable<int> commonIds);

		/// <summary>
		/// CommonId, the <paramref name="groupByColumns"/> and the summed TotalSeconds of the tag-list time tables.
		/// </summary>
		string GetQueryTimesSql(int[] reportIds, string selectColumns, string groupByColumns,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, Dictionary<int, GroupReportCommonGroupList> groupLists,
			int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart);

		string GetHourOfDayColumnSql(int shiftDayStart);

		string GetHourOfDaySql(int[] hoursOfDay);

		string GetDayOfWeekSql(DayOfWeek[] daysOfWeek, int shiftDayStart);

		/// <summary>
		/// The first hour of the day, week, month or year of the hour in <paramref name="hourColumn"/>, days starting <paramref name="shiftDayStart"/> hours late.
		/// </summary>
		string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart);

		/// <summary>
		/// The rows are read by ReadCommonGroup, so they need CommonId, ReportGroupType, KeyHash,
		/// GroupType, Key, Name, Color, Icon16 and Icon32. The caller never passes an empty batch.
		/// </summary>
		string GetGroupReportCommonGroupsSql(IEnumerable<string> keyHashBatch, byte reportGroupType);

		/// <summary>
		/// Must yield a single value, which is converted to long.
		/// </summary>
		string GetTotalHoursSql(int[] reportIds, byte reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
			DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		/// <summary>
		/// Must return CommonId and TotalSeconds columns.
		/// </summary>
		string GetTopGroupsSql(int[] reportIds, byte reportGroupType, int maxResultCount, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
			DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		string GetGroupReportCommonGroupsSql(IEnumerable<int> commonIds);

		/// <summary>
		/// Every set it receives is non-empty. The rows need CommonId, ReportGroupType and KeyHash.
		/// </summary>
		string GetGroupReportCommonGroupSql(Dictionary<byte, HashSet<string>> keyHashesByGroupType);

		/// <summary>
		/// Must return ReportId and TotalSeconds columns.
		/// </summary>
		string GetTotalSecondsByReportIdsSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart);

		/// <summary>
		/// Must return ReportId, Hour and TotalSeconds columns.
		/// </summary>
		string GetTotalSecondsByReportHourSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable);

		/// <summary>
		/// Must return CommonId, Day and TotalSeconds columns.
		/// </summary>
		string GetTotalSecondsByReportDaySql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek,
			int[] hoursOfDay, int shiftDayStart);
	}
}
