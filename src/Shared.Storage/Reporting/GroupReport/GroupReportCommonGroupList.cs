namespace Shared.Storage.Reporting.GroupReport
{
	/// <summary>
	/// A group list shared by every report: its id (CommonId) is what the time tables of its report group type hold.
	/// </summary>
	public class GroupReportCommonGroupList
	{
		public int CommonId { get; set; }
		/// <summary>
		/// Together with KeyHash, this is what GetCommonGroupListIds looks a list up by. CommonId
		/// is set by CreateCommonGroupList.
		/// </summary>
		public byte ReportGroupType { get; set; }
		public string KeyHash { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Color { get; set; }
	}
}
