using Shared.Storage.Reporting.GroupReport.Sql;

namespace Shared.Storage.Reporting.ReportQueries
{
	/// <summary>
	/// A time table a query reads, and the sign its seconds are added with ("" or "-").
	/// </summary>
	public record TableHourQueryKey(GroupReportTimeGrouping TimeGrouping, string HourSign = "");
}
