/*
 * Describes the activity table's columns for bulk inserts, with a caller-given prefix on the table
 * name.
 */
using System;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	public static class ActivityReportTables
	{
		/// <summary>
		/// The table activities are inserted through; the database gives ActivityId.
		/// </summary>
		public static DbTable ActivityTable(string tablePrefix)
		{
			// The column order must match the object arrays that InsertActivities builds;
			// ActivityId is absent so that the database assigns it.
			return DbTable.Create($"{tablePrefix}Activity",
				DbColumn.Create<int>("ReportId"),
				DbColumn.Create<string>("Name"),
				DbColumn.Create<string>("GroupId"),
				DbColumn.Create<string>("GroupListId"),
				DbColumn.Create<bool>("IsActive"),
				DbColumn.Create<DateTime>("StartLocalTime"),
				DbColumn.Create<DateTime>("StartUtcTime"),
				DbColumn.Create<DateTime>("EndLocalTime"),
				DbColumn.Create<DateTime>("EndUtcTime"),
				DbColumn.Create<string>("Notes"),
				DbColumn.Create<string>("RelatedActivityId"),
				DbColumn.Create<string>("SourceId"),
				DbColumn.Create<int>("CurrentChangeSequence"),
				DbColumn.Create<int>("CurrentChangeRandomValue"),
				DbColumn.Create<string>("Other"));
		}
	}
}
