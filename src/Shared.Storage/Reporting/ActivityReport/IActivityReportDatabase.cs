using System;
using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.ActivityReport
{
	/// <summary>
	/// The activity report database: the entity tables and the activities of each report.
	/// </summary>
	public interface IActivityReportDatabase : IEntityReportDatabase
	{
		/// <summary>
		/// The ActivityId of each given row is not one of the ActivityTable columns; the database
		/// assigns it.
		/// </summary>
		void InsertActivities(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportActivityRow> activities);

		/// <summary>
		/// The activities of the reports that overlap the local time range.
		/// </summary>
		List<ReportActivityRow> GetActivities(IDatabaseQueryable queryable, IEnumerable<int> reportIds, DateTime fromLocalTime, DateTime toLocalTime);

		/// <summary>
		/// The first start and last end of the active activities, per report that has any.
		/// </summary>
		List<ReportFirstLastActivityRow> GetFirstLastActivities(IDatabaseQueryable queryable, IEnumerable<int> reportIds);

		int UpdateActivityNames(IDatabaseTransaction transaction, int reportId, string groupListId, string name);

		bool UpdateActivity(IDatabaseTransaction transaction, int reportId, ReportActivityRow activity);

		bool DeleteActivity(IDatabaseTransaction transaction, int reportId, long activityId);

		void CollectActivityGarbage(IDatabaseTransaction transaction, int reportId);
	}
}
