/*
 * Rows that carry activities, and the first and last activity times of each report, between
 * SqlActivityReportDatabase and its callers.
 */
using System;

namespace Shared.Storage.Reporting.ActivityReport
{
	public class ReportActivityRow
	{
		public int ReportId { get; set; }
		/// <summary>
		/// Given by the database when inserted.
		/// </summary>
		public long ActivityId { get; set; }
		public string Name { get; set; }
		public string GroupId { get; set; }
		public string GroupListId { get; set; }
		public bool IsActive { get; set; }
		public DateTime StartLocalTime { get; set; }
		public DateTime StartUtcTime { get; set; }
		public DateTime EndLocalTime { get; set; }
		public DateTime EndUtcTime { get; set; }
		public string Notes { get; set; }
		public string RelatedActivityId { get; set; }
		public string SourceId { get; set; }
		public int CurrentChangeSequence { get; set; }
		public int CurrentChangeRandomValue { get; set; }
		public string Other { get; set; }
	}

	public class ReportFirstLastActivityRow
	{
		public int ReportId { get; set; }
		/// <summary>
		/// These are read with Kind Unspecified, like every local time that
		/// SqlActivityReportDatabase returns.
		/// </summary>
		public DateTime MinLocalTime { get; set; }
		public DateTime MaxLocalTime { get; set; }
	}
}
