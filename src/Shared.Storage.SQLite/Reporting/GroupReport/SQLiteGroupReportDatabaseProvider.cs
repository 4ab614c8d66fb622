/*
 * Builds the SQLite SQL text for the group report store. It covers the shared CommonGroup and
 * CommonGroupList rows, keyed by report group type and key hash, and the per-grouping time tables
 * that hold seconds per report, hour and common id. It also builds the aggregate queries that read
 * those tables. Most methods only return strings whose @-named parameters the caller must bind;
 * the two Create methods also run their insert on the given transaction and return the new row id.
 * Hours are whole hours counted from 0001-01-01, and the date helpers shift them by shiftDayStart
 * before cutting days, weeks, months and years. Aggregate queries union the signed rows of each
 * time table over the requested hour ranges, then filter and group that union in an outer select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.ReportQueries;

namespace Shared.Storage.SQLite.Reporting.GroupReport
{
  /// <summary>
  /// Holds no state beyond the connection string and the week expressions built once in the
  /// constructor, so its SQL builders can be called in any order.
  /// </summary>
  public class SQLiteGroupReportDatabaseProvider : ISqlGroupReportDatabaseProvider
  {
    /// <summary>
    /// Prefix of every table name this provider writes into SQL; it is also passed to
    /// GroupReportTables so generated names and table definitions agree.
    /// </summary>
    public static readonly string TablePrefix = "Gr_";

    // Hours from 0001-01-01 to 1970-01-01, where SQLite's unixepoch starts.
    private const int UnixEpochHour = 17259888;

    public string ConnectionString { get; }
    /// <summary>
    /// Per first day of week, a format string with {0} for the hour column and {1} for
    /// shiftDayStart that yields the shifted hour where that week starts; GetDateSql fills it in.
    /// </summary>
    private readonly Dictionary<DayOfWeek, string> _weekSql;

    /// <summary>
    /// Table definitions built with the same prefix as the hand-written SQL below.
    /// </summary>
    public DbTable CommonGroupTable { get; } = GroupReportTables.CommonGroupTable(TablePrefix);
    public DbTable CommonGroupListTable { get; } = GroupReportTables.CommonGroupListTable(TablePrefix);

    public SQLiteGroupReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
    {
      // The database file and settings come from the global app settings under the GroupReport
      // name and the reporting database type.
      ConnectionString = appSettingsSnapshot.GetSQLiteConnectionString(
        "GroupReport",
        DatabaseTypes.Reporting,
        "ManicTimeReports.db");

      // The offset is the hours from a Monday midnight to the first day of week d, since shifted
      // hour 0 falls on a Monday (GetDayOfWeekSql maps it to 1): d=1 gives 0, d=2 gives 24, d=6
      // gives 120, and d=0 gives (7+0-1)*24=144 because (7-d)/7 is 1 only for d=0. The expression
      // subtracts the offset, floors to whole 168-hour weeks and adds it back, so with Sunday
      // first, hour 200 gives (200-144)/168*168+144 = 144.
      _weekSql = 0.Through(7).ToDictionary(d => (DayOfWeek) d,
        d => "(({0} - {1}) - " + ((7 - d) / 7 * 7 + d - 1) * 24 + ") / 168 * 168 + " + ((7 - d) / 7 * 7 + d - 1) * 24);
    }

    public string GetCommonGroupIdsSql(IEnumerable<string> keyHashParameters)
    {
      return $"select CommonId, KeyHash from {TablePrefix}CommonGroup " +
             $"where ReportGroupType = @ReportGroupType and KeyHash in ({string.Join(",", keyHashParameters.Select(p => "@" + p))})";
    }

    /// <summary>
    /// The insert and last_insert_rowid() run as one command on the caller's transaction, so the
    /// returned scalar is the CommonId SQLite assigned to this insert.
    /// </summary>
    public int CreateCommonGroupAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters)
    {
      var commonGroupIdSql =
        $"insert into {TablePrefix}CommonGroup(ReportGroupType, KeyHash, GroupType, [Key], Name, Color, Icon16, Icon32) " +
        "values(@ReportGroupType, @KeyHash, @GroupType, @Key, @Name, @Color, @Icon16, @Icon32); " +
        "select last_insert_rowid()";
      return transaction.ExecuteScalar(commonGroupIdSql, parameters).AsInt32();
    }

    public string UpdateCommonGroupSql(int? queryIndex)
    {
      return $"update {TablePrefix}CommonGroup set ReportGroupType = @ReportGroupType{queryIndex}, KeyHash = @KeyHash{queryIndex}, " +
             $"GroupType = @GroupType{queryIndex}, [Key] = @Key{queryIndex}, Name = @Name{queryIndex}, Color = @Color{queryIndex}, " +
             $"Icon16 = @Icon16{queryIndex}, Icon32 = @Icon32{queryIndex} " +
             $"where CommonId = @CommonId{queryIndex}";
    }

    /// <summary>
    /// Deletes CommonGroup rows that no Group row references by the same ReportGroupType and
    /// KeyHash; the left join leaves gtg columns null exactly for those rows.
    /// </summary>
    public string CollectCommonGroupGarbageSql()
    {
      return $"delete from {TablePrefix}CommonGroup where CommonId in " +
             $"(select dg.CommonId from {TablePrefix}CommonGroup dg " +
             $"left join {TablePrefix}Group gtg on dg.ReportGroupType = gtg.ReportGroupType and dg.KeyHash = gtg.KeyHash " +
             "where gtg.ReportGroupType is null)";
    }

    /// <summary>
    /// Same lookup as GetCommonGroupIdsSql, against CommonGroupList.
    /// </summary>
    public string GetCommonGroupListIdsSql(IEnumerable<string> keyHashParameters)
    {
      return $"select CommonId, KeyHash from {TablePrefix}CommonGroupList " +
             $"where ReportGroupType = @ReportGroupType and KeyHash in ({string.Join(",", keyHashParameters.Select(p => "@" + p))})";
    }

    /// <summary>
    /// Works like CreateCommonGroupAndGetId, but list rows carry no GroupType or icons.
    /// </summary>
    public int CreateCommonGroupListAndGetId(IDatabaseTransaction transaction, params DbQueryParameter[] parameters)
    {
      var commonGroupListIdSql =
        $"insert into {TablePrefix}CommonGroupList(ReportGroupType, KeyHash, [Key], Name, Color) " +
        "values(@ReportGroupType, @KeyHash, @Key, @Name, @Color); " +
        "select last_insert_rowid()";
      return transaction.ExecuteScalar(commonGroupListIdSql, parameters).AsInt32();
    }

    public string UpdateCommonGroupListSql()
    {
      return $"update {TablePrefix}CommonGroupList set ReportGroupType = @ReportGroupType, KeyHash = @KeyHash, " +
             "[Key] = @Key, Name = @Name, Color = @Color where CommonId = @CommonId";
    }

    /// <summary>
    /// Removes list rows that no GroupList row points to, using the same left-join test as the
    /// group garbage query.
    /// </summary>
    public string CollectCommonGroupListGarbageSql()
    {
      return $"delete from {TablePrefix}CommonGroupList where CommonId in " +
             $"(select dgl.CommonId from {TablePrefix}CommonGroupList dgl " +
             $"left join {TablePrefix}GroupList gtgl on dgl.ReportGroupType = gtgl.ReportGroupType and dgl.KeyHash = gtgl.KeyHash " +
             "where gtgl.ReportGroupType is null)";
    }

    public DbTable GroupTimeTable(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
    {
      return GroupReportTables.GroupTimeTable(TablePrefix, timeTableRule, reportGroupType);
    }

    public string GetGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, IEnumerable<string> hourParameters)
    {
      return $"select Hour, CommonId, TotalSeconds{GetDayOfWeekColumn(timeTableRule)} " +
             $"from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
             $"where ReportId = @ReportId {GetDayOfWeekCondition(timeTableRule, "@")} " +
             $"and Hour in ({string.Join(",", hourParameters.Select(p => "@" + p))})";
    }

    public string GetGroupTimeDuplicatesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
    {
      var tableName = GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType);
      return $"select gto.Hour, gto.TotalSeconds, gtn.TotalSeconds{GetDayOfWeekColumn(timeTableRule, "gto.")} " +
             $"from {tableName} gto join {tableName} gtn " +
             $"on gto.ReportId = gtn.ReportId and gto.Hour = gtn.Hour {GetDayOfWeekCondition(timeTableRule, "gto.", "gtn.")} " +
             "where gto.ReportId = @ReportId and gto.CommonId = @OldCommonId and gtn.CommonId = @NewCommonId";
    }

    /// <summary>
    /// Values go into the SQL as integer literals rather than parameters; a null dayOfWeek leaves
    /// out the DayOfWeek test.
    /// </summary>
    public string UpdateGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int reportId,
      int hour, int? dayOfWeek, int commonId, int totalSeconds)
    {
      return $"update {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} set TotalSeconds = {totalSeconds} " +
             $"where ReportId = {reportId} and Hour = {hour} and " +
             (dayOfWeek == null ? "" : $"DayOfWeek = {dayOfWeek} and ") +
             $"CommonId = {commonId}";
    }

    public string DeleteGroupTimeSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, int? queryIndex)
    {
      return $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
             $"where ReportId = @ReportId{queryIndex} and " +
             $"Hour = @Hour{queryIndex} {GetDayOfWeekCondition(timeTableRule, "@", "", queryIndex?.ToString())} and " +
             $"CommonId = @CommonId{queryIndex}";
    }

    /// <summary>
    /// Deletes every hour of one common id in one report.
    /// </summary>
    public string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
    {
      return $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
             "where ReportId = @ReportId and CommonId = @CommonId";
    }

    public string DeleteGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType, IEnumerable<string> hourParameters)
    {
      return $"delete from {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
             $"where ReportId = @ReportId and Hour in ({string.Join(",", hourParameters.Select(p => "@" + p))}) " +
             $"{GetDayOfWeekCondition(timeTableRule, "@")} and CommonId = @CommonId";
    }

    public string CopyGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte oldReportGroupType, byte newReportGroupType)
    {
      return $"insert into {GetGroupTimeTableName(timeTableRule.TimeGrouping, newReportGroupType)}" +
             $"(ReportId, Hour{GetDayOfWeekColumn(timeTableRule)}, CommonId, TotalSeconds) " +
             $"select ReportId, Hour{GetDayOfWeekColumn(timeTableRule)}, @NewCommonId, TotalSeconds " +
             $"from {GetGroupTimeTableName(timeTableRule.TimeGrouping, oldReportGroupType)} " +
             "where CommonId = @OldCommonId";
    }

    /// <summary>
    /// Relabels rows in place within one table and, like the copy, does not filter by report.
    /// </summary>
    public string MoveGroupTimesSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
    {
      return $"update {GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType)} " +
             "set CommonId = @NewCommonId where CommonId = @OldCommonId";
    }

    /// <summary>
    /// The table name and its Hour column go to the shared SQLite helper that builds the garbage
    /// query.
    /// </summary>
    public string CollectTimeGarbageSql(GroupReportTimeTableRule timeTableRule, byte reportGroupType)
    {
      return SQLiteReportDatabaseProviderHelper.CollectTableGarbageSql(GetGroupTimeTableName(timeTableRule.TimeGrouping, reportGroupType), "Hour");
    }

    public string GetCommonGroupListSql()
    {
      return $"select CommonId, ReportGroupType, KeyHash, [Key], Name, Color from {TablePrefix}CommonGroupList " +
             "where ReportGroupType = @ReportGroupType and [Key] like @KeyStart escape '\\'";
    }

    /// <summary>
    /// Ids are written inline as numbers, so the statement needs no parameters.
    /// </summary>
    public string GetCommonGroupListSql(IEnumerable<int> commonIds)
    {
      return $"select CommonId, ReportGroupType, KeyHash, [Key], Name, Color from {TablePrefix}CommonGroupList " +
             $"where CommonId in ({string.Join(", ", commonIds)})";
    }

    /// <summary>
    /// Sums signed seconds from the TagListBy time tables per CommonId and the requested group-by
    /// columns. Each key of hourQueryByTable yields one branch limited to its hour ranges, hour of
    /// day and weekday. Branches are joined with union all so equal rows all count, and the outer
    /// select filters by report and, when groupLists is non-empty, by its keys as CommonId values.
    /// </summary>
    public string GetQueryTimesSql(int[] reportIds, string selectColumns, string groupByColumns,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, Dictionary<int, GroupReportCommonGroupList> groupLists,
      int[] hoursOfDay, DayOfWeek[] daysOfWeek, int shiftDayStart)
    {
      // CommonId always leads both column lists, so results are always per common group.
      var groupByColumnsSql = string.IsNullOrEmpty(groupByColumns) ? "CommonId" : "CommonId, " + groupByColumns;
      var selectColumnsSql = string.IsNullOrEmpty(selectColumns) ? "CommonId" : "CommonId, " + selectColumns;
      // ReportId is added to each branch only when the select columns do not already mention it,
      // because the outer filter needs it; the test is a plain substring match.
      var reportIdSqlColumn = selectColumnsSql.Contains("ReportId") ? "" : "ReportId, ";

      var sql = new StringBuilder();
      sql.AppendLine($"select {groupByColumnsSql}, sum(TotalSeconds) TotalSeconds");
      sql.AppendLine("from (");
      // t.Key.HourSign is written directly before TotalSeconds, so a sign held there turns that
      // table's seconds negative in the sum.
      sql.AppendLine(string.Join("union all" + Environment.NewLine, hourQueryByTable.Select(t =>
        $"select {reportIdSqlColumn}{selectColumnsSql}, {t.Key.HourSign}TotalSeconds TotalSeconds" + Environment.NewLine +
        $"from {TablePrefix}TagListBy{t.Key.TimeGrouping} where " + Environment.NewLine +
        JoinFilters(GetHoursSql(t.Value), GetHourOfDaySql(hoursOfDay), GetDayOfWeekSql(daysOfWeek, shiftDayStart)))));
      sql.AppendLine($") t where ReportId in ({string.Join(",", reportIds)})");
      // An empty groupLists adds no CommonId filter, so every common group is returned.
      if (groupLists.Count > 0)
      {
        sql.AppendLine($" and CommonId in ({string.Join(",", groupLists.Keys)})");
      }
      sql.AppendLine($"group by {groupByColumnsSql}");
      return sql.ToString();
    }

    /// <summary>
    /// Gives the hour of day after shifting the day start, aliased Date: with shiftDayStart 6, hour
    /// 30 gives 0.
    /// </summary>
    public string GetHourOfDayColumnSql(int shiftDayStart)
    {
      return $"(Hour - {shiftDayStart})% 24 Date";
    }

    public string GetHourOfDaySql(int[] hoursOfDay)
    {
      // Null means no filter, and JoinFilters drops it; otherwise the test uses the unshifted Hour
      // % 24.
      if (hoursOfDay == null) return null;

      return $"Hour % 24 in ({string.Join(",", hoursOfDay)})";
    }

    /// <summary>
    /// Maps a shifted hour to DayOfWeek numbering: shifted hour 0 is day 0 and gives (0+1)%7 = 1,
    /// Monday, while hour 144 is day 6 and gives 0, Sunday. Null means no filter.
    /// </summary>
    public string GetDayOfWeekSql(DayOfWeek[] daysOfWeek, int shiftDayStart)
    {
      if (daysOfWeek == null) return null;

      return $"((Hour - {shiftDayStart}) / 24 + 1) % 7 in ({string.Join(",", daysOfWeek.Cast<int>())})";
    }

    /// <summary>
    /// Returns an SQL expression for the shifted hour at which the day, week, month or year holding
    /// hourColumn starts. Day floors to 24 hours, so hour 30 with shift 6 gives 24; Week uses the
    /// constructor's per-weekday format.
    /// </summary>
    public string GetDateSql(string hourColumn, GroupByTime dateType, DayOfWeek firstDayOfWeek, int shiftDayStart)
    {
      switch (dateType)
      {
        case GroupByTime.Day:
          return $"({hourColumn} - {shiftDayStart}) / 24 * 24";
        case GroupByTime.Week:
          return string.Format(_weekSql[firstDayOfWeek], hourColumn, shiftDayStart);
        case GroupByTime.Month:
          return GetPeriodStartSql(hourColumn, shiftDayStart, "start of month");
        case GroupByTime.Year:
          return GetPeriodStartSql(hourColumn, shiftDayStart, "start of year");
        default:
          // Any value other than the four handled cases throws.
          throw new ArgumentOutOfRangeException(nameof(dateType));
      }
    }

    /// <summary>
    /// Turns the shifted hour into Unix seconds by subtracting UnixEpochHour and multiplying by
    /// 3600, lets SQLite's 'unixepoch' and the start modifier find the period start, then converts
    /// the strftime('%s') text back to hours from 0001-01-01. Shifted hour UnixEpochHour is 0
    /// seconds, 1970-01-01, and comes back unchanged for 'start of month'.
    /// </summary>
    private static string GetPeriodStartSql(string hourColumn, int shiftDayStart, string startModifier)
    {
      return $"(cast(strftime('%s', (({hourColumn} - {shiftDayStart}) - {UnixEpochHour}) * 3600, 'unixepoch', '{startModifier}') as integer) / 3600 + {UnixEpochHour})";
    }

    /// <summary>
    /// Key hashes are inlined as quoted text literals and the group type as a number, so the
    /// statement takes no parameters.
    /// </summary>
    public string GetGroupReportCommonGroupsSql(IEnumerable<string> keyHashBatch, byte reportGroupType)
    {
      return $"select CommonId, ReportGroupType, KeyHash, GroupType, [Key], Name, Color, Icon16, Icon32 from {TablePrefix}CommonGroup " +
             $"where KeyHash in ({string.Join(", ", keyHashBatch.Select(QuoteText))}) " +
             $"and ReportGroupType = {reportGroupType}";
    }

    /// <summary>
    /// Returns one total of seconds over the requested hours, reports, weekdays and hours of day;
    /// each branch keeps ReportId and Hour so the outer filters can use them.
    /// </summary>
    public string GetTotalHoursSql(int[] reportIds, byte reportGroupType,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
      DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
    {
      return "select sum(TotalSeconds) TotalSeconds from (" + Environment.NewLine +
             GetTimesSql(reportGroupType, hourQueryByTable, k => "ReportId, Hour") +
             ") t where " + Environment.NewLine +
             JoinFilters($"ReportId in ({string.Join(",", reportIds)})", GetDayOfWeekSql(daysOfWeek, shiftDayStart), GetHourOfDaySql(hoursOfDay));
    }

    /// <summary>
    /// Ranks common groups by their summed seconds over the filtered hours and keeps the first
    /// maxResultCount.
    /// </summary>
    public string GetTopGroupsSql(int[] reportIds, byte reportGroupType, int maxResultCount,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
      DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
    {
      return "select CommonId, sum(TotalSeconds) TotalSeconds from (" + Environment.NewLine +
             GetTimesSql(reportGroupType, hourQueryByTable, k => "ReportId, Hour, CommonId") +
             ") t where " + Environment.NewLine +
             JoinFilters($"ReportId in ({string.Join(",", reportIds)})", GetDayOfWeekSql(daysOfWeek, shiftDayStart), GetHourOfDaySql(hoursOfDay)) + Environment.NewLine +
             "group by CommonId" + Environment.NewLine +
             "order by TotalSeconds desc" + Environment.NewLine +
             $"limit {maxResultCount}";
    }

    public string GetGroupReportCommonGroupsSql(IEnumerable<int> commonIds)
    {
      return $"select CommonId, ReportGroupType, KeyHash, GroupType, [Key], Name, Color, Icon16, Icon32 from {TablePrefix}CommonGroup " +
             $"where CommonId in ({string.Join(", ", commonIds)})";
    }

    /// <summary>
    /// Builds one ReportGroupType and KeyHash test per dictionary entry, joined with or; SQL binds
    /// and tighter than or, so each entry's pair stays together without parentheses.
    /// </summary>
    public string GetGroupReportCommonGroupSql(Dictionary<byte, HashSet<string>> keyHashesByGroupType)
    {
      return $"select CommonId, ReportGroupType, KeyHash from {TablePrefix}CommonGroup " + Environment.NewLine +
             $"where {string.Join(" or ", keyHashesByGroupType.Select(x => $"ReportGroupType = {x.Key} and KeyHash in ({string.Join(",", x.Value.Select(QuoteText))})"))}";
    }

    /// <summary>
    /// Sums seconds per report; a null commonIds drops the common id filter through JoinFilters.
    /// </summary>
    public string GetTotalSecondsByReportIdsSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, DayOfWeek[] daysOfWeek, int[] hoursOfDay, int shiftDayStart)
    {
      return "select ReportId, sum(TotalSeconds) TotalSeconds" + Environment.NewLine + "from (" + Environment.NewLine +
             GetTimesSql(reportGroupType, hourQueryByTable, k => "ReportId, Hour, CommonId") +
             ") t where " + Environment.NewLine +
             JoinFilters($"ReportId in ({string.Join(",", reportIds)})", GetCommonIdsSql(commonIds),
               GetDayOfWeekSql(daysOfWeek, shiftDayStart), GetHourOfDaySql(hoursOfDay)) + Environment.NewLine +
             "group by ReportId";
    }

    /// <summary>
    /// Sums per report and hour, with no weekday or hour-of-day filter.
    /// </summary>
    public string GetTotalSecondsByReportHourSql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable)
    {
      return "select ReportId, Hour, sum(TotalSeconds) TotalSeconds" + Environment.NewLine + "from (" + Environment.NewLine +
             GetTimesSql(reportGroupType, hourQueryByTable, k => "ReportId, Hour, CommonId") +
             ") t where " + Environment.NewLine +
             JoinFilters($"ReportId in ({string.Join(",", reportIds)})", GetCommonIdsSql(commonIds)) + Environment.NewLine +
             "group by ReportId, Hour";
    }

    /// <summary>
    /// Each branch computes the period start from Hour via GetDateSql and also keeps Hour itself,
    /// so the outer hour-of-day filter still applies before rows are grouped per CommonId and
    /// period.
    /// </summary>
    public string GetTotalSecondsByReportDaySql(IEnumerable<int> reportIds, IEnumerable<int> commonIds, byte reportGroupType,
      Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable, GroupByTime dateType, DayOfWeek firstDayOfWeek,
      int[] hoursOfDay, int shiftDayStart)
    {
      return "select CommonId, \"Day\", sum(TotalSeconds) TotalSeconds" + Environment.NewLine + "from (" + Environment.NewLine +
             GetTimesSql(reportGroupType, hourQueryByTable,
               k => $"ReportId, CommonId, {GetDateSql("Hour", dateType, firstDayOfWeek, shiftDayStart)} \"Day\", Hour") +
             ") t where " + Environment.NewLine +
             JoinFilters($"ReportId in ({string.Join(",", reportIds)})", GetCommonIdsSql(commonIds), GetHourOfDaySql(hoursOfDay)) + Environment.NewLine +
             "group by CommonId, \"Day\"";
    }

    /// <summary>
    /// The union of the time tables' rows in the hours asked: the columns, then TotalSeconds with the table's sign.
    /// </summary>
    private string GetTimesSql(byte reportGroupType, Dictionary<TableHourQueryKey, TableHourQuery[]> hourQueryByTable,
      Func<TableHourQueryKey, string> getColumns)
    {
      // Each branch reads the time table for its key's time grouping and this report group type,
      // limited only to its hour ranges, and leaves every other filter to the caller's outer
      // query. Each branch ends in a newline so that union all starts a new line.
      return string.Join("union all" + Environment.NewLine, hourQueryByTable.Select(t =>
        $"select {getColumns(t.Key)}, {t.Key.HourSign}TotalSeconds TotalSeconds" + Environment.NewLine +
        $"from {GetGroupTimeTableName(t.Key.TimeGrouping, reportGroupType)} where" + Environment.NewLine +
        GetHoursSql(t.Value) + Environment.NewLine));
    }

    private static string GetHoursSql(IEnumerable<TableHourQuery> hourQueries)
    {
      // Each range is inclusive at both ends and ranges are joined with or: From 10 and To 20
      // gives Hour between 10 and 20.
      return string.Join(" or ", hourQueries.Select(h => $"Hour between {(int) h.From} and {(int) h.To}"));
    }

    private static string GetCommonIdsSql(IEnumerable<int> commonIds)
    {
      // Null stands for no filter, which JoinFilters drops.
      return commonIds == null ? null : $"CommonId in ({string.Join(",", commonIds)})";
    }

    private static string JoinFilters(params string[] filters)
    {
      // Drops null filters and wraps each remaining one in parentheses before joining with and, so
      // an or inside one filter stays contained: ("ReportId in (1)", null, "Hour % 24 in (9)")
      // gives (ReportId in (1)) and (Hour % 24 in (9)).
      return string.Join(" and ", filters.Where(f => f != null).Select(f => $"({f})"));
    }

    private static string QuoteText(string text)
    {
      // Wraps text in single quotes and doubles any quote inside, as SQL literals require: a'b
      // becomes 'a''b'.
      return $"'{text?.Replace("'", "''")}'";
    }

    private string GetGroupTimeTableName(GroupReportTimeGrouping timeGrouping, byte reportGroupType)
    {
      return GroupReportTables.GetGroupTimeTableName(TablePrefix, timeGrouping, reportGroupType);
    }

    private string GetDayOfWeekColumn(GroupReportTimeTableRule timeTableRule, string columnPrefix = "")
    {
      // Returns empty when the rule's table has no DayOfWeek column, so callers can splice the
      // result in unconditionally.
      if (!timeTableRule.ContainsDayOfWeekColumn) return "";
      return $", {columnPrefix}DayOfWeek";
    }

    private string GetDayOfWeekCondition(GroupReportTimeTableRule timeTableRule, string columnPrefix1, string columnPrefix2 = "", string columnPostfix1 = "")
    {
      if (!timeTableRule.ContainsDayOfWeekColumn) return "";
      // Prefix1 plus the postfix names one side and prefix2 the other: ("gto.", "gtn.") gives and
      // gto.DayOfWeek = gtn.DayOfWeek, while ("@") gives and @DayOfWeek = DayOfWeek.
      return $"and {columnPrefix1}DayOfWeek{columnPostfix1} = {columnPrefix2}DayOfWeek";
    }
  }
}
