/*
 * Runs one group-report scenario with the group-report database on SQLite and on PostgreSQL, in a
 * single transaction that is never committed. It creates common groups and group lists and
 * collects unused common groups. It stores hourly times for three reports. It then checks totals,
 * top groups, and sums by report, hour and time bucket, with weekday, hour-of-day and day-start
 * filters. It also covers grouped query times, merging one list's times into another, copying
 * times to the tag type, time garbage and a subtracted time table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Autofac;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.ReportQueries;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class GroupReportTests
    {
        private const byte Tag = GroupReportTables.TagReportGroupType;
        private const byte TagList = GroupReportTables.TagListReportGroupType;
        /// <summary>
        /// The first time-table rule. The tests pair it with GroupReportTimeGrouping.Hour query
        /// keys and hour numbers.
        /// </summary>
        private static readonly GroupReportTimeTableRule ByHour = GroupReportTables.TimeTableRules[0];

        /// <summary>
        /// Hours since the start of DateTime's year 1 (Ticks / TicksPerHour): the hour numbers the
        /// rows and ranges use. A date without a time gives its midnight.
        /// </summary>
        private static int H(string localTime) => (int) (DateTime.Parse(localTime, CultureInfo.InvariantCulture).Ticks / TimeSpan.TicksPerHour);

        /// <summary>
        /// Queries the hour table over 2020 to 2030. Any ranges given are added under the "-" key,
        /// whose times are subtracted.
        /// </summary>
        private static Dictionary<TableHourQueryKey, TableHourQuery[]> All(params TableHourQuery[] subtracted)
        {
            var query = new Dictionary<TableHourQueryKey, TableHourQuery[]>
            {
                { new TableHourQueryKey(GroupReportTimeGrouping.Hour), new[] { new TableHourQuery(H("2020-01-01"), H("2030-01-01")) } }
            };
            if (subtracted.Length > 0)
                query.Add(new TableHourQueryKey(GroupReportTimeGrouping.Hour, "-"), subtracted);
            return query;
        }

        /// <summary>
        /// Sorts the formatted rows ordinally and joins them with spaces, so results compare
        /// independent of row order.
        /// </summary>
        private static string Rows<T>(IEnumerable<T> rows, Func<T, string> format) => string.Join(" ", rows.Select(format).OrderBy(r => r, StringComparer.Ordinal));

        private static string Rows(params string[] rows) => Rows(rows, r => r);

        [Theory]
        [InlineData("SQLite")]
        [InlineData("PostgreSql")]
        public void Group_report_keeps_common_groups_and_times_and_sums_them_alike_on_each_database(string database)
        {
            // For PostgreSQL only the groupReport section points at a new PostgreSQL database; the
            // other sections stay on SQLite. JsonValue turns the connection string into an escaped
            // JSON string, and the doubled braces are literal braces of the interpolated string.
            using var host = database == "SQLite" ? TestHost.SQLite() : TestHost.Create(@"{""other"":{""database"":{""provider"":""SQLite""}},""reporting"":{""database"":{""provider"":""SQLite""}}," +
                $@"""groupReport"":{{""database"":{{""provider"":""PostgreSql"",""connectionString"":{JsonValue.Create(TestHost.CreatePostgreSqlDatabase()).ToJsonString()}}}}}}}");
            var db = host.Container.Resolve<IGroupReportDatabase>();
            using var t = db.StartTransactionAsync(CancellationToken.None).Result;
            int r1 = db.GetReportId(t, "report 1"), r2 = db.GetReportId(t, "report 2");

            // Common groups and lists get ids and are found again by key hash, quotes included.
            var work = new GroupReportCommonGroup { ReportGroupType = Tag, KeyHash = "h:it's", Key = "it's", Name = "Work", Icon16 = new byte[] { 1, 2 } };
            var home = new GroupReportCommonGroup { ReportGroupType = Tag, KeyHash = "h:home", Key = "home", Name = "Home" };
            // CreateCommonGroup returns distinct ids and also sets CommonId on the object, which
            // the checks below read.
            Assert.NotEqual(db.CreateCommonGroup(t, work), db.CreateCommonGroup(t, home));
            Assert.Equal(work.CommonId, db.GetCommonGroupIds(t, Tag, new[] { "h:it's", "none" }).Single().CommonId);
            Assert.Equal(new byte[] { 1, 2 }, db.GetGroupReportCommonGroups(t, new[] { "h:it's" }, Tag).Single().Icon16);
            // The TagList entry asks for h:home, but no list has that hash. Only the two Tag
            // groups come back, so lookups are by type and hash together.
            Assert.Equal(Rows($"{home.CommonId}:h:home", $"{work.CommonId}:h:it's"), Rows(db.GetGroupReportCommonGroupIds(t,
                new Dictionary<byte, HashSet<string>> { { Tag, new HashSet<string> { "h:it's", "h:home" } }, { TagList, new HashSet<string> { "h:home" } } }), c => $"{c.CommonId}:{c.KeyHash}"));
            work.Name = "Work'";
            // The renamed group, with an apostrophe in its name, is written back, and the count of
            // updated rows is 1.
            Assert.Equal(1, db.UpdateCommonGroups(t, new[] { work }));
            Assert.Equal("Work'", db.GetGroupReportCommonGroups(t, new[] { work.CommonId }).Single().Name);
            var a = new GroupReportCommonGroupList { ReportGroupType = TagList, KeyHash = "l:it's", Key = "it's, home", Name = "A" };
            var b = new GroupReportCommonGroupList { ReportGroupType = TagList, KeyHash = "l:home", Key = "home", Name = "B" };
            db.CreateCommonGroupList(t, a);
            db.CreateCommonGroupList(t, b);
            Assert.Equal(b.CommonId, db.GetCommonGroupListIds(t, TagList, new[] { "l:home" }).Single().CommonId);
            // Searching Key for "it'" finds "it's, home". An empty search finds both lists, and
            // "%" finds none, so "%" is matched as plain text.
            Assert.Equal("it's, home", db.GetCommonGroupLists(t, TagList, "it'").Single().Key);
            Assert.Equal(2, db.GetCommonGroupLists(t, TagList, "").Count);
            Assert.Empty(db.GetCommonGroupLists(t, TagList, "%"));

            // Group garbage: a common group no report's group has goes.
            db.CreateGroups(t, r1, new[] { new ReportGroupRow { GroupId = "g1", ReportGroupType = Tag, KeyHash = "h:it's", Key = "it's" } });
            // Report 1's group has work's hash, so work stays. home has no report group and is the
            // one removed.
            Assert.Equal(1, db.CollectCommonGroupGarbage(t));
            Assert.Equal(new[] { work.CommonId }, db.GetGroupReportCommonGroups(t, new[] { work.CommonId, home.CommonId }).Select(c => c.CommonId));

            // Times by hour. Report 1: a 600 Sun 2023-12-31 23h, 1200 Mon 2024-01-01 02h; b 300 Mon 02h, 900 Wed 2024-01-03 10h. Report 2: a 100 Wed 10h.
            db.CreateGroupTimes(t, ByHour, TagList, r1, new[]
            {
                new GroupTimeRow { Hour = H("2023-12-31 23:00"), CommonId = a.CommonId, TotalSeconds = 600 },
                new GroupTimeRow { Hour = H("2024-01-01 02:00"), CommonId = a.CommonId, TotalSeconds = 1200 },
                new GroupTimeRow { Hour = H("2024-01-01 02:00"), CommonId = b.CommonId, TotalSeconds = 300 },
                new GroupTimeRow { Hour = H("2024-01-03 10:00"), CommonId = b.CommonId, TotalSeconds = 900 }
            });
            db.CreateGroupTimes(t, ByHour, TagList, r2, new[] { new GroupTimeRow { Hour = H("2024-01-03 10:00"), CommonId = a.CommonId, TotalSeconds = 100 } });
            // Only report 1's rows at Monday 02h: a 1200 and b 300.
            Assert.Equal(Rows($"{a.CommonId}:1200", $"{b.CommonId}:300"), Rows(db.GetGroupTimes(t, ByHour, TagList, r1, new[] { H("2024-01-01 02:00") }), g => $"{g.CommonId}:{g.TotalSeconds}"));

            // Totals: 3000 in report 1, 100 in report 2.
            int[] both = { r1, r2 }, one = { r1 };
            // 600 + 1200 + 300 + 900 in report 1 and 100 in report 2 give 3100.
            Assert.Equal(3100, db.GetTotalHours(t, both, TagList, All(), null, null, 0));
            // Subtracting Monday 02h removes a's 1200 and b's 300: 3000 − 1500 = 1500.
            Assert.Equal(1500, db.GetTotalHours(t, one, TagList, All(new TableHourQuery(H("2024-01-01 02:00"), H("2024-01-01 02:00"))), null, null, 0));
            // Hour of day 2 keeps only Monday 02h: 1200 + 300.
            Assert.Equal(1500, db.GetTotalHours(t, one, TagList, All(), null, new[] { 2 }, 0));
            Assert.Equal(1500, db.GetTotalHours(t, one, TagList, All(), new[] { DayOfWeek.Monday }, null, 0));
            // With the day starting at 4h, Monday 02h counts as Sunday: 600 + 1200 + 300 = 2100.
            Assert.Equal(2100, db.GetTotalHours(t, one, TagList, All(), new[] { DayOfWeek.Sunday }, null, 4));
            // a has 600 + 1200 = 1800 against b's 1200, so a is the one top group.
            Assert.Equal($"{a.CommonId}:1800", Rows(db.GetTopGroups(t, one, TagList, 1, All(), null, null, 0), g => $"{g.CommonId}:{g.TotalSeconds}"));
            // With hour 2 only, a's 1200 comes before b's 300: largest first.
            Assert.Equal(new long[] { 1200, 300 }, db.GetTopGroups(t, one, TagList, 5, All(), null, new[] { 2 }, 0).Select(g => g.TotalSeconds));
            Assert.Equal(Rows($"{r1}:3000", $"{r2}:100"), Rows(db.GetTotalSecondsByReportIds(t, both, null, TagList, All(), null, null, 0), r => $"{r.ReportId}:{r.TotalSeconds}"));
            // Only b, on Monday and Wednesday: 300 + 900 in report 1. Report 2 has no b times and
            // no row.
            Assert.Equal($"{r1}:1200", Rows(db.GetTotalSecondsByReportIds(t, both, new[] { b.CommonId }, TagList, All(), new[] { DayOfWeek.Wednesday, DayOfWeek.Monday }, null, 0), r => $"{r.ReportId}:{r.TotalSeconds}"));
            Assert.Equal(Rows($"{H("2023-12-31 23:00")}:600", $"{H("2024-01-01 02:00")}:1500", $"{H("2024-01-03 10:00")}:900"),
                Rows(db.GetTotalSecondsByReportHour(t, one, null, TagList, All()), r => $"{r.Hour}:{r.TotalSeconds}"));

            // Buckets of a: by day, week from Monday and from Sunday, month, year; with a day starting at 4h and an hour-of-day filter.
            string Buckets(GroupByTime by, DayOfWeek first, int shift, int[] hours = null) =>
                Rows(db.GetTotalSecondsByReportDay(t, one, new[] { a.CommonId }, TagList, All(), by, first, hours, shift), r => $"{r.Day}:{r.TotalSeconds}");
            // Each bucket is named by the hour number of its start. Sunday 23h and Monday 02h fall
            // on different days.
            Assert.Equal(Rows($"{H("2023-12-31")}:600", $"{H("2024-01-01")}:1200"), Buckets(GroupByTime.Day, DayOfWeek.Monday, 0));
            // Shifting the day start to 4h moves Monday 02h into Sunday: 600 + 1200.
            Assert.Equal($"{H("2023-12-31")}:1800", Buckets(GroupByTime.Day, DayOfWeek.Monday, 4));
            // Weeks from Monday put Sunday 2023-12-31 in the week of 2023-12-25. Weeks from Sunday
            // put both days in the week of 2023-12-31.
            Assert.Equal(Rows($"{H("2023-12-25")}:600", $"{H("2024-01-01")}:1200"), Buckets(GroupByTime.Week, DayOfWeek.Monday, 0));
            Assert.Equal($"{H("2023-12-31")}:1800", Buckets(GroupByTime.Week, DayOfWeek.Sunday, 0));
            Assert.Equal(Rows($"{H("2023-12-01")}:600", $"{H("2024-01-01")}:1200"), Buckets(GroupByTime.Month, DayOfWeek.Monday, 0));
            Assert.Equal($"{H("2024-01-01")}:1200", Buckets(GroupByTime.Month, DayOfWeek.Monday, 0, new[] { 2 }));
            // With the 4h shift, Monday 2024-01-01 02h belongs to Sunday 2023-12-31, so both times
            // land in 2023.
            Assert.Equal($"{H("2023-01-01")}:1800", Buckets(GroupByTime.Year, DayOfWeek.Monday, 4));

            // Tag-list query times grouped by the columns asked.
            var noLists = new Dictionary<int, GroupReportCommonGroupList>();
            // Grouped by ReportId, Values[0] holds the report id of each row.
            Assert.Equal(Rows($"{a.CommonId}:{r1}:1800", $"{a.CommonId}:{r2}:100", $"{b.CommonId}:{r1}:1200"),
                Rows(db.GetQueryTimes(t, both, "ReportId", "ReportId", All(), noLists, null, null, 0), q => $"{q.CommonId}:{q.Values[0]}:{q.TotalSeconds}"));
            // b is the only list passed, and a's 1200 at the same hour does not appear. With the
            // day starting at 4h, 02h becomes hour 22 of the shifted day: 2 − 4 + 24.
            Assert.Equal($"{b.CommonId}:22:300",
                Rows(db.GetQueryTimes(t, both, db.GetHourOfDayColumnSql(4), "Date", All(), new Dictionary<int, GroupReportCommonGroupList> { { b.CommonId, b } }, new[] { 2 }, null, 4),
                    q => $"{q.CommonId}:{q.Values[0]}:{q.TotalSeconds}"));
            // GetDateSql gives the start of the Monday week as a column named Date. Only the
            // Monday times are kept, both in the week of 2024-01-01.
            Assert.Equal(Rows($"{a.CommonId}:{H("2024-01-01")}:1200", $"{b.CommonId}:{H("2024-01-01")}:300"), Rows(db.GetQueryTimes(t, one, db.GetDateSql("Hour", GroupByTime.Week, DayOfWeek.Monday, 0) + " Date", "Date", All(),
                noLists, null, new[] { DayOfWeek.Monday }, 0), q => $"{q.CommonId}:{q.Values[0]}:{q.TotalSeconds}"));

            // Merging a into b: the duplicate hour summed, then a's other times moved; copied to the tag type; garbage of report 1 only.
            var duplicate = db.GetGroupTimeDuplicates(t, ByHour, TagList, r1, a.CommonId, b.CommonId).Single();
            Assert.Equal((H("2024-01-01 02:00"), 1200, 300), (duplicate.Hour, duplicate.OldTotalSeconds, duplicate.NewTotalSeconds));
            // b takes the sum 1500, and then a's row at that hour is deleted.
            db.UpdateGroupTime(t, ByHour, TagList, r1, new GroupTimeRow { Hour = duplicate.Hour, CommonId = b.CommonId, TotalSeconds = 1500 });
            Assert.Equal(1, db.DeleteGroupTimes(t, ByHour, TagList, r1, new[] { new GroupTimeRow { Hour = duplicate.Hour, CommonId = a.CommonId } }));
            // No report is given, so a's remaining rows move to b in every report: report 1's
            // Sunday 23h and report 2's Wednesday 10h.
            Assert.Equal(2, db.MoveGroupTimes(t, ByHour, TagList, a.CommonId, b.CommonId));
            // b now holds all of a's and b's seconds: 3000 in report 1 and 100 in report 2.
            Assert.Equal(Rows($"{r1}:3000", $"{r2}:100"), Rows(db.GetTotalSecondsByReportIds(t, both, new[] { b.CommonId }, TagList, All(), null, null, 0), r => $"{r.ReportId}:{r.TotalSeconds}"));
            // All four of b's rows, three in report 1 and one in report 2, are copied to the Tag
            // table under work's id.
            Assert.Equal(4, db.CopyGroupTimes(t, ByHour, TagList, Tag, b.CommonId, work.CommonId));
            Assert.Equal($"{work.CommonId}:3000", Rows(db.GetTopGroups(t, one, Tag, 5, All(), null, null, 0), g => $"{g.CommonId}:{g.TotalSeconds}"));
            // Clears report 1's TagList times, so only report 2's 100 is left.
            db.CollectTimeGarbage(t, ByHour, TagList, r1);
            Assert.Equal($"{r2}:100", Rows(db.GetTotalSecondsByReportIds(t, both, null, TagList, All(), null, null, 0), r => $"{r.ReportId}:{r.TotalSeconds}"));

            // A subtracted table first in the query: 1800 + 3600 - 1800.
            int r3 = db.GetReportId(t, "report 3");
            db.CreateGroupTimes(t, ByHour, TagList, r3, new[]
            {
                new GroupTimeRow { Hour = H("2024-02-01 10:00"), CommonId = a.CommonId, TotalSeconds = 1800 },
                new GroupTimeRow { Hour = H("2024-02-01 11:00"), CommonId = a.CommonId, TotalSeconds = 3600 }
            });
            Assert.Equal(3600, db.GetTotalHours(t, new[] { r3 }, TagList, new Dictionary<TableHourQueryKey, TableHourQuery[]>
            {
                { new TableHourQueryKey(GroupReportTimeGrouping.Hour, "-"), new[] { new TableHourQuery(H("2024-02-01 10:00"), H("2024-02-01 10:00")) } },
                { new TableHourQueryKey(GroupReportTimeGrouping.Hour), new[] { new TableHourQuery(H("2024-02-01 10:00"), H("2024-02-01 11:00")) } }
            }, null, null, 0));
        }
    }
}
