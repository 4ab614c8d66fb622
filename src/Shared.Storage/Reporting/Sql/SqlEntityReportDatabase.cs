/*
 * Runs a dialect's entity SQL against one report database and keeps the shared
 * SqlEntityReportCache in line with its writes. Folder, group and group-list reads check the cache
 * first and query only the missing ids, binding them as Id1..IdN through GetByIds. Every write or
 * delete of a cached kind removes the affected row from the cache and schedules a second removal
 * for when the transaction ends. As a result, a rollback cannot leave a stale row behind. Timeline
 * and group-list-item rows are never cached. Report ids come from SqlReportingDatabase. Subclasses
 * supply the dialect's database provider and connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// Runs a dialect's entity report SQL (report ids, timeline, folders, groups, group lists) on a report database, keeping the cache current.
	/// </summary>
	public abstract class SqlEntityReportDatabase : IEntityReportDatabase
	{
		private readonly ISqlEntityReportDatabaseProvider _entityProvider;
		private readonly SqlReportingDatabase _reportingDatabase;
		/// <summary>
		/// Shared with other instances through the constructor, so a removal here also affects
		/// their reads.
		/// </summary>
		private readonly SqlEntityReportCache _cache;

		protected SqlEntityReportDatabase(ISqlDatabaseProvider databaseProvider, string connectionString,
			ISqlEntityReportDatabaseProvider entityReportDatabaseProvider, SqlReportingDatabase reportingDatabase, SqlEntityReportCache entityReportCache)
		{
			// The connection is resolved once, here, and every transaction this class starts uses
			// it.
			Database = databaseProvider.GetDatabase(connectionString);
			_entityProvider = entityReportDatabaseProvider;
			_reportingDatabase = reportingDatabase;
			_cache = entityReportCache;
		}

		protected ISqlDatabase Database { get; }

		public Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
		{
			return Database.StartTransactionAsync(cancellationToken);
		}

		public int GetReportId(IDatabaseQueryable queryable, string reportKey)
		{
			// May create the report's document and id on the given queryable.
			return _reportingDatabase.GetReportId(queryable, reportKey);
		}

		public ReportTimelineRow GetTimeline(IDatabaseQueryable queryable, int reportId)
		{
			// Returns null when the report has no timeline; the string columns go through `as
			// string`, so DBNull values become null.
			return queryable.ExecuteReader(_entityProvider.GetTimelineSql(), r => new ReportTimelineRow
			{
				TimelineKey = r["TimelineKey"] as string,
				PublishKey = r["PublishKey"] as string,
				Name = r["Name"] as string,
				SchemaName = r["SchemaName"] as string,
				SchemaVersion = r["SchemaVersion"] as string,
				BaseSchemaName = r["BaseSchemaName"] as string,
				BaseSchemaVersion = r["BaseSchemaVersion"] as string,
				OwnerId = r["OwnerId"] as string,
				Other = r["Other"] as string
			}, ReportIdParameter(reportId)).FirstOrDefault();
		}

		public void CreateTimeline(IDatabaseTransaction transaction, int reportId, ReportTimelineRow timeline)
		{
			// Only create sends TimelineKey and PublishKey, so UpdateTimeline cannot change these
			// two keys.
			transaction.ExecuteNonQuery(_entityProvider.CreateTimelineSql(), TimelineParameters(reportId, timeline)
				.Concat(new[] { DbQueryParameter.Create("TimelineKey", timeline.TimelineKey), DbQueryParameter.Create("PublishKey", timeline.PublishKey) }).ToArray());
		}

		public bool UpdateTimeline(IDatabaseTransaction transaction, int reportId, ReportTimelineRow timeline)
		{
			return transaction.ExecuteNonQuery(_entityProvider.UpdateTimelineSql(), TimelineParameters(reportId, timeline).ToArray()) > 0;
		}

		public void CollectTimelineGarbage(IDatabaseTransaction transaction, int reportId)
		{
			// Runs once, unlike the other garbage methods, which loop through CollectGarbage.
			transaction.ExecuteNonQuery(_entityProvider.CollectTimelineGarbageSql(), ReportIdParameter(reportId));
		}

		public List<ReportFolderRow> GetFolders(IDatabaseQueryable queryable, int reportId, IEnumerable<string> folderIds)
		{
			// FolderId goes through Convert.ToString, so a numeric id column still comes back as
			// the string key the cache uses. The two change columns go through Convert.ToInt32,
			// which throws on DBNull.
			return GetCached(queryable, reportId, folderIds, _cache.Folders, _entityProvider.GetFoldersSql, f => f.FolderId, r => new ReportFolderRow
			{
				FolderId = Convert.ToString(r["FolderId"]),
				Key = r["Key"] as string,
				Name = r["Name"] as string,
				Color = r["Color"] as string,
				SourceId = r["SourceId"] as string,
				CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
				CurrentChangeRandomValue = Convert.ToInt32(r["CurrentChangeRandomValue"]),
				Other = r["Other"] as string
			});
		}

		public void CreateFolder(IDatabaseTransaction transaction, int reportId, ReportFolderRow folder)
		{
			transaction.ExecuteNonQuery(_entityProvider.CreateFolderSql(), FolderParameters(reportId, folder));
			// Evicts after the insert so that a row cached earlier under this id is not served
			// again; the eviction repeats when the transaction ends.
			_cache.Folders.Remove(transaction, reportId, folder.FolderId);
		}

		public bool UpdateFolder(IDatabaseTransaction transaction, int reportId, ReportFolderRow folder)
		{
			var updated = transaction.ExecuteNonQuery(_entityProvider.UpdateFolderSql(), FolderParameters(reportId, folder)) > 0;
			// Evicts only when a row matched; an update that changed nothing leaves the cache as
			// it was.
			if (updated)
				_cache.Folders.Remove(transaction, reportId, folder.FolderId);
			return updated;
		}

		public bool DeleteFolder(IDatabaseTransaction transaction, int reportId, string folderId)
		{
			// Evicts before the delete and regardless of its result, so the next read always goes
			// to the database.
			_cache.Folders.Remove(transaction, reportId, folderId);
			return transaction.ExecuteNonQuery(_entityProvider.DeleteFolderSql(), ReportIdParameter(reportId), DbQueryParameter.Create("FolderId", folderId)) > 0;
		}

		public void CollectFolderGarbage(IDatabaseTransaction transaction, int reportId)
		{
			CollectGarbage(transaction, reportId, _entityProvider.CollectFolderGarbageSql());
			// The garbage statement does not report which ids it removed, so all cached folders of
			// the report are dropped.
			_cache.Folders.Clear(reportId);
		}

		public List<ReportGroupRow> GetGroups(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupIds)
		{
			// Icon16 and Icon32 are read as byte arrays; FolderId uses `as string`, so a null
			// folder stays null.
			return GetCached(queryable, reportId, groupIds, _cache.Groups, _entityProvider.GetGroupsSql, g => g.GroupId, r => new ReportGroupRow
			{
				GroupId = Convert.ToString(r["GroupId"]),
				ReportGroupType = Convert.ToByte(r["ReportGroupType"]),
				KeyHash = r["KeyHash"] as string,
				Key = r["Key"] as string,
				Name = r["Name"] as string,
				Color = r["Color"] as string,
				SkipColor = Convert.ToBoolean(r["SkipColor"]),
				Icon16 = r["Icon16"] as byte[],
				Icon32 = r["Icon32"] as byte[],
				FolderId = r["FolderId"] as string,
				GroupType = r["GroupType"] as string,
				SourceId = r["SourceId"] as string,
				CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
				CurrentChangeRandomValue = Convert.ToInt32(r["CurrentChangeRandomValue"]),
				Other = r["Other"] as string
			});
		}

		public void CreateGroups(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportGroupRow> groups)
		{
			// Enumerated once, because the rows are used both for the insert and for the cache
			// evictions.
			var rows = groups.ToList();
			// The value order has to line up with GroupTable's columns, starting with reportId.
			transaction.Insert(_entityProvider.GroupTable, rows.Select(g => new object[]
			{
				reportId, g.GroupId, g.ReportGroupType, g.KeyHash, g.Key, g.Name, g.Color, g.SkipColor, g.Icon16, g.Icon32,
				g.FolderId, g.GroupType, g.SourceId, g.CurrentChangeSequence, g.CurrentChangeRandomValue, g.Other
			}));
			// Evicts each inserted id with a repeat at transaction end, as CreateFolder does.
			rows.ForEach(g => _cache.Groups.Remove(transaction, reportId, g.GroupId));
		}

		public bool UpdateGroup(IDatabaseTransaction transaction, int reportId, ReportGroupRow group)
		{
			var updated = transaction.ExecuteNonQuery(_entityProvider.UpdateGroupSql(),
				ReportIdParameter(reportId),
				DbQueryParameter.Create("GroupId", group.GroupId),
				DbQueryParameter.Create("ReportGroupType", group.ReportGroupType),
				DbQueryParameter.Create("KeyHash", group.KeyHash),
				DbQueryParameter.Create("Key", group.Key),
				DbQueryParameter.Create("Name", group.Name),
				DbQueryParameter.Create("Color", group.Color),
				DbQueryParameter.Create("SkipColor", group.SkipColor),
				DbQueryParameter.Create("Icon16", group.Icon16),
				DbQueryParameter.Create("Icon32", group.Icon32),
				DbQueryParameter.Create("FolderId", group.FolderId),
				DbQueryParameter.Create("GroupType", group.GroupType),
				DbQueryParameter.Create("SourceId", group.SourceId),
				DbQueryParameter.Create("CurrentChangeSequence", group.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeRandomValue", group.CurrentChangeRandomValue),
				DbQueryParameter.Create("Other", group.Other)) > 0;
			// As with folders, the cached group is evicted only when a row was updated.
			if (updated)
				_cache.Groups.Remove(transaction, reportId, group.GroupId);
			return updated;
		}

		public bool DeleteGroup(IDatabaseTransaction transaction, int reportId, string groupId)
		{
			_cache.Groups.Remove(transaction, reportId, groupId);
			return transaction.ExecuteNonQuery(_entityProvider.DeleteGroupSql(), ReportIdParameter(reportId), DbQueryParameter.Create("GroupId", groupId)) > 0;
		}

		public void CollectGroupGarbage(IDatabaseTransaction transaction, int reportId)
		{
			CollectGarbage(transaction, reportId, _entityProvider.CollectGroupGarbageSql());
			_cache.Groups.Clear(reportId);
		}

		public List<ReportGroupListRow> GetGroupLists(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupListIds)
		{
			return GetCached(queryable, reportId, groupListIds, _cache.GroupLists, _entityProvider.GetGroupListsSql, l => l.GroupListId, r => new ReportGroupListRow
			{
				GroupListId = Convert.ToString(r["GroupListId"]),
				ReportGroupType = Convert.ToByte(r["ReportGroupType"]),
				KeyHash = r["KeyHash"] as string,
				Key = r["Key"] as string,
				Name = r["Name"] as string,
				Color = r["Color"] as string,
				SourceId = r["SourceId"] as string,
				CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]),
				CurrentChangeRandomValue = Convert.ToInt32(r["CurrentChangeRandomValue"]),
				Other = r["Other"] as string
			});
		}

		public List<ReportGroupListItemRow> GetGroupListItems(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupListIds)
		{
			// Group list items are not cached, so this always queries the database.
			return GetByIds(queryable, reportId, groupListIds, _entityProvider.GetGroupListItemsSql, ReadGroupListItem);
		}

		public List<ReportGroupListItemRow> GetGroupListItemsForGroupListsContainingGroupIds(IDatabaseQueryable queryable, int reportId, IEnumerable<string> groupIds)
		{
			// The Id parameters here are bound to group ids.
			return GetByIds(queryable, reportId, groupIds, _entityProvider.GetGroupListItemsForGroupListsContainingGroupIdsSql, ReadGroupListItem);
		}

		public void CreateGroupList(IDatabaseTransaction transaction, int reportId, ReportGroupListRow groupList)
		{
			transaction.ExecuteNonQuery(_entityProvider.CreateGroupListSql(), GroupListParameters(reportId, groupList));
			_cache.GroupLists.Remove(transaction, reportId, groupList.GroupListId);
		}

		public bool UpdateGroupList(IDatabaseTransaction transaction, int reportId, ReportGroupListRow groupList)
		{
			var updated = transaction.ExecuteNonQuery(_entityProvider.UpdateGroupListSql(), GroupListParameters(reportId, groupList)) > 0;
			if (updated)
				_cache.GroupLists.Remove(transaction, reportId, groupList.GroupListId);
			return updated;
		}

		public bool DeleteGroupList(IDatabaseTransaction transaction, int reportId, string groupListId)
		{
			_cache.GroupLists.Remove(transaction, reportId, groupListId);
			return transaction.ExecuteNonQuery(_entityProvider.DeleteGroupListSql(), ReportIdParameter(reportId), DbQueryParameter.Create("GroupListId", groupListId)) > 0;
		}

		public void CreateGroupListItems(IDatabaseTransaction transaction, int reportId, IEnumerable<ReportGroupListItemRow> items)
		{
			// One statement per item, all inside the caller's transaction; no cache work is needed
			// because items are never cached.
			foreach (var item in items)
			{
				transaction.ExecuteNonQuery(_entityProvider.CreateGroupListItemSql(),
					ReportIdParameter(reportId),
					DbQueryParameter.Create("GroupListId", item.GroupListId),
					DbQueryParameter.Create("GroupId", item.GroupId),
					DbQueryParameter.Create("DisplayOrder", item.DisplayOrder));
			}
		}

		public int DeleteGroupListItems(IDatabaseTransaction transaction, int reportId, string groupListId)
		{
			return transaction.ExecuteNonQuery(_entityProvider.DeleteGroupListItemsSql(), ReportIdParameter(reportId), DbQueryParameter.Create("GroupListId", groupListId));
		}

		public void CollectGroupListGarbage(IDatabaseTransaction transaction, int reportId)
		{
			CollectGarbage(transaction, reportId, _entityProvider.CollectGroupListGarbageSql());
			_cache.GroupLists.Clear(reportId);
		}

		public void CollectGroupListItemGarbage(IDatabaseTransaction transaction, int reportId)
		{
			// Unlike the other collections, this clears no cache, since items are not cached.
			CollectGarbage(transaction, reportId, _entityProvider.CollectGroupListItemGarbageSql());
		}

		protected static DbQueryParameter ReportIdParameter(int reportId)
		{
			return DbQueryParameter.Create("ReportId", reportId);
		}

		/// <summary>
		/// Runs a garbage statement (it deletes a batch of the report's rows) until it deletes nothing.
		/// </summary>
		protected static void CollectGarbage(IDatabaseTransaction transaction, int reportId, string sql)
		{
			// Example: if the statement removed at most 1000 rows per run and 2500 rows qualified,
			// it would run four times, returning 1000, 1000, 500 and 0.
			while (transaction.ExecuteNonQuery(sql, ReportIdParameter(reportId)) > 0)
			{
			}
		}

		/// <summary>
		/// Reads the rows of the ids, given to the SQL as parameters Id1, Id2, ... with ReportId.
		/// </summary>
		protected static List<T> GetByIds<T>(IDatabaseQueryable queryable, int reportId, IEnumerable<string> ids,
			Func<IEnumerable<string>, string> getSql, Func<IDataRecord, T> readRow)
		{
			// Duplicates are removed first, so each id is bound once. An empty list returns
			// without running any query.
			var idList = ids.Distinct().ToList();
			if (idList.Count == 0)
				return new List<T>();
			// Example: ids ["a","b","a"] become ["a","b"] and are bound as Id1=a and Id2=b, plus
			// ReportId; getSql receives ["Id1","Id2"].
			var names = idList.Select((id, i) => "Id" + (i + 1)).ToList();
			var parameters = idList.Select((id, i) => DbQueryParameter.Create(names[i], id)).Concat(new[] { ReportIdParameter(reportId) });
			return queryable.ExecuteReader(getSql(names), readRow, parameters.ToArray());
		}

		private static List<T> GetCached<T>(IDatabaseQueryable queryable, int reportId, IEnumerable<string> ids, SqlEntityReportCache.Table<T> cache,
			Func<IEnumerable<string>, string> getSql, Func<T, string> getId, Func<IDataRecord, T> readRow)
		{
			// Each id is served from the cache when present; only the ids missing from it go to
			// the database.
			var rows = cache.Get(reportId, ids.Distinct(), out var missingIds);
			// When every id was cached, missingIds is empty and GetByIds runs no query.
			foreach (var row in GetByIds(queryable, reportId, missingIds, getSql, readRow))
			{
				// When the read runs inside a transaction, the row is dropped again when that
				// transaction ends. Rows read outside a transaction stay cached until a write
				// evicts them.
				cache.Set(reportId, getId(row), row);
				(queryable as IDatabaseTransaction)?.WhenEnded(() => cache.Remove(reportId, getId(row)));
				// Cached rows come first, followed by the freshly read ones, so the result does
				// not follow the order of the requested ids.
				rows.Add(row);
			}
			return rows;
		}

		private static ReportGroupListItemRow ReadGroupListItem(IDataRecord record)
		{
			return new ReportGroupListItemRow
			{
				GroupListId = Convert.ToString(record["GroupListId"]),
				GroupId = Convert.ToString(record["GroupId"]),
				DisplayOrder = Convert.ToInt32(record["DisplayOrder"])
			};
		}

		/// <summary>
		/// Returned as an IEnumerable so that CreateTimeline can append the two key parameters.
		/// </summary>
		private static IEnumerable<DbQueryParameter> TimelineParameters(int reportId, ReportTimelineRow timeline)
		{
			return new[]
			{
				ReportIdParameter(reportId),
				DbQueryParameter.Create("Name", timeline.Name),
				DbQueryParameter.Create("SchemaName", timeline.SchemaName),
				DbQueryParameter.Create("SchemaVersion", timeline.SchemaVersion),
				DbQueryParameter.Create("BaseSchemaName", timeline.BaseSchemaName),
				DbQueryParameter.Create("BaseSchemaVersion", timeline.BaseSchemaVersion),
				DbQueryParameter.Create("OwnerId", timeline.OwnerId),
				DbQueryParameter.Create("Other", timeline.Other)
			};
		}

		/// <summary>
		/// Create and update share these parameters, so both statements must accept the same names.
		/// </summary>
		private static DbQueryParameter[] FolderParameters(int reportId, ReportFolderRow folder)
		{
			return new[]
			{
				ReportIdParameter(reportId),
				DbQueryParameter.Create("FolderId", folder.FolderId),
				DbQueryParameter.Create("Key", folder.Key),
				DbQueryParameter.Create("Name", folder.Name),
				DbQueryParameter.Create("Color", folder.Color),
				DbQueryParameter.Create("SourceId", folder.SourceId),
				DbQueryParameter.Create("CurrentChangeSequence", folder.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeRandomValue", folder.CurrentChangeRandomValue),
				DbQueryParameter.Create("Other", folder.Other)
			};
		}

		/// <summary>
		/// Shared by CreateGroupList and UpdateGroupList in the same way.
		/// </summary>
		private static DbQueryParameter[] GroupListParameters(int reportId, ReportGroupListRow groupList)
		{
			return new[]
			{
				ReportIdParameter(reportId),
				DbQueryParameter.Create("GroupListId", groupList.GroupListId),
				DbQueryParameter.Create("ReportGroupType", groupList.ReportGroupType),
				DbQueryParameter.Create("KeyHash", groupList.KeyHash),
				DbQueryParameter.Create("Key", groupList.Key),
				DbQueryParameter.Create("Name", groupList.Name),
				DbQueryParameter.Create("Color", groupList.Color),
				DbQueryParameter.Create("SourceId", groupList.SourceId),
				DbQueryParameter.Create("CurrentChangeSequence", groupList.CurrentChangeSequence),
				DbQueryParameter.Create("CurrentChangeRandomValue", groupList.CurrentChangeRandomValue),
				DbQueryParameter.Create("Other", groupList.Other)
			};
		}
	}
}
