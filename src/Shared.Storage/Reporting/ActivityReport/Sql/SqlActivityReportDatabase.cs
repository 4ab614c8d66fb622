/*
 * Stores and reads report activities, adding activity SQL to the entity report base class; the
 * connection string comes from the activity provider. Reads take any number of report ids and turn
 * them into numbered parameters, whose names are passed to the provider to build the SQL. With no
 * ids, no SQL runs and an empty list is returned. Writes run in the caller's transaction. Times
 * are normalised on the way in and out: local times get Kind Unspecified, and UTC times get Kind
 * Utc.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.Sql;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	/// <summary>
	/// Runs a dialect's activity report SQL, and the entity report SQL of the base, on the activity report database.
	/// </summary>
	public class SqlActivityReportDatabase : SqlEntityReportDatabase, IActivityReportDatabase
	{
		private readonly ISqlActivityReportDatabaseProvider _activityProvider;

		public SqlActivityReportDatabase(ISqlDatabaseProvider databaseProvider, ISqlActivityReportDatabaseProvider activityReportDatabaseProvider,
			ISqlEntityReportDatabaseProvider entityReportDatabaseProvider, SqlReportingDatabase reportingDatabase, SqlEntityReportCache entityReportCache)
			: base(databaseProvider, activityReportDatabaseProvider.ConnectionString, entityReportDatabaseProvider, reportingDatabase, entityReportCache)
		{
			_activityProvider = activityReportDatabaseProvider;
		}

		public void InsertActivities(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportActivityRow> activities)
		{
			// Each array follows ActivityTable's column order. ReportId comes from the argument
			// rather than from the row, and ActivityId is not sent.
			transaction.Insert(_activityProvider.ActivityTable, activities.Select(a => new object[]
			{
				reportId, a.Name, a.GroupId, a.GroupListId, a.IsActive, Local(a.StartLocalTime), Utc(a.StartUtcTime), Local(a.EndLocalTime), Utc(a.EndUtcTime),
				a.Notes, a.RelatedActivityId, a.SourceId, a.CurrentChangeSequence, a.CurrentChangeRandomValue, a.Other
			}));
		}

		public List<ReportActivityRow> GetActivities(IDatabaseQueryable queryable, IEnumerable<int> reportIds, DateTime fromLocalTime, DateTime toLocalTime)
		{
			var parameters = ReportIdsParameters(reportIds);
			// Ids are de-duplicated first, so [3, 3] yields one parameter; with none, the method
			// returns before any SQL is built.
			if (parameters.Count == 0)
				return new List<ReportActivityRow>();
			// The SQL is built from the names before FromTime and ToTime are added, so only the
			// ReportIdN names reach the provider.
			var sql = _activityProvider.GetActivitiesSql(parameters.Select(p => p.Name));
			parameters.Add(DbQueryParameter.Create("FromTime", Local(fromLocalTime)));
			parameters.Add(DbQueryParameter.Create("ToTime", Local(toLocalTime)));
			return queryable.ExecuteReader(sql, r => new ReportActivityRow
			{
				ReportId = Convert.ToInt32(r["ReportId"]),
				ActivityId = Convert.ToInt64(r["ActivityId"]),
				Name = r["Name"] as string,
				GroupId = r["GroupId"] as string,
				GroupListId = r["GroupListId"] as string,
				IsActive = Convert.ToBoolean(r["IsActive"]),
				StartLocalTime = ReadLocal(r["StartLocalTime"]),
				StartUtcTime = ReadUtc(r["StartUtcTime"]),
				EndLocalTime = ReadLocal(r["EndLocalTime"]),
				EndUtcTime = ReadUtc(r["EndUtcTime"]),
				Notes = r["Notes"] as string,
				RelatedActivityId = r["RelatedActivityId"] as string,
				SourceId = r["SourceId"] as string,
				CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
				CurrentChangeRandomValue = Convert.ToInt32(r["CurrentChangeRandomValue"]),
				Other = r["Other"] as string
			}, parameters.ToArray());
		}

		public List<ReportFirstLastActivityRow> GetFirstLastActivities(IDatabaseQueryable queryable, IEnumerable<int> reportIds)
		{
			var parameters = ReportIdsParameters(reportIds);
			if (parameters.Count == 0)
				return new List<ReportFirstLastActivityRow>();
			return queryable.ExecuteReader(_activityProvider.GetFirstLastActivitiesSql(parameters.Select(p => p.Name)), r => new ReportFirstLastActivityRow
			{
				ReportId = Convert.ToInt32(r["ReportId"]),
				MinLocalTime = ReadLocal(r["MinLocalTime"]),
				MaxLocalTime = ReadLocal(r["MaxLocalTime"])
			}, parameters.ToArray());
		}

		public int UpdateActivityNames(IDatabaseTransaction transaction, int reportId, string groupListId, string name)
		{
			// Returns the count of rows the statement reports as renamed.
			return transaction.ExecuteNonQuery(_activityProvider.UpdateActivityNamesSql(),
				ReportIdParameter(reportId), DbQueryParameter.Create("GroupListId", groupListId), DbQueryParameter.Create("Name", name));
		}

		public bool UpdateActivity(IDatabaseTransaction transaction, int reportId, ReportActivityRow activity)
		{
			return transaction.ExecuteNonQuery(_activityProvider.UpdateActivitySql(),
				ReportIdParameter(reportId),
				DbQueryParameter.Create("ActivityId", activity.ActivityId),
				DbQueryParameter.Create("Name", activity.Name),
				DbQueryParameter.Create("GroupId", activity.GroupId),
				DbQueryParameter.Create("GroupListId", activity.GroupListId),
				DbQueryParameter.Create("IsActive", activity.IsActive),
				DbQueryParameter.Create("StartLocalTime", Local(activity.StartLocalTime)),
				DbQueryParameter.Create("StartUtcTime", Utc(activity.StartUtcTime)),
				DbQueryParameter.Create("EndLocalTime", Local(activity.EndLocalTime)),
				DbQueryParameter.Create("EndUtcTime", Utc(activity.EndUtcTime)),
				DbQueryParameter.Create("Notes", activity.Notes),
				DbQueryParameter.Create("RelatedActivityId", activity.RelatedActivityId),
				DbQueryParameter.Create("CurrentChangeSequence", activity.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeRandomValue", activity.CurrentChangeRandomValue),
				DbQueryParameter.Create("Other", activity.Other)) > 0;
		}

		public bool DeleteActivity(IDatabaseTransaction transaction, int reportId, long activityId)
		{
			// True when at least one row was removed.
			return transaction.ExecuteNonQuery(_activityProvider.DeleteActivitySql(), ReportIdParameter(reportId), DbQueryParameter.Create("ActivityId", activityId)) > 0;
		}

		public void CollectActivityGarbage(IDatabaseTransaction transaction, int reportId)
		{
			// The base class runs the provider's garbage SQL for this report.
			CollectGarbage(transaction, reportId, _activityProvider.CollectActivityGarbageSql());
		}

		private static List<DbQueryParameter> ReportIdsParameters(IEnumerable<int> reportIds)
		{
			// Example: [5, 7, 5] gives ReportId1 = 5 and ReportId2 = 7.
			return reportIds.Distinct().Select((id, i) => DbQueryParameter.Create("ReportId" + (i + 1), id)).ToList();
		}

		// Local times go into columns without a time zone, UTC times into columns with one (PostgreSQL tells them apart by Kind).
		private static DateTime Local(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Unspecified);

		/// <summary>
		/// A Local time is shifted to UTC using the machine's time zone, while Unspecified and Utc
		/// times are only relabelled. For example, 10:00 Unspecified stays 10:00, now marked Utc.
		/// </summary>
		private static DateTime Utc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

		/// <summary>
		/// The invariant culture matters when a provider returns times as text; the result always
		/// ends with Kind Unspecified.
		/// </summary>
		private static DateTime ReadLocal(object value) => Local(Convert.ToDateTime(value, CultureInfo.InvariantCulture));

		/// <summary>
		/// A value that comes back with Kind Local is converted to UTC; any other value is only
		/// relabelled.
		/// </summary>
		private static DateTime ReadUtc(object value) => Utc(Convert.ToDateTime(value, CultureInfo.InvariantCulture));
	}
}
