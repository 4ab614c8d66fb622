/*
 * Builds PostgreSQL statement text for group reports and runs the two inserts that must return a
 * generated id. One part keeps the CommonGroup and CommonGroupList lookup tables, which map a
 * report group type plus key hash to a CommonId. The rest reads and writes the per-time-grouping
 * tables that store TotalSeconds per report, hour, CommonId and, for some rules, DayOfWeek. The
 * report queries share one pattern: a union all of one select per time-grouping table, each
 * limited to its hour ranges, then an outer select that filters and groups. Day, week, month and
 * year bucketing of hours is built by GetDateSql, partly from week expressions prepared once in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.PostgreSql.Reporting.GroupReport
{
    /// <summary>
    /// Every table name is the "Gr_" prefix joined with a fixed suffix or a name from
    /// GroupReportTables. Apart from the two Create methods and the constructor, members only
    /// return SQL strings for the caller to run.
    /// </summary>
    public class PostgreSqlGroupReportDatabaseProvider : ISqlGroupReportDatabaseProvider
    {
        /// <summary>
        /// Shared by the table definitions, the name helper and every inline table name, so all
        /// statements here point at the same set of tables.
        /// </summary>
        public static readonly string TablePrefix = "Gr_";

        public string ConnectionString { get; }
        /// <summary>
        /// One format string per DayOfWeek: {0} takes the hour column and {1} the day-start shift.
        /// GetDateSql's Week case reads from it.
        /// </summary>
        private readonly Dictionary<DayOfWeek, string> _weekSql;

        public DbTable CommonGroupTable { get; } = GroupReportTables.CommonGroupTable(TablePrefix);
        public DbTable CommonGroupListTable { get; } = GroupReportTables.CommonGroupListTable(TablePrefix);

        public PostgreSqlGroupReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("GroupReport", DatabaseTypes.Reporting);
            // Throws during construction, so no statement here ever runs with a null connection
            // string.
            if (ConnectionString == null)
            {
                throw new InvalidOperationException(
                    "Sql Server connection string missing at activityReport.database.connectionString"
                    );
            }

            // The offset is ((7 - d)/7*7 + d - 1)*24 in integer math: Monday (1) gives 0, Tuesday
            // 24, Saturday 120, and Sunday (0) gives (7 + 0 - 1)*24 = 144. The SQL removes the
            // offset, rounds down to a multiple of 168 hours and adds the offset back. With a
            // Monday start and a shifted hour of 200, (200 - 0)/168*168 + 0 = 168. With a Sunday
            // start, (200 - 144)/168*168 + 144 = 144. GetDayOfWeekSql puts hour 0 on day (0/24 +
            // 1) % 7 = 1, Monday, which is why Monday's offset is zero.
            _weekSql = 0.Through(7).ToDictionary(d => (DayOfWeek) d,
                d => "(({0} - {1}) - " + ((7 - d)/7*7 + d - 1)*24 + ") / 168 * 168 + " + ((7 - d)/7*7 + d - 1)*24);
        }

        public string GetCommonGroupIdsSql(IEnumerable<string> keyHashParameters)
        {
            return
                $"select CommonId, KeyHash from {TablePrefix}CommonGroup " +
                $"where ReportGroupType = @ReportGroupType and KeyHash in ({string.Join(",", keyHashParameters.Select(p => "@" + p))})";
        }

        /// <summary>
        /// Runs inside the caller's transaction. PostgreSQL's "returning commonid" makes the insert
        /// yield the new key, so ExecuteScalar returns it without a second query.
        /// </summary>
        public int CreateCommonGroupAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters)
        {
            var commonGroupIdSql =
                $"insert into {TablePrefix}CommonGroup(" +
                "ReportGroupType, KeyHash, GroupType, Key, Name, Color, Icon16, Icon32)" +
                "values(@ReportGroupType, @KeyHash, @GroupType, @Key, @Name, @Color, @Icon16, @Icon32) " +
                "returning commonid";
            return transaction.ExecuteScalar(commonGroupIdSql, parameters).AsInt32();
        }

        public string UpdateCommonGroupSql(int? queryIndex)
        {
            return
                $"update {TablePrefix}CommonGroup set ReportGroupType = @ReportGroupType{queryIndex}, KeyHash = @KeyHash{queryIndex}, " +
                $"GroupType = @GroupType{queryIndex}, Key = @Key{queryIndex}, Name = @Name{queryIndex}, Color = @Color{queryIndex}, " +
                $"Icon16 = @Icon16{queryIndex}, Icon32 = @Icon32{queryIndex} " +
                $"where CommonId = @CommonId{queryIndex}";
        }

        /// <summary>
        /// Anti-join: a CommonGroup row whose (ReportGroupType, KeyHash) pair has no match in the
        /// Group table leaves gtg columns null, and only those rows are deleted.
        /// </summary>
        public string CollectCommonGroupGarbageSql()
        {
            return
                $"delete from {TablePrefix}CommonGroup where CommonId in " +
                $"(select dg.CommonId from {TablePrefix}CommonGroup dg " +
                $"left join {TablePrefix}Group gtg on dg.ReportGroupType = gtg.ReportGroupType and dg.KeyHash = gtg.KeyHash " +
                $"where gtg.ReportGroupType is null)";
        }

        /// <summary>
        /// Same shape as GetCommonGroupIdsSql, but against CommonGroupList.
        /// </summary>
        public string GetCommonGroupListIdsSql(IEnumerable<string> keyHashParameters)
        {
            return
                $"select CommonId, KeyHash from {TablePrefix}CommonGroupList " +
                $"where ReportGroupType = @ReportGroupType and KeyHash in ({string.Join(",", keyHashParameters.Select(p => "@" + p))})";
        }

        /// <summary>
        /// Like CreateCommonGroupAndGetId, but for list rows, which have no GroupType or icon
        /// columns.
        /// </summary>
        public int CreateCommonGroupListAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters)
        {
            var commonGroupListIdSql =
                $"insert into {TablePrefix}CommonGroupList(" +
                "ReportGroupType, KeyHash, Key, Name, Color)" +
                "values(@ReportGroupType, @KeyHash, @Key, @Name, @Color) " +
                "returning commonid";
            return transaction.ExecuteScalar(commonGroupListIdSql, parameters).AsInt32();
        }

        /// <summary>
        /// Unlike UpdateCommonGroupSql there is no queryIndex, so only one update per command can
        /// use these parameter names.
        /// </summary>
        public string UpdateCommonGroupListSql()
        {
            return
                $"update {TablePrefix}CommonGroupList set ReportGroupType = @ReportGroupType, KeyHash = @KeyHash, " +
                $"Key = @Key, Name = @Name, Color = @Color where CommonId = @CommonId";
        }

        /// <summary>
        /// Same anti-join cleanup as CollectCommonGroupGarbageSql, matching list rows against the
        /// GroupList table.
        /// </summary>
        public string CollectCommonGroupListGarbageSql()
        {
            return
                $"delete from {TablePrefix}CommonGroupList where CommonId in " +
                $"(select dgl.CommonId from {TablePrefix}CommonGroupList dgl " +
                $"left join {TablePrefix}GroupList gtgl on dgl.ReportGroupType = gtgl.ReportGroupType and dgl.KeyHash = gtgl.KeyHash " +
                $"where gtgl.ReportGroupType is null)";
        }

        public DbTable GroupTimeTable(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
        {
            return GroupReportTables.GroupTimeTable(TablePrefix, timeTableRule, reportGroupType);
        }

        public string GetGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType,
            IEnumerable<string> hourParameters)
        {
            return
                $"select Hour, CommonId, TotalSeconds{GetDayOfWeekColumn(timeTableRule)} " +
                $"from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
                $"where ReportId = @ReportId {GetDayOfWeekCondition(timeTableRule, "@")} " +
                $"and Hour in ({string.Join(",", hourParameters.Select(p => "@" + p))})";
        }

        public string GetGroupTimeDuplicatesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
        {
            return
                $"select gto.Hour, gto.TotalSeconds, gtn.TotalSeconds{GetDayOfWeekColumn(timeTableRule, "gto.")} " +
                $"from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} gto " +
                $"join {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} gtn " +
                $"on gto.ReportId = gtn.ReportId and gto.Hour = gtn.Hour {GetDayOfWeekCondition(timeTableRule, "gto.", "gtn.")} " +
                "where gto.ReportId = @ReportId and gto.CommonId = @OldCommonId and gtn.CommonId = @NewCommonId";
        }

        /// <summary>
        /// Values are written straight into the text, not passed as parameters. A null dayOfWeek
        /// leaves out the DayOfWeek clause, which suits tables without that column.
        /// </summary>
        public string UpdateGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
            int hour, int? dayOfWeek, int commonId, int totalSeconds)
        {
            return
                $"update {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} set TotalSeconds = {totalSeconds} " +
                $"where ReportId = {reportId} and " +
                $"Hour = {hour} and " +
                (dayOfWeek == null ? "" : $"DayOfWeek = {dayOfWeek} and ") +
                $"CommonId = {commonId}";
        }

        public string DeleteGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int? queryIndex)
        {
            return
                $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
                $"where ReportId = @ReportId{queryIndex} and " +
                $"Hour = @Hour{queryIndex} {GetDayOfWeekCondition(timeTableRule, "@", "", queryIndex?.ToString())} and " +
                $"CommonId = @CommonId{queryIndex}";
        }

        /// <summary>
        /// Removes every hour of one CommonId for one report, whatever the DayOfWeek.
        /// </summary>
        public string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
        {
            return
                $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
                $"where ReportId = @ReportId and CommonId = @CommonId";
        }

        public string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, IEnumerable<string> hourParameters)
        {
            return
                $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
                $"where ReportId = @ReportId and Hour in ({string.Join(",", hourParameters.Select(p => "@" + p))}) " +
                $"{GetDayOfWeekCondition(timeTableRule, "@")} and CommonId = @CommonId";
        }

        public string CopyGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte oldReportGroupType, byte newReportGroupType)
        {
            return
                $"insert into {GetGroupTimeTableName(timeTableRule.TimeGrouping, newReportGroupType)}" +
                $"(ReportId, Hour{GetDayOfWeekColumn(timeTableRule)}, CommonId, TotalSeconds)" +
                $"select ReportId, Hour{GetDayOfWeekColumn(timeTableRule)}, @NewCommonId, TotalSeconds " +
                $"from {GetGroupTimeTableName(timeTableRule.TimeGrouping, oldReportGroupType)} " +
                $"where CommonId = @OldCommonId";
        }

        /// <summary>
        /// Repoints rows in place across all reports. It does not merge hours that already exist
        /// under the new id; GetGroupTimeDuplicatesSql finds those.
        /// </summary>
        public string MoveGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
        {
            return
                $"update {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
                $"set CommonId = @NewCommonId where CommonId = @OldCommonId";
        }

        /// <summary>
        /// The delete itself comes from the shared PostgreSQL helper, given this grouping's table
        /// name and "Hour" as the column name.
        /// </summary>
        public string CollectTimeGarbageSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
        {
            return PostgreSqlReportDatabaseProviderHelper.CollectTableGarbageSql(GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType), "Hour");
        }

        public string GetCommonGroupListSql()
        {
            return $"select CommonId, ReportGroupType, KeyHash, Key, Name, Color from {TablePrefix}CommonGroupList " +
                   "where ReportGroupType = @ReportGroupType and Key like @KeyStart";
        }

        /// <summary>
        /// Ids are ints joined into the text as literals, so no parameters are needed.
        /// </summary>
        public string GetCommonGroupListSql(IEnumerable<int> commonIds)
        {
            return $"select CommonId, ReportGroupType, KeyHash, Key, Name, Color from {TablePrefix}CommonGroupList " +
                $"where CommonId in ({string.Join(", ", commonIds)})";
        }

        /// <summary>
        /// Reads from the TagListBy tables named by each key's TimeGrouping, not through
        /// GetGroupTimeTableName. Every union branch gets the same filters for hour ranges, hour of
        /// day and day of week. The outer query filters by report and, when groupLists is
        /// non-empty, by its keys as CommonIds, then sums per CommonId plus the extra group-by
        /// columns.
        /// </summary>
        public string GetQueryTimesSql(int[] reportIds, string selectColumns, string groupByColumns,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, Dictionary<int, GroupReportCommonGroupList> groupLists,
            int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart)
        {
            var groupByColumnsSql = string.IsNullOrEmpty(groupByColumns) ? "CommonId" : "CommonId, " + groupByColumns;
            var selectColumnsSql = string.IsNullOrEmpty(selectColumns) ? "CommonId" : "CommonId, " + selectColumns;

            // The outer WHERE filters on ReportId, so the inner selects must expose it. It is
            // added only when the caller's columns lack it, which avoids a duplicate column.
            var reportIdSqlColumn = selectColumnsSql.Contains("ReportId") ? "" : "ReportId, ";

            var sql = new StringBuilder();
            sql.AppendLine($"select {groupByColumnsSql}, sum(TotalSeconds) TotalSeconds");
            sql.AppendLine("from (");
            // The first branch is written bare, and each later branch is preceded by "union all".
            // Duplicate rows are kept, so the outer sum counts every row.
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                // HourSign is placed right before TotalSeconds, so the key decides the sign of
                // that table's contribution to the sum.
                sql.AppendLine($"select {reportIdSqlColumn}{selectColumnsSql}, {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds");
                sql.AppendLine($"from {TablePrefix}TagListBy{hourByTimegrouping.Key.TimeGrouping} where ");

                // The hour-of-day and day-of-week helpers return null when their input is null.
                // Those entries are dropped, and the rest are each wrapped in parentheses so the
                // OR between hour ranges stays inside its group.
                var filters = new[]
                              {
                                  string.Join(" or ", hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")),
                                  GetHourOfDaySql(hoursOfDay),
                                  GetDayOfWeekSql(daysOfWeek, shiftDayStart)
                              };

                sql.AppendLine(
                    string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})"))
                );
            }
            sql.AppendLine($") t where ReportId in ({string.Join(",", reportIds)})");
            // An empty groupLists adds no CommonId filter, so all groups are included.
            if (groupLists.Count > 0)
            {
                sql.AppendLine($" and CommonId in ({string.Join(",", groupLists.Keys)})");
            }
            sql.AppendLine($"group by {groupByColumnsSql}");

            return sql.ToString();
        }

        /// <summary>
        /// Result is aliased Date and is the hour within a day that starts shiftDayStart hours
        /// later. For example, Hour 30 with a shift of 6 gives (30 - 6) % 24 = 0.
        /// </summary>
        public string GetHourOfDayColumnSql(int shiftDayStart)
        {
            return $"(Hour - {shiftDayStart})% 24 Date";
        }

        /// <summary>
        /// Compares the raw Hour modulo 24, without shiftDayStart. For example, Hour 50 matches 2.
        /// </summary>
        public string GetHourOfDaySql(int[] hoursOfDay)
        {
            if (hoursOfDay == null) return null;

            return $"Hour % 24 in ({string.Join(",", hoursOfDay)})";
        }

        /// <summary>
        /// Maps an hour to a DayOfWeek value: hour 0 gives (0/24 + 1) % 7 = 1 (Monday), and hour
        /// 144 gives (6 + 1) % 7 = 0 (Sunday). The shift is subtracted first, so with a shift of 6,
        /// hours 0 to 5 of a day count toward the previous day.
        /// </summary>
        public string GetDayOfWeekSql(DayOfWeek[] daysOfWeek, int shiftDayStart)
        {
            if (daysOfWeek != null)
            {
                return $"((Hour - {shiftDayStart}) / 24 + 1) % 7 in ({string.Join(",", daysOfWeek.Cast<int>())})";
            }

            return null;
        }

        /// <summary>
        /// Returns an expression giving the first hour of the bucket that holds hourColumn. Day
        /// rounds (hour - shift) down to a multiple of 24, so hour 50 with a shift of 2 gives 48.
        /// </summary>
        public string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart)
        {
            switch (dateType)
            {
                case GroupByTime.Day:
                    return $"({hourColumn} - {shiftDayStart}) / 24 * 24";
                case GroupByTime.Week:
                    // Fills the prepared week format with the column and the shift; see the
                    // constructor for the offsets.
                    return string.Format(_weekSql[firstDayOfWeek], hourColumn, shiftDayStart);
                case GroupByTime.Month:
                    // Removes the constant 16646280 from the shifted hour and adds that many hours
                    // to 1900-01-01. It then rebuilds the first day of that date's month from its
                    // year and month parts. The interval from 1900-01-01 is turned into hours
                    // (epoch seconds / 3600), and the constant is added back.
                    return
                        $"EXTRACT(epoch from" +
                        $"('1900-01-01'::date + make_interval(months:= (date_part('month', '1900-01-01'::date + make_interval(hours:= (({hourColumn} - {shiftDayStart}) - 16646280))) - 1)::integer) + " +
                        $"make_interval(years:= (date_part('year', '1900-01-01'::date + make_interval(hours:= (({hourColumn} - {shiftDayStart}) - 16646280)::integer)) - 1900)::integer) - '1900-01-01'::date" +
                        ")) / 3600 + 16646280";
                case GroupByTime.Year:
                    // Same approach as Month, but only the year part is kept, so the result is the
                    // first hour of January 1 of that year.
                    return
                        $"EXTRACT(epoch from " +
                        $"(('1900-01-01'::date + make_interval(years:=(date_part('year','1900-01-01'::date + make_interval(hours:=({hourColumn} - {shiftDayStart}) - 16646280)) - 1900)::integer)))-'1900-01-01'::date)/3600 + 16646280";
                default:
                    throw new ArgumentOutOfRangeException(nameof(dateType));
            }
        }

        /// <summary>
        /// Key hashes are written as quoted literals with each single quote doubled, so a quote
        /// inside a hash ends up as a character in the string, not as the end of the literal.
        /// </summary>
        public string GetGroupReportCommonGroupsSql(IEnumerable<string> keyHashBatch, byte reportGroupType)
        {
            return
                $"select CommonId, ReportGroupType, KeyHash, GroupType, Key, Name, Color, Icon16, Icon32 from {TablePrefix}CommonGroup " +
                $"where KeyHash in ({string.Join(", ", keyHashBatch.Select(h => $"'{h?.Replace("'", "''")}'"))}) " +
                $"and ReportGroupType = {reportGroupType}";
        }

        /// <summary>
        /// Returns one grand total. Each branch lists ReportId and Hour because GetQueryFilters
        /// tests them in the outer WHERE.
        /// </summary>
        public string GetTotalHoursSql(int[] reportIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
            DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
        {
            var sql = new StringBuilder();
            sql.AppendLine($"select sum(TotalSeconds) TotalSeconds from (");
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                sql.AppendLine($"select ReportId, Hour, {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds");
                sql.AppendLine($"from {GetGroupTimeTableName(hourByTimegrouping.Key.TimeGrouping, reportGroupType)} where");
                sql.AppendLine(
                    string.Join(" or ",
                        hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")));
            }
            sql.AppendLine($") t where ");
            // Report, day-of-week and hour-of-day filters are applied once, after the union, not
            // inside each branch.
            sql.AppendLine(GetQueryFilters(daysOfWeek, hoursOfDay, reportIds, shiftDayStart));

            return sql.ToString();
        }

        /// <summary>
        /// Same union as GetTotalHoursSql, but it sums per CommonId and returns only the
        /// maxResultCount largest totals.
        /// </summary>
        public string GetTopGroupsSql(int[] reportIds, byte reportGroupType, int maxResultCount,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
            DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
        {
            var sql = new StringBuilder();
            sql.AppendLine($"select CommonId, sum(TotalSeconds) TotalSeconds from (");
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                sql.AppendLine(
                    $"select ReportId, Hour, CommonId, {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds");
                sql.AppendLine($"from {GetGroupTimeTableName(hourByTimegrouping.Key.TimeGrouping, reportGroupType)} where");
                sql.AppendLine(
                    string.Join(" or ",
                        hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")));
            }
            sql.AppendLine($") t where ");
            sql.AppendLine(GetQueryFilters(daysOfWeek, hoursOfDay, reportIds, shiftDayStart));
            sql.AppendLine("group by CommonId");
            sql.AppendLine("order by TotalSeconds desc");
            sql.AppendLine($"limit {maxResultCount}");
            return sql.ToString();
        }

        /// <summary>
        /// The report filter is always present. Day and hour filters are left out when their arrays
        /// are null, and the remaining conditions are joined with AND, each in parentheses.
        /// </summary>
        private string GetQueryFilters(DayOfWeek[] daysOfWeek, int[] hoursOfDay, int[] reportIds, int shiftDayStart)
        {
            var filters = new[]
                          {
                              $"ReportId in ({string.Join(",", reportIds)})",
                              GetDayOfWeekSql(daysOfWeek, shiftDayStart),
                              GetHourOfDaySql(hoursOfDay)
                          };

            return
                string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})"));
        }

        public string GetGroupReportCommonGroupsSql(IEnumerable<int> commonIds)
        {
            return
                $"select CommonId, ReportGroupType, KeyHash, GroupType, Key, Name, Color, Icon16, Icon32 from {TablePrefix}CommonGroup " +
                $"where CommonId in ({string.Join(", ", commonIds)})";
        }

        private string GetGroupTimeTableName(GroupReportTimeGrouping timeGrouping, byte reportGroupType)
        {
            return GroupReportTables.GetGroupTimeTableName(TablePrefix, timeGrouping, reportGroupType);
        }

        /// <summary>
        /// Builds one OR clause per report group type, each limited to that type's hashes, with
        /// quotes doubled as in GetGroupReportCommonGroupsSql.
        /// </summary>
        public string GetGroupReportCommonGroupSql(Dictionary<byte, HashSet<string>> keyHashesByGroupType)
        {
            var sql = new StringBuilder();
            sql.AppendLine($"select CommonId, ReportGroupType, KeyHash from {TablePrefix}CommonGroup ");
            sql.AppendLine($"where {string.Join(" or ", keyHashesByGroupType.Select(x => $"ReportGroupType = {x.Key} and KeyHash in ({string.Join(",", x.Value.Select(kh => $"'{kh?.Replace("'", "''")}'"))})"))}");

            return sql.ToString();
        }

        /// <summary>
        /// Totals per report. A null commonIds means no CommonId filter; otherwise the same union
        /// is filtered by the ids and the optional day and hour filters.
        /// </summary>
        public string GetTotalSecondsByReportIdsSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select ReportId, sum(TotalSeconds) TotalSeconds");
            sql.AppendLine("from (");
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                sql.AppendLine($"select ReportId, Hour, CommonId, {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds");
                sql.AppendLine($"from {GetGroupTimeTableName(hourByTimegrouping.Key.TimeGrouping, reportGroupType)} where");
                sql.AppendLine(string.Join(" or ", hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")));
            }
            sql.AppendLine($") t where ");
            var filters = new[]
                          {
                              $"ReportId in ({string.Join(",", reportIds)})",
                              commonIds == null ? null : $"CommonId in ({string.Join(",", commonIds)})",
                              GetDayOfWeekSql(daysOfWeek, shiftDayStart),
                              GetHourOfDaySql(hoursOfDay)
                          };
            sql.AppendLine(string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})")));
            sql.AppendLine("group by ReportId");
            return sql.ToString();
        }

        /// <summary>
        /// Totals per report and stored Hour, filtered only by reports and, when not null,
        /// CommonIds. It takes no day or hour-of-day filters.
        /// </summary>
        public string GetTotalSecondsByReportHourSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select ReportId, Hour, sum(TotalSeconds) TotalSeconds");
            sql.AppendLine("from (");
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                sql.AppendLine($"select ReportId, Hour, CommonId, {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds");
                sql.AppendLine($"from {GetGroupTimeTableName(hourByTimegrouping.Key.TimeGrouping, reportGroupType)} where");
                sql.AppendLine(string.Join(" or ",hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")));
            }
            sql.AppendLine($") t where ");
            var filters = new[]
                          {
                              $"ReportId in ({string.Join(",", reportIds)})",
                              commonIds == null ? null : $"CommonId in ({string.Join(",", commonIds)})"
                          };
            sql.AppendLine(string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})")));
            sql.AppendLine("group by ReportId, Hour");
            return sql.ToString();
        }

        /// <summary>
        /// Each branch computes a "Day" bucket from GetDateSql. Depending on dateType this is the
        /// first hour of the day, week, month or year. The branches then sum per CommonId and
        /// bucket. The hour-of-day filter is applied outside the union, on the Hour column each
        /// branch keeps for that purpose.
        /// </summary>
        public string GetTotalSecondsByReportDaySql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
            Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek,
            int[] hoursOfDay, int shiftDayStart)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select CommonId, \"Day\", sum(TotalSeconds) TotalSeconds");
            sql.AppendLine("from (");
            var unionNeeded = false;
            foreach (var hourByTimegrouping in hourQueryByTable)
            {
                if (!unionNeeded)
                {
                    unionNeeded = true;
                }
                else
                {
                    sql.AppendLine("union all");
                }

                // "Day" is quoted so the name keeps its capital D in PostgreSQL. Unquoted names
                // are folded to lowercase.
                sql.AppendLine($"select ReportId, CommonId, {GetDateSql("Hour", dateType, firstDayOfWeek, shiftDayStart)} \"Day\", {hourByTimegrouping.Key.HourSign}TotalSeconds TotalSeconds, Hour");
                sql.AppendLine($"from {GetGroupTimeTableName(hourByTimegrouping.Key.TimeGrouping, reportGroupType)} where");
                sql.AppendLine(string.Join(" or ",hourByTimegrouping.Value.Select(h => $"Hour between {(int)h.From} and {(int)h.To}")));
            }
            sql.AppendLine($") t where ");
            var filters = new[]
                          {
                              $"ReportId in ({string.Join(",", reportIds)})",
                              commonIds == null ? null : $"CommonId in ({string.Join(",", commonIds)})",
                              GetHourOfDaySql(hoursOfDay)
                          };
            sql.AppendLine(string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})")));
            sql.AppendLine("group by CommonId, \"Day\"");
            return sql.ToString();
        }

        /// <summary>
        /// Returns an empty string for rules without a DayOfWeek column, so callers can always
        /// insert the result into a column list.
        /// </summary>
        private string GetDayOfWeekColumn(GroupReportTimeTableRule timeTableRule, string columnPrefix = "")
        {
            if (!timeTableRule.ContainsDayOfWeekColumn) return "";
            return $", {columnPrefix}DayOfWeek";
        }

        /// <summary>
        /// columnPrefix1 and columnPostfix1 go around the left DayOfWeek name, and columnPrefix2
        /// goes before the right one. The result starts with "and", so callers put it right after
        /// another condition.
        /// </summary>
        private string GetDayOfWeekCondition(GroupReportTimeTableRule timeTableRule, string columnPrefix1, string columnPrefix2 = "", string columnPostfix1 = "")
        {
            if (!timeTableRule.ContainsDayOfWeekColumn) return "";
            return $"and {columnPrefix1}DayOfWeek{columnPostfix1} = {columnPrefix2}DayOfWeek";
        }
    }
}
