namespace Shared.Storage.Reporting.GroupReport.Sql
{
	/// <summary>
	/// How a group time table is kept: its time grouping, and whether its rows also carry the day of week.
	/// </summary>
	public class GroupReportTimeTableRule
	{
		public GroupReportTimeTableRule(GroupReportTimeGrouping timeGrouping, bool containsDayOfWeekColumn)
		{
			TimeGrouping = timeGrouping;
			ContainsDayOfWeekColumn = containsDayOfWeekColumn;
		}

		public GroupReportTimeGrouping TimeGrouping { get; }

		/// <summary>
		/// When true, DayOfWeek sits between Hour and CommonId, and rows and parameters carry it
		/// too.
		/// </summary>
		public bool ContainsDayOfWeekColumn { get; }
	}
}
