/*
 * Builds the SQL Server statement text that report storage runs against one report's timeline,
 * folder, group, group list and group list item tables. Each table name is the constructor's
 * prefix followed by a fixed suffix, so a prefix of "X_" targets X_Folder and X_GroupList. Every
 * statement filters or writes by @ReportId, and the caller binds that and the other named
 * parameters when it executes the returned text. Garbage collection for folders, groups and lists
 * goes through the shared helper, which deletes in batches, while timeline rows are removed all at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.Sql;

namespace Shared.Storage.MsSql.Reporting
{
    /// <summary>
    /// Holds no state beyond the prefix and the group table, so each method just builds and returns
    /// a new string.
    /// </summary>
    public class MsSqlEntityReportDatabaseProvider : ISqlEntityReportDatabaseProvider
    {
        /// <summary>
        /// Prepended verbatim to every table name; it is interpolated into the SQL text rather than
        /// bound as a parameter.
        /// </summary>
        private readonly string _tablePrefix;
        /// <summary>
        /// Built by GroupReportTables from the same prefix these statements use.
        /// </summary>
        public DbTable GroupTable { get; }

        public MsSqlEntityReportDatabaseProvider(string tablePrefix)
        {
            _tablePrefix = tablePrefix;
            GroupTable = GroupReportTables.GroupTable(tablePrefix);
        }

        public string GetTimelineSql()
        {
            // Only ReportId filters this read, so every timeline row of the report is returned.
            return
                "select TimelineKey, PublishKey, Name, SchemaName, SchemaVersion, BaseSchemaName, BaseSchemaVersion, OwnerId, Other " +
                $"from {_tablePrefix}Timeline where ReportId = @ReportId";
        }

        public string CreateTimelineSql()
        {
            return $"insert into {_tablePrefix}Timeline " +
                   "(ReportId, TimelineKey, PublishKey, Name, SchemaName, SchemaVersion, BaseSchemaName, BaseSchemaVersion, OwnerId, Other) " +
                   "values (@ReportId, @TimelineKey, @PublishKey, @Name, @SchemaName, @SchemaVersion, @BaseSchemaName, @BaseSchemaVersion,  @OwnerId, @Other)";
        }

        /// <summary>
        /// Only ReportId filters the update, so all timeline rows of the report receive the same
        /// values; TimelineKey and PublishKey are never changed here.
        /// </summary>
        public string UpdateTimelineSql()
        {
            return $"update {_tablePrefix}Timeline set Name = @Name, SchemaName = @SchemaName, SchemaVersion = @SchemaVersion, " +
                   $"BaseSchemaName = @BaseSchemaName, BaseSchemaVersion = @BaseSchemaVersion,   OwnerId = @OwnerId, Other = @Other where ReportId = @ReportId";
        }

        /// <summary>
        /// Unlike the other garbage statements, this removes every timeline row of the report in
        /// one statement rather than in batches of 1000.
        /// </summary>
        public string CollectTimelineGarbageSql()
        {
            return $"delete from {_tablePrefix}Timeline where ReportId = @ReportId";
        }

        public string GetFoldersSql(IEnumerable<string> folderIdParameters)
        {
            // Key is bracketed because KEY is a reserved word in T-SQL; every statement naming
            // that column does the same.
            return $"select FolderId, [Key], Name, Color, SourceId, CurrentChangeSequence,CurrentChangeRandomValue, Other from {_tablePrefix}Folder " +
                   $"where ReportId = @ReportId and FolderId in ({string.Join(",", folderIdParameters.Select(p => "@" + p))})";
        }

        public string CreateFolderSql()
        {
            return $"insert into {_tablePrefix}Folder(ReportId, FolderId, [Key], Name, Color, SourceId, CurrentChangeSequence,CurrentChangeRandomValue, Other) " +
                   "values (@ReportId, @FolderId, @Key, @Name, @Color, @SourceId, @CurrentChangeSequence,@CurrentChangeRandomValue, @Other)";
        }

        public string UpdateFolderSql()
        {
            // ReportId and FolderId identify the row and are not updated.
            return $"update {_tablePrefix}Folder set [Key] = @Key, Name = @Name, Color = @Color, SourceId = @SourceId, " +
                   "CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeRandomValue = @CurrentChangeRandomValue, Other = @Other where ReportId = @ReportId and FolderId = @FolderId";
        }

        public string DeleteFolderSql()
        {
            return $"delete from {_tablePrefix}Folder where ReportId = @ReportId and FolderId = @FolderId";
        }

        /// <summary>
        /// Each execution removes folders whose ids are among up to 1000 picked for the report.
        /// </summary>
        public string CollectFolderGarbageSql()
        {
            return MsSqlReportDatabaseProviderHelper.CollectTableGarbageSql($"{_tablePrefix}Folder", "FolderId");
        }

        public string GetGroupsSql(IEnumerable<string> groupIdParameters)
        {
            return "select GroupId, ReportGroupType, KeyHash, [Key], Name, Color, SkipColor, Icon16, Icon32, FolderId, GroupType, SourceId, " +
                $"CurrentChangeSequence,CurrentChangeRandomValue, Other from {_tablePrefix}Group " +
                $"where ReportId = @ReportId and GroupId in ({string.Join(",", groupIdParameters.Select(p => "@" + p))})";
        }

        public string UpdateGroupSql()
        {
            return $"update {_tablePrefix}Group set ReportGroupType = @ReportGroupType, KeyHash = @KeyHash, [Key] = @Key, " +
                   "Name = @Name, Color = @Color, SkipColor = @SkipColor, Icon16 = @Icon16, Icon32 = @Icon32, FolderId = @FolderId, GroupType = @GroupType, SourceId = @SourceId, CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeRandomValue = @CurrentChangeRandomValue, Other = @Other where ReportId = @ReportId and GroupId = @GroupId";
        }

        public string DeleteGroupSql()
        {
            return $"delete from {_tablePrefix}Group where ReportId = @ReportId and GroupId = @GroupId";
        }

        public string CollectGroupGarbageSql()
        {
            return MsSqlReportDatabaseProviderHelper.CollectTableGarbageSql($"{_tablePrefix}Group", "GroupId");
        }

        public string GetGroupListsSql(IEnumerable<string> groupListIdParameters)
        {
            return $"select GroupListId, ReportGroupType, KeyHash, [Key], Name, Color, SourceId, CurrentChangeSequence,CurrentChangeRandomValue, Other " +
                   $"from {_tablePrefix}GroupList " +
                   $"where ReportId = @ReportId and GroupListId in ({string.Join(",", groupListIdParameters.Select(p => "@" + p))})";
        }

        public string GetGroupListItemsSql(IEnumerable<string> groupListIdParameters)
        {
            return $"select GroupListId, GroupId, DisplayOrder from {_tablePrefix}GroupListItem " +
                   $"where ReportId = @ReportId and GroupListId in ({string.Join(",", groupListIdParameters.Select(p => "@" + p))})";
        }

        /// <summary>
        /// The subquery finds the lists holding any given group, and the outer query returns every
        /// item of those lists, including other groups. Example: L1 holds g1 and g2, L2 holds g3;
        /// passing only g1 returns both rows of L1 and none of L2.
        /// </summary>
        public string GetGroupListItemsForGroupListsContainingGroupIdsSql(IEnumerable<string> groupIdParameters)
        {
            return $"select GroupListId, GroupId, DisplayOrder " +
                   $"from {_tablePrefix}GroupListItem where ReportId = @ReportId and GroupListId in (" +
                   $"select GroupListId from {_tablePrefix}GroupListItem where ReportId = @ReportId and " +
                   $"GroupId in ({string.Join(",", groupIdParameters.Select(p => "@" + p))}))";
        }

        public string CreateGroupListSql()
        {
            return $"insert into {_tablePrefix}GroupList(ReportId, GroupListId, ReportGroupType, KeyHash, [Key], Name, Color, SourceId, " +
                   "CurrentChangeSequence,CurrentChangeRandomValue, Other) values (@ReportId, @GroupListId, @ReportGroupType, @KeyHash, @Key, @Name, @Color, @SourceId, @CurrentChangeSequence, @CurrentChangeRandomValue, @Other)";
        }

        public string UpdateGroupListSql()
        {
            return $"update {_tablePrefix}GroupList set ReportGrouptype = @ReportGroupType, KeyHash = @KeyHash, [Key] = @Key, " +
                   "Name = @Name, Color = @Color, SourceId = @SourceId, CurrentChangeSequence = @CurrentChangeSequence, CurrentChangeRandomValue = @CurrentChangeRandomValue, Other = @Other where ReportId = @ReportId and GroupListId = @GroupListId";
        }

        public string DeleteGroupListSql()
        {
            return $"delete from {_tablePrefix}GroupList where ReportId = @ReportId and GroupListId = @GroupListId";
        }

        public string CreateGroupListItemSql()
        {
            return $"insert into {_tablePrefix}GroupListItem(ReportId, GroupListId, GroupId, DisplayOrder) " +
                   "values (@ReportId, @GroupListId, @GroupId, @DisplayOrder)";
        }

        /// <summary>
        /// Removes every item of one list at once, whatever its DisplayOrder.
        /// </summary>
        public string DeleteGroupListItemsSql()
        {
            return $"delete from {_tablePrefix}GroupListItem where ReportId = @ReportId and GroupListId = @GroupListId";
        }

        public string CollectGroupListGarbageSql()
        {
            return MsSqlReportDatabaseProviderHelper.CollectTableGarbageSql(
                $"{_tablePrefix}GroupList", "GroupListId");
        }

        /// <summary>
        /// Batched by GroupListId rather than by row: up to 1000 list ids are picked and all items
        /// carrying those ids are deleted, so one run can remove more than 1000 item rows.
        /// </summary>
        public string CollectGroupListItemGarbageSql()
        {
            return MsSqlReportDatabaseProviderHelper.CollectTableGarbageSql(
                $"{_tablePrefix}GroupListItem", "GroupListId");
        }
    }
}
