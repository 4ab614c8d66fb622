using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.GroupReport.Sql
{
	public static partial class GroupReportTables
	{
		/// <summary>
		/// The report group type of tags; its time tables are {prefix}TagBy{grouping}.
		/// </summary>
		public const byte TagReportGroupType = 1;

		/// <summary>
		/// The report group type of tag lists (tag combinations): its time tables are {prefix}TagListBy{grouping}.
		/// </summary>
		public const byte TagListReportGroupType = 2;

		/// <summary>
		/// The report group types that have time tables, by the name their tables start with.
		/// </summary>
		public static readonly Dictionary<byte, string> TimeTableReportGroupTypes = new Dictionary<byte, string>
		{
			{ TagReportGroupType, "Tag" },
			{ TagListReportGroupType, "TagList" }
		};

		/// <summary>
		/// Only hourly tables without a DayOfWeek column are kept. A grouping missing here throws
		/// in GetGroupTimeTableName.
		/// </summary>
		public static readonly GroupReportTimeTableRule[] TimeTableRules =
		{
			new GroupReportTimeTableRule(GroupReportTimeGrouping.Hour, false)
		};

		/// <summary>
		/// The table common groups are inserted through; the database gives CommonId.
		/// </summary>
		public static DbTable CommonGroupTable(string tablePrefix)
		{
			// Key is quoted in lower case for the same reason as in GroupTable.
			return DbTable.Create($"{tablePrefix}CommonGroup",
				DbColumn.Create<byte>("ReportGroupType"),
				DbColumn.Create<string>("KeyHash"),
				DbColumn.Create<string>("GroupType"),
				DbColumn.Create<string>("\"key\""),
				DbColumn.Create<string>("Name"),
				DbColumn.Create<string>("Color"),
				DbColumn.Create<byte[]>("Icon16"),
				DbColumn.Create<byte[]>("Icon32"));
		}

		/// <summary>
		/// The table common group lists are inserted through; the database gives CommonId.
		/// </summary>
		public static DbTable CommonGroupListTable(string tablePrefix)
		{
			return DbTable.Create($"{tablePrefix}CommonGroupList",
				DbColumn.Create<byte>("ReportGroupType"),
				DbColumn.Create<string>("KeyHash"),
				DbColumn.Create<string>("\"key\""),
				DbColumn.Create<string>("Name"),
				DbColumn.Create<string>("Color"));
		}

		/// <summary>
		/// The table group times are inserted through: seconds of a common group in an hour of a report.
		/// </summary>
		public static DbTable GroupTimeTable(string tablePrefix, GroupReportTimeTableRule timeTableRule, byte reportGroupType)
		{
			// This order must match the value arrays CreateGroupTimes builds: ReportId, Hour, then
			// DayOfWeek if present, then CommonId and TotalSeconds.
			var columns = new List<DbColumn> { DbColumn.Create<int>("ReportId"), DbColumn.Create<int>("Hour") };
			if (timeTableRule.ContainsDayOfWeekColumn)
				columns.Add(DbColumn.Create<int>("DayOfWeek"));
			columns.Add(DbColumn.Create<int>("CommonId"));
			columns.Add(DbColumn.Create<int>("TotalSeconds"));
			return DbTable.Create(GetGroupTimeTableName(tablePrefix, timeTableRule.TimeGrouping, reportGroupType), columns.ToArray());
		}

		public static string GetGroupTimeTableName(string tablePrefix, GroupReportTimeGrouping timeGrouping, byte reportGroupType)
		{
			// Example: prefix "R", Hour, type 2 gives "RTagListByHour". Type 3 throws
			// ArgumentOutOfRangeException.
			if (!TimeTableReportGroupTypes.TryGetValue(reportGroupType, out var name) || TimeTableRules.All(r => r.TimeGrouping != timeGrouping))
				throw new ArgumentOutOfRangeException(nameof(reportGroupType), $"No time table for report group type {reportGroupType} by {timeGrouping}.");
			return $"{tablePrefix}{name}By{timeGrouping}";
		}
	}
}
