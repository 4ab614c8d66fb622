namespace Shared.Storage.Reporting.GroupReport.Sql
{
	/// <summary>
	/// The time one row of a group time table covers.
	/// </summary>
	public enum GroupReportTimeGrouping
	{
		/// <summary>
		/// The only grouping; its name is part of each time table's name.
		/// </summary>
		Hour
	}
}
