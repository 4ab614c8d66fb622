/*
 * Row types of the entity report tables: timelines, folders, groups, group lists, and the groups
 * that each list holds with their display order. Folders, groups and group lists carry SourceId,
 * CurrentChangeSequence, CurrentChangeRandomValue and Other, as activity rows do. Groups and group
 * lists also carry a ReportGroupType and a KeyHash next to their Key, and the groups of
 * GroupReport carry the same two fields.
 */
namespace Shared.Storage.Reporting
{
	public class ReportTimelineRow
	{
		public string TimelineKey { get; set; }
		public string PublishKey { get; set; }
		public string Name { get; set; }
		public string SchemaName { get; set; }
		public string SchemaVersion { get; set; }
		public string BaseSchemaName { get; set; }
		public string BaseSchemaVersion { get; set; }
		public string OwnerId { get; set; }
		public string Other { get; set; }
	}

	public class ReportFolderRow
	{
		public string FolderId { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Color { get; set; }
		public string SourceId { get; set; }
		public int CurrentChangeSequence { get; set; }
		public int CurrentChangeRandomValue { get; set; }
		public string Other { get; set; }
	}

	public class ReportGroupRow
	{
		public string GroupId { get; set; }
		public byte ReportGroupType { get; set; }
		public string KeyHash { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Color { get; set; }
		public bool SkipColor { get; set; }
		public byte[] Icon16 { get; set; }
		public byte[] Icon32 { get; set; }
		public string FolderId { get; set; }
		public string GroupType { get; set; }
		public string SourceId { get; set; }
		public int CurrentChangeSequence { get; set; }
		public int CurrentChangeRandomValue { get; set; }
		public string Other { get; set; }
	}

	public class ReportGroupListRow
	{
		public string GroupListId { get; set; }
		public byte ReportGroupType { get; set; }
		public string KeyHash { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Color { get; set; }
		public string SourceId { get; set; }
		public int CurrentChangeSequence { get; set; }
		public int CurrentChangeRandomValue { get; set; }
		public string Other { get; set; }
	}

	public class ReportGroupListItemRow
	{
		public string GroupListId { get; set; }
		public string GroupId { get; set; }
		public int DisplayOrder { get; set; }
	}
}
