/*
 * Runs the group report database by pairing each operation with SQL from an
 * ISqlGroupReportDatabaseProvider. For each call it builds named parameters, asks the provider for
 * SQL that refers to those names, runs it on the given queryable or transaction, and maps the rows
 * to result objects. The private helpers at the end fix the parameter names, and batched
 * statements add a per-statement index to each name so that many statements can share one command.
 * Several lookups return an empty list, or 0, without querying when their key hashes, ids or hours
 * are empty. The entity tables, ReportIdParameter and CollectGarbage come from
 * SqlEntityReportDatabase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.ReportQueries;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sequences;

namespace Shared.Storage.Reporting.GroupReport.Sql
{
	/// <summary>
	/// Runs a dialect's group report SQL on the group report database; the entity tables through <see cref="SqlEntityReportDatabase"/>.
	/// </summary>
	public class SqlGroupReportDatabase : SqlEntityReportDatabase, IGroupReportDatabase, ICacheThings
	{
		/// <summary>
		/// Supplies every piece of SQL in this class except the entity report SQL, which the base
		/// class handles.
		/// </summary>
		private readonly ISqlGroupReportDatabaseProvider _provider;

		/// <summary>
		/// The group report provider supplies the connection string for the base class, so both
		/// providers work on the same database.
		/// </summary>
		public SqlGroupReportDatabase(ISqlDatabaseProvider databaseProvider, ISqlGroupReportDatabaseProvider groupReportDatabaseProvider,
			ISqlEntityReportDatabaseProvider entityReportDatabaseProvider, ISqlSequence sequence, SqlReportingDatabase reportingDatabase,
			SqlEntityReportCache entityReportCache)
			: base(databaseProvider, groupReportDatabaseProvider.ConnectionString, entityReportDatabaseProvider, reportingDatabase, entityReportCache)
		{
			_provider = groupReportDatabaseProvider;
		}

		/// <summary>
		/// Shares GetCommonIds with the list variant; only the SQL source differs.
		/// </summary>
		public List<GroupReportCommonId> GetCommonGroupIds(IDatabaseQueryable queryable, byte reportGroupType, IEnumerable<string> keyHashes)
		{
			return GetCommonIds(queryable, reportGroupType, keyHashes, _provider.GetCommonGroupIdsSql);
		}

		/// <summary>
		/// The assignment expression both stores the generated id on the object and returns it.
		/// </summary>
		public int CreateCommonGroup(IDatabaseTransaction transaction, GroupReportCommonGroup commonGroup)
		{
			return commonGroup.CommonId = _provider.CreateCommonGroupAndGetId(transaction, CommonGroupParameters(commonGroup, null).ToArray());
		}

		/// <summary>
		/// ExecuteBatch passes each statement's index to UpdateCommonGroupSql and to the parameter
		/// builder. Group 2, for example, binds ReportGroupType2 through Icon32_2 and CommonId2.
		/// </summary>
		public int UpdateCommonGroups(IDatabaseTransaction transaction, IEnumerable<GroupReportCommonGroup> commonGroups)
		{
			return transaction.ExecuteBatch(commonGroups, _provider.UpdateCommonGroupSql,
				(g, i) => CommonGroupParameters(g, i).Append(DbQueryParameter.Create("CommonId" + i, g.CommonId)));
		}

		/// <summary>
		/// Unlike CollectTimeGarbage, this takes no report id and covers the whole table.
		/// </summary>
		public int CollectCommonGroupGarbage(IDatabaseTransaction transaction)
		{
			return transaction.ExecuteNonQuery(_provider.CollectCommonGroupGarbageSql());
		}

		public List<GroupReportCommonId> GetCommonGroupListIds(IDatabaseQueryable queryable, byte reportGroupType, IEnumerable<string> keyHashes)
		{
			return GetCommonIds(queryable, reportGroupType, keyHashes, _provider.GetCommonGroupListIdsSql);
		}

		/// <summary>
		/// This goes through the same path as CreateCommonGroup, but without an index, because
		/// lists are never inserted in batches here.
		/// </summary>
		public int CreateCommonGroupList(IDatabaseTransaction transaction, GroupReportCommonGroupList commonGroupList)
		{
			return commonGroupList.CommonId = _provider.CreateCommonGroupListAndGetId(transaction, CommonGroupListParameters(commonGroupList).ToArray());
		}

		/// <summary>
		/// Returns true when at least one row was changed, so false means no list had that
		/// CommonId.
		/// </summary>
		public bool UpdateCommonGroupList(IDatabaseTransaction transaction, GroupReportCommonGroupList commonGroupList)
		{
			return transaction.ExecuteNonQuery(_provider.UpdateCommonGroupListSql(),
				CommonGroupListParameters(commonGroupList).Append(DbQueryParameter.Create("CommonId", commonGroupList.CommonId)).ToArray()) > 0;
		}

		public int CollectCommonGroupListGarbage(IDatabaseTransaction transaction)
		{
			return transaction.ExecuteNonQuery(_provider.CollectCommonGroupListGarbageSql());
		}

		/// <summary>
		/// Each value array must match the column order of the provider's GroupTimeTable. DayOfWeek
		/// is included only when the rule has that column, so a row's DayOfWeek is ignored
		/// otherwise.
		/// </summary>
		public void CreateGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, IEnumerable<GroupTimeRow> times)
		{
			transaction.Insert(_provider.GroupTimeTable(timeTableRule, reportGroupType), times.Select(t => timeTableRule.ContainsDayOfWeekColumn
				? new object[] { reportId, t.Hour, t.DayOfWeek, t.CommonId, t.TotalSeconds }
				: new object[] { reportId, t.Hour, t.CommonId, t.TotalSeconds }));
		}

		public List<GroupTimeRow> GetGroupTimes(IDatabaseQueryable queryable, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
			IEnumerable<int> hours, int? dayOfWeek = null)
		{
			// Duplicate hours are dropped before naming: hours 5, 3, 5 become Hour1 = 5 and Hour2
			// = 3.
			var hourParameters = HourParameters(hours);
			// With no hours the SQL would have an empty set of hours, so no query is run.
			if (hourParameters.Count == 0)
				return new List<GroupTimeRow>();
			// The parameters are ReportId, then DayOfWeek when the rule has it (its value may be
			// null), then the hour parameters. DayOfWeek is read only when the table has that
			// column; otherwise it stays null.
			return queryable.ExecuteReader(_provider.GetGroupTimesSql(timeTableRule, reportGroupType, hourParameters.Select(p => p.Name)), r => new GroupTimeRow
			{
				Hour = r["Hour"].AsInt32(),
				DayOfWeek = timeTableRule.ContainsDayOfWeekColumn ? r["DayOfWeek"].AsInt32() : (int?) null,
				CommonId = r["CommonId"].AsInt32(),
				TotalSeconds = r["TotalSeconds"].AsInt32()
			}, TimeParameters(timeTableRule, reportId, dayOfWeek).Concat(hourParameters).ToArray());
		}

		public List<GroupTimeDuplicateRow> GetGroupTimeDuplicates(IDatabaseQueryable queryable, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
			int oldCommonId, int newCommonId)
		{
			// Columns are read by index, not by name, so the provider's SQL must keep the order
			// hour, old seconds, new seconds, day of week.
			return queryable.ExecuteReader(_provider.GetGroupTimeDuplicatesSql(timeTableRule, reportGroupType), r => new GroupTimeDuplicateRow
			{
				Hour = r.GetValue(0).AsInt32(),
				OldTotalSeconds = r.GetValue(1).AsInt32(),
				NewTotalSeconds = r.GetValue(2).AsInt32(),
				DayOfWeek = timeTableRule.ContainsDayOfWeekColumn ? r.GetValue(3).AsInt32() : (int?) null
			}, ReportIdParameter(reportId), DbQueryParameter.Create("OldCommonId", oldCommonId), DbQueryParameter.Create("NewCommonId", newCommonId));
		}

		public bool UpdateGroupTime(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, GroupTimeRow time)
		{
			// A row's DayOfWeek is dropped when the table has no such column, so the provider
			// never gets a value for a column that does not exist.
			return transaction.ExecuteNonQuery(_provider.UpdateGroupTimeSql(timeTableRule, reportGroupType, reportId, time.Hour,
				timeTableRule.ContainsDayOfWeekColumn ? time.DayOfWeek : null, time.CommonId, time.TotalSeconds)) > 0;
		}

		public int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, IEnumerable<GroupTimeRow> times)
		{
			// Each row becomes its own statement with index i. The SQL and the parameters of the
			// same statement must use the same suffix.
			return transaction.ExecuteBatch(times, i => _provider.DeleteGroupTimeSql(timeTableRule, reportGroupType, i), (t, i) =>
			{
				var parameters = new List<DbQueryParameter>
				{
					DbQueryParameter.Create("ReportId" + i, reportId),
					DbQueryParameter.Create("Hour" + i, t.Hour),
					DbQueryParameter.Create("CommonId" + i, t.CommonId)
				};
				// Matches the tables without a day-of-week column, where the SQL has no DayOfWeek
				// parameter to bind.
				if (timeTableRule.ContainsDayOfWeekColumn)
					parameters.Add(DbQueryParameter.Create("DayOfWeek" + i, t.DayOfWeek));
				return parameters;
			});
		}

		/// <summary>
		/// Removes every hour of one common group in one report.
		/// </summary>
		public int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, int commonId)
		{
			return transaction.ExecuteNonQuery(_provider.DeleteGroupTimesSql(timeTableRule, reportGroupType),
				ReportIdParameter(reportId), DbQueryParameter.Create("CommonId", commonId));
		}

		public int DeleteGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId, int commonId,
			IEnumerable<int> hours, int? dayOfWeek = null)
		{
			var hourParameters = HourParameters(hours);
			// With no hours, nothing would be deleted; 0 is returned without running SQL.
			if (hourParameters.Count == 0)
				return 0;
			// The parameters are ReportId, optional DayOfWeek, Hour1..n, then CommonId.
			return transaction.ExecuteNonQuery(_provider.DeleteGroupTimesSql(timeTableRule, reportGroupType, hourParameters.Select(p => p.Name)),
				TimeParameters(timeTableRule, reportId, dayOfWeek).Concat(hourParameters).Append(DbQueryParameter.Create("CommonId", commonId)).ToArray());
		}

		/// <summary>
		/// No report id is bound, so the statement covers all reports.
		/// </summary>
		public int CopyGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte oldReportGroupType, byte newReportGroupType,
			int oldCommonId, int newCommonId)
		{
			return transaction.ExecuteNonQuery(_provider.CopyGroupTimesSql(timeTableRule, oldReportGroupType, newReportGroupType),
				DbQueryParameter.Create("OldCommonId", oldCommonId), DbQueryParameter.Create("NewCommonId", newCommonId));
		}

		/// <summary>
		/// As with copying, only the two ids are bound, so every report's rows change.
		/// </summary>
		public int MoveGroupTimes(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int oldCommonId, int newCommonId)
		{
			return transaction.ExecuteNonQuery(_provider.MoveGroupTimesSql(timeTableRule, reportGroupType),
				DbQueryParameter.Create("OldCommonId", oldCommonId), DbQueryParameter.Create("NewCommonId", newCommonId));
		}

		public void CollectTimeGarbage(IDatabaseTransaction transaction, GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId)
		{
			CollectGarbage(transaction, reportId, _provider.CollectTimeGarbageSql(timeTableRule, reportGroupType));
		}

		/// <summary>
		/// Matches list keys by prefix with a LIKE pattern, so wildcard characters in keyStart must
		/// be taken literally.
		/// </summary>
		public List<GroupReportCommonGroupList> GetCommonGroupLists(IDatabaseQueryable queryable, byte reportGroupType, string keyStart)
		{
			// Backslashes are escaped first so that the escapes added for % and _ are not doubled.
			// For example, "a_b%" becomes "a\_b\%%".
			var keyStartPattern = keyStart.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
			return queryable.ExecuteReader(_provider.GetCommonGroupListSql(), ReadCommonGroupList,
				DbQueryParameter.Create("ReportGroupType", reportGroupType), DbQueryParameter.Create("KeyStart", keyStartPattern));
		}

		/// <summary>
		/// The ids are collected once, so the caller's sequence is read only once, and an empty set
		/// skips the query.
		/// </summary>
		public List<GroupReportCommonGroupList> GetCommonGroupLists(IDatabaseQueryable queryable, IEnumerable<int> commonIds)
		{
			var ids = commonIds.ToList();
			return ids.Count == 0 ? new List<GroupReportCommonGroupList>() : queryable.ExecuteReader(_provider.GetCommonGroupListSql(ids), ReadCommonGroupList);
		}

		public string GetHourOfDayColumnSql(int shiftDayStart)
		{
			return _provider.GetHourOfDayColumnSql(shiftDayStart);
		}

		public string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart)
		{
			return _provider.GetDateSql(hourColumn, dateType, firstDayOfWeek, shiftDayStart);
		}

		public List<GroupQueryTimeRow> GetQueryTimes(IDatabaseQueryable queryable, int[] reportIds, string selectColumns, string groupByColumns,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, Dictionary<int, GroupReportCommonGroupList> groupLists,
			int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart)
		{
			// Column 0 is CommonId and the last column is the summed seconds. Every column between
			// them is a grouping value. With 5 fields, for example, Values holds columns 1 to 3
			// and TotalSeconds comes from column 4.
			return queryable.ExecuteReader(
				_provider.GetQueryTimesSql(reportIds, selectColumns, groupByColumns, hourQueryByTable, groupLists, hoursOfDay, daysOfWeek, shiftDayStart),
				r => new GroupQueryTimeRow
				{
					CommonId = r.GetValue(0).AsInt32(),
					Values = Enumerable.Range(1, r.FieldCount - 2).Select(i => Convert.ToInt64(r.GetValue(i))).ToArray(),
					TotalSeconds = Convert.ToInt64(r.GetValue(r.FieldCount - 1))
				});
		}

		/// <summary>
		/// The hashes go into the SQL text, so an empty list returns early instead of producing an
		/// empty set of values.
		/// </summary>
		public List<GroupReportCommonGroup> GetGroupReportCommonGroups(IDatabaseQueryable queryable, IEnumerable<string> keyHashes, byte reportGroupType)
		{
			var keyHashList = keyHashes.ToList();
			return keyHashList.Count == 0
				? new List<GroupReportCommonGroup>()
				: queryable.ExecuteReader(_provider.GetGroupReportCommonGroupsSql(keyHashList, reportGroupType), ReadCommonGroup);
		}

		public List<GroupReportCommonGroup> GetGroupReportCommonGroups(IDatabaseQueryable queryable, IEnumerable<int> commonIds)
		{
			var ids = commonIds.ToList();
			return ids.Count == 0 ? new List<GroupReportCommonGroup>() : queryable.ExecuteReader(_provider.GetGroupReportCommonGroupsSql(ids), ReadCommonGroup);
		}

		/// <summary>
		/// Group types with no hashes are removed first. If none are left, no query runs.
		/// </summary>
		public List<GroupReportCommonId> GetGroupReportCommonGroupIds(IDatabaseQueryable queryable, Dictionary<byte, HashSet<string>> keyHashesByGroupType)
		{
			var keyHashes = keyHashesByGroupType.Where(x => x.Value.Count > 0).ToDictionary(x => x.Key, x => x.Value);
			return keyHashes.Count == 0
				? new List<GroupReportCommonId>()
				: queryable.ExecuteReader(_provider.GetGroupReportCommonGroupSql(keyHashes), ReadCommonId);
		}

		/// <summary>
		/// Convert.ToInt64 accepts whichever integer type the dialect's scalar comes back as.
		/// </summary>
		public long GetTotalHours(IDatabaseQueryable queryable, int[] reportIds, byte reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
			DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
		{
			return Convert.ToInt64(queryable.ExecuteScalar(
				_provider.GetTotalHoursSql(reportIds, reportGroupType, hourQueryByTable, daysOfWeek, hoursOfDay, shiftDayStart)));
		}

		/// <summary>
		/// maxResultCount is passed into the SQL; the number of rows is not limited here.
		/// </summary>
		public List<GroupTotalRow> GetTopGroups(IDatabaseQueryable queryable, int[] reportIds, byte reportGroupType, int maxResultCount,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
		{
			return queryable.ExecuteReader(
				_provider.GetTopGroupsSql(reportIds, reportGroupType, maxResultCount, hourQueryByTable, daysOfWeek, hoursOfDay, shiftDayStart),
				r => new GroupTotalRow { CommonId = r["CommonId"].AsInt32(), TotalSeconds = Convert.ToInt64(r["TotalSeconds"]) });
		}

		public List<ReportTotalRow> GetTotalSecondsByReportIds(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
		{
			return queryable.ExecuteReader(
				_provider.GetTotalSecondsByReportIdsSql(reportIds, commonIds, reportGroupType, hourQueryByTable, daysOfWeek, hoursOfDay, shiftDayStart),
				r => new ReportTotalRow { ReportId = r["ReportId"].AsInt32(), TotalSeconds = Convert.ToInt64(r["TotalSeconds"]) });
		}

		public List<ReportHourTotalRow> GetTotalSecondsByReportHour(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable)
		{
			return queryable.ExecuteReader(
				_provider.GetTotalSecondsByReportHourSql(reportIds, commonIds, reportGroupType, hourQueryByTable),
				r => new ReportHourTotalRow { ReportId = r["ReportId"].AsInt32(), Hour = r["Hour"].AsInt32(), TotalSeconds = Convert.ToInt64(r["TotalSeconds"]) });
		}

		public List<GroupDayTotalRow> GetTotalSecondsByReportDay(IDatabaseQueryable queryable, IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
			Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek, int[] hoursOfDay, int shiftDayStart)
		{
			return queryable.ExecuteReader(
				_provider.GetTotalSecondsByReportDaySql(reportIds, commonIds, reportGroupType, hourQueryByTable, dateType, firstDayOfWeek, hoursOfDay, shiftDayStart),
				r => new GroupDayTotalRow { CommonId = r["CommonId"].AsInt32(), Day = r["Day"].AsInt32(), TotalSeconds = Convert.ToInt64(r["TotalSeconds"]) });
		}

		/// <summary>
		/// Both common group and common group list id lookups go through this method. The SQL comes
		/// from getSql, which receives the parameter names. ReportGroupType on each result is
		/// copied from the argument, not read from the row.
		/// </summary>
		private static List<GroupReportCommonId> GetCommonIds(IDatabaseQueryable queryable, byte reportGroupType, IEnumerable<string> keyHashes,
			Func<IEnumerable<string>, string> getSql)
		{
			// Duplicate hashes are removed, and numbering starts at 1: hashes "x", "y", "x" become
			// KeyHash1 = "x" and KeyHash2 = "y".
			var parameters = keyHashes.Distinct().Select((h, i) => DbQueryParameter.Create("KeyHash" + (i + 1), h)).ToList();
			if (parameters.Count == 0)
				return new List<GroupReportCommonId>();
			return queryable.ExecuteReader(getSql(parameters.Select(p => p.Name)),
				r => new GroupReportCommonId { CommonId = r["CommonId"].AsInt32(), ReportGroupType = reportGroupType, KeyHash = r["KeyHash"] as string },
				parameters.Append(DbQueryParameter.Create("ReportGroupType", reportGroupType)).ToArray());
		}

		/// <summary>
		/// The names Hour1..n must match the names passed to the provider's SQL. Both come from the
		/// same list.
		/// </summary>
		private static List<DbQueryParameter> HourParameters(IEnumerable<int> hours)
		{
			return hours.Distinct().Select((h, i) => DbQueryParameter.Create("Hour" + (i + 1), h)).ToList();
		}

		/// <summary>
		/// Because this is a lazy iterator, it is read again wherever the caller enumerates it.
		/// ReportId always comes first; DayOfWeek is added only for tables that have it.
		/// </summary>
		private static IEnumerable<DbQueryParameter> TimeParameters(GroupReportTimeTableRule timeTableRule, int reportId, int? dayOfWeek)
		{
			yield return ReportIdParameter(reportId);
			if (timeTableRule.ContainsDayOfWeekColumn)
				yield return DbQueryParameter.Create("DayOfWeek", dayOfWeek);
		}

		/// <summary>
		/// Concatenating a null queryIndex adds nothing, so a single statement uses "Key" while
		/// batch statement 2 uses "Key2".
		/// </summary>
		private static IEnumerable<DbQueryParameter> CommonGroupParameters(GroupReportCommonGroup commonGroup, int? queryIndex)
		{
			return new[]
			{
				DbQueryParameter.Create("ReportGroupType" + queryIndex, commonGroup.ReportGroupType),
				DbQueryParameter.Create("KeyHash" + queryIndex, commonGroup.KeyHash),
				DbQueryParameter.Create("GroupType" + queryIndex, commonGroup.GroupType),
				DbQueryParameter.Create("Key" + queryIndex, commonGroup.Key),
				DbQueryParameter.Create("Name" + queryIndex, commonGroup.Name),
				DbQueryParameter.Create("Color" + queryIndex, commonGroup.Color),
				DbQueryParameter.Create("Icon16" + queryIndex, commonGroup.Icon16),
				DbQueryParameter.Create("Icon32" + queryIndex, commonGroup.Icon32)
			};
		}

		/// <summary>
		/// There is no index, because lists are only inserted or updated one at a time.
		/// </summary>
		private static IEnumerable<DbQueryParameter> CommonGroupListParameters(GroupReportCommonGroupList commonGroupList)
		{
			return new[]
			{
				DbQueryParameter.Create("ReportGroupType", commonGroupList.ReportGroupType),
				DbQueryParameter.Create("KeyHash", commonGroupList.KeyHash),
				DbQueryParameter.Create("Key", commonGroupList.Key),
				DbQueryParameter.Create("Name", commonGroupList.Name),
				DbQueryParameter.Create("Color", commonGroupList.Color)
			};
		}

		/// <summary>
		/// The text and byte columns are read with `as`, so a database null (DBNull) becomes null.
		/// Convert.ToByte accepts whatever integer type the dialect returns for ReportGroupType.
		/// </summary>
		private static GroupReportCommonGroup ReadCommonGroup(IDataRecord record)
		{
			return new GroupReportCommonGroup
			{
				CommonId = record["CommonId"].AsInt32(),
				ReportGroupType = Convert.ToByte(record["ReportGroupType"]),
				KeyHash = record["KeyHash"] as string,
				GroupType = record["GroupType"] as string,
				Key = record["Key"] as string,
				Name = record["Name"] as string,
				Color = record["Color"] as string,
				Icon16 = record["Icon16"] as byte[],
				Icon32 = record["Icon32"] as byte[]
			};
		}

		/// <summary>
		/// Reads the same columns as ReadCommonGroup, except GroupType and the icons, which common
		/// group lists do not have.
		/// </summary>
		private static GroupReportCommonGroupList ReadCommonGroupList(IDataRecord record)
		{
			return new GroupReportCommonGroupList
			{
				CommonId = record["CommonId"].AsInt32(),
				ReportGroupType = Convert.ToByte(record["ReportGroupType"]),
				KeyHash = record["KeyHash"] as string,
				Key = record["Key"] as string,
				Name = record["Name"] as string,
				Color = record["Color"] as string
			};
		}

		/// <summary>
		/// Unlike GetCommonIds, this reads ReportGroupType from the row, because one query covers
		/// several group types.
		/// </summary>
		private static GroupReportCommonId ReadCommonId(IDataRecord record)
		{
			return new GroupReportCommonId
			{
				CommonId = record["CommonId"].AsInt32(),
				ReportGroupType = Convert.ToByte(record["ReportGroupType"]),
				KeyHash = record["KeyHash"] as string
			};
		}
	}
}
