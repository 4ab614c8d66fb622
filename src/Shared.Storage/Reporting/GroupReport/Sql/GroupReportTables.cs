using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.GroupReport.Sql
{
	public static partial class GroupReportTables
	{
		/// <summary>
		/// The entity table groups are inserted through; Key quoted in lower case: a keyword in SQL Server, folded to lower case by PostgreSQL.
		/// </summary>
		public static DbTable GroupTable(string tablePrefix)
		{
			// Values are inserted by position, so a new column needs its value at the same place
			// in every row array.
			return DbTable.Create($"{tablePrefix}Group",
				DbColumn.Create<int>("ReportId"),
				DbColumn.Create<string>("GroupId"),
				DbColumn.Create<byte>("ReportGroupType"),
				DbColumn.Create<string>("KeyHash"),
				DbColumn.Create<string>("\"key\""),
				DbColumn.Create<string>("Name"),
				DbColumn.Create<string>("Color"),
				DbColumn.Create<bool>("SkipColor"),
				DbColumn.Create<byte[]>("Icon16"),
				DbColumn.Create<byte[]>("Icon32"),
				DbColumn.Create<string>("FolderId"),
				DbColumn.Create<string>("GroupType"),
				DbColumn.Create<string>("SourceId"),
				DbColumn.Create<int>("CurrentChangeSequence"),
				DbColumn.Create<int>("CurrentChangeRandomValue"),
				DbColumn.Create<string>("Other"));
		}
	}
}
