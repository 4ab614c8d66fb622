namespace Shared.Storage.Reporting.GroupReport
{
	/// <summary>
	/// A group shared by every report: its id (CommonId) is what the time tables of its report group type hold.
	/// </summary>
	public class GroupReportCommonGroup
	{
		public int CommonId { get; set; }
		public byte ReportGroupType { get; set; }
		public string KeyHash { get; set; }
		public string GroupType { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Color { get; set; }
		public byte[] Icon16 { get; set; }
		public byte[] Icon32 { get; set; }
	}

	/// <summary>
	/// The result of a key-hash lookup, mapping a ReportGroupType and KeyHash pair to its CommonId.
	/// </summary>
	public class GroupReportCommonId
	{
		public int CommonId { get; set; }
		public byte ReportGroupType { get; set; }
		public string KeyHash { get; set; }
	}

	/// <summary>
	/// The seconds of a common group in an hour of a report (DayOfWeek only in tables that have it).
	/// </summary>
	public class GroupTimeRow
	{
		/// <summary>
		/// Hour is Ticks / TicksPerHour. For example, the first hour of 2024-01-01 is 738885 days *
		/// 24 = 17733240, which fits an int.
		/// </summary>
		public int Hour { get; set; }
		/// <summary>
		/// Null when the table rule has no DayOfWeek column.
		/// </summary>
		public int? DayOfWeek { get; set; }
		public int CommonId { get; set; }
		/// <summary>
		/// Per-hour seconds are an int, while sums over many rows are read as long in the total
		/// rows below.
		/// </summary>
		public int TotalSeconds { get; set; }
	}

	/// <summary>
	/// An hour in which both the old and the new common group have seconds.
	/// </summary>
	public class GroupTimeDuplicateRow
	{
		public int Hour { get; set; }
		public int? DayOfWeek { get; set; }
		public int OldTotalSeconds { get; set; }
		public int NewTotalSeconds { get; set; }
	}

	public class GroupTotalRow
	{
		public int CommonId { get; set; }
		public long TotalSeconds { get; set; }
	}

	public class ReportTotalRow
	{
		public int ReportId { get; set; }
		public long TotalSeconds { get; set; }
	}

	public class ReportHourTotalRow
	{
		public int ReportId { get; set; }
		public int Hour { get; set; }
		public long TotalSeconds { get; set; }
	}

	/// <summary>
	/// The seconds of a common group in a day, week, month or year, given by its first hour.
	/// </summary>
	public class GroupDayTotalRow
	{
		public int CommonId { get; set; }
		/// <summary>
		/// Day is the first hour of the bucket, in the same hour numbering as GroupTimeRow.Hour.
		/// </summary>
		public int Day { get; set; }
		public long TotalSeconds { get; set; }
	}

	/// <summary>
	/// The seconds of a common group for the values of the columns a query groups by, in their order.
	/// </summary>
	public class GroupQueryTimeRow
	{
		public int CommonId { get; set; }
		/// <summary>
		/// One value per group-by column, each read as long. CommonId is field 0 and TotalSeconds
		/// is the last field.
		/// </summary>
		public long[] Values { get; set; }
		public long TotalSeconds { get; set; }
	}
}
