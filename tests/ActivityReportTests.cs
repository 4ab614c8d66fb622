using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Timelines;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class ActivityReportTests
    {
        /// <summary>
        /// Unspecified-kind midnight that every activity time is built from. ToUniversalTime treats
        /// it as local time, so the UTC values the helpers store depend on the machine's time zone.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 3, 1);

        [Theory, InlineData("SQLite"), InlineData("PostgreSql")]
        public async Task ReportsEntitiesAndActivitiesAreStoredPerReport(string provider)
        {
            using var host = provider == "SQLite" ? TestHost.SQLite() : TestHost.PostgreSql();
            var db = host.Container.Resolve<IActivityReportDatabase>();
            int a, b;
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                // GetReportId maps a report key to an id. Two keys get different ids, and asking
                // again for "report-a" in the same transaction gives the same id back.
                a = db.GetReportId(tx, "report-a");
                b = db.GetReportId(tx, "report-b");
                Assert.NotEqual(a, b);
                Assert.Equal(a, db.GetReportId(tx, "report-a"));

                db.CreateTimeline(tx, a, new ReportTimelineRow { TimelineKey = "tk", PublishKey = "pk", Name = "n", SchemaName = "s", SchemaVersion = "1" });
                // The update row has no TimelineKey or PublishKey, yet the reopened read still
                // gives "tk" and "pk". The update therefore keeps those keys and changes only the
                // other columns.
                Assert.True(db.UpdateTimeline(tx, a, new ReportTimelineRow { Name = "n2", SchemaName = "s", SchemaVersion = "2", OwnerId = "o" }));
                db.CreateFolder(tx, a, new ReportFolderRow { FolderId = "f1", Key = "fk", Name = "folder" });
                Assert.True(db.UpdateFolder(tx, a, new ReportFolderRow { FolderId = "f1", Key = "fk", Name = "folder2", CurrentChangeSequence = 2 }));
                // Group id g1 is created in both reports with different names. Later, report a's
                // g1 is deleted while report b's g1 is still read as "b-one", so group ids count
                // per report.
                db.CreateGroups(tx, a, new[] { Group("g1", "one"), Group("g2", "two") });
                db.CreateGroups(tx, b, new[] { Group("g1", "b-one") });
                var updated = Group("g2", "two2");
                updated.Icon16 = new byte[] { 1, 2 };
                updated.SkipColor = true;
                Assert.True(db.UpdateGroup(tx, a, updated));
                db.CreateGroupList(tx, a, new ReportGroupListRow { GroupListId = "L1", KeyHash = "h", Key = "k", Name = "list" });
                Assert.True(db.UpdateGroupList(tx, a, new ReportGroupListRow { GroupListId = "L1", KeyHash = "h", Key = "k", Name = "list2" }));
                // L1 holds g1 at order 0 and g2 at order 1, and L2 holds g2. L3 holds g3, which
                // was never created as a group.
                db.CreateGroupListItems(tx, a, new[] { Item("L1", "g1", 0), Item("L1", "g2", 1), Item("L2", "g2", 0), Item("L3", "g3", 0) });

                // Report a's day: "early" 8–9 inactive, "one" 10–11 and "three" 12–13 in L1, and
                // "two" 11–12 in L2. Report b's single activity runs 9–14.
                db.InsertActivities(tx, a, new[]
                {
                    Activity("early", "L1", 8, 9, false), Activity("one", "L1", 10, 11), Activity("two", "L2", 11, 12), Activity("three", "L1", 12, 13)
                });
                db.InsertActivities(tx, b, new[] { Activity("b", "L1", 9, 14) });
                // 1200 inactive "old" rows lie 1000 hours before Day in group list L9. They fall
                // outside the day windows queried below, but inside the near-full range read after
                // garbage collection.
                db.InsertActivities(tx, a, Enumerable.Range(0, 1200).Select(i => Activity("old", "L9", -1000, -999, false)));
                tx.Commit();
            }

            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                // The 11–12 window returns "two" (11–12) and "b" (9–14). It leaves out "one",
                // which ends at 11, and "three", which starts at 12, so an activity that only
                // touches a bound of the window is not returned.
                var overlapping = db.GetActivities(tx, new[] { a, b }, Day.AddHours(11), Day.AddHours(12));
                Assert.Equal(new[] { "b", "two" }, overlapping.Select(x => x.Name).OrderBy(n => n));
                var two = overlapping.Single(x => x.Name == "two");
                Assert.Equal((a, "g-two", Day.AddHours(11).ToUniversalTime(), "two-source"), (two.ReportId, two.GroupId, two.StartUtcTime, two.SourceId));

                // Report a's minimum is 10h, not 8h from "early" or −1000h from "old". Inactive
                // activities therefore do not count toward the first and last times; report b
                // gives 9h and 14h.
                var firstLast = db.GetFirstLastActivities(tx, new[] { a, b }).ToDictionary(x => x.ReportId);
                Assert.Equal((Day.AddHours(10), Day.AddHours(13)), (firstLast[a].MinLocalTime, firstLast[a].MaxLocalTime));
                Assert.Equal((Day.AddHours(9), Day.AddHours(14)), (firstLast[b].MinLocalTime, firstLast[b].MaxLocalTime));

                // Renames every activity of report a in L1, the inactive "early" included, and
                // returns the count: early, one and three make 3.
                Assert.Equal(3, db.UpdateActivityNames(tx, a, "L1", "renamed"));
                two.IsActive = false;
                two.Notes = "changed";
                // Writes back the row read above with IsActive and Notes changed. The Notes are
                // read back as "changed" after the delete below.
                Assert.True(db.UpdateActivity(tx, a, two));
                // Finds "three" by its 12h local start in the whole day, then deletes it by the
                // ActivityId the read gave.
                var three = db.GetActivities(tx, new[] { a }, Day, Day.AddDays(1)).Single(x => x.StartLocalTime == Day.AddHours(12));
                Assert.True(db.DeleteActivity(tx, a, three.ActivityId));
                var day = db.GetActivities(tx, new[] { a, b }, Day, Day.AddDays(1));
                // Report a still has two "renamed" rows in L1 ("early" and "one"), so
                // GetActivities returns inactive rows as well, unlike the first/last query.
                Assert.Equal(new[] { $"{b}:L1:b", $"{a}:L1:renamed", $"{a}:L1:renamed", $"{a}:L2:two" }.OrderBy(n => n), day.Select(x => $"{x.ReportId}:{x.GroupListId}:{x.Name}").OrderBy(n => n));
                Assert.Equal("changed", day.Single(x => x.GroupListId == "L2").Notes);
                tx.Commit();
            }

            // A new container over the same databases reads the rows from the tables, not from the cache.
            using var reopened = Reopen(host);
            // Services resolved from the reopened container, which reads the same databases.
            var db2 = reopened.Container.Resolve<IActivityReportDatabase>();
            using (var tx = await db2.StartTransactionAsync(CancellationToken.None))
            {
                Assert.Equal(a, db2.GetReportId(tx, "report-a"));
                var timeline = db2.GetTimeline(tx, a);
                Assert.Equal(("tk", "pk", "n2", "2", "o"), (timeline.TimelineKey, timeline.PublishKey, timeline.Name, timeline.SchemaVersion, timeline.OwnerId));
                Assert.Null(db2.GetTimeline(tx, b));
                // Asking for f1 and the unknown f9 returns only f1, with the name and change
                // sequence from the update.
                Assert.Equal(("folder2", 2), db2.GetFolders(tx, a, new[] { "f1", "f9" }).Select(f => (f.Name, f.CurrentChangeSequence)).Single());
                var groups = db2.GetGroups(tx, a, new[] { "g1", "g2" }).OrderBy(g => g.GroupId).ToList();
                Assert.Equal(new[] { "one", "two2" }, groups.Select(g => g.Name));
                // Report group type 3 and Key "fk" come from the Group helper. SkipColor and
                // Icon16 come from the update of g2.
                Assert.Equal((true, (byte) 3, "fk"), (groups[1].SkipColor, groups[1].ReportGroupType, groups[1].Key));
                Assert.Equal(new byte[] { 1, 2 }, groups[1].Icon16);
                Assert.Equal("list2", db2.GetGroupLists(tx, a, new[] { "L1" }).Single().Name);
                Assert.Equal(new[] { "g1:0", "g2:1" }, db2.GetGroupListItems(tx, a, new[] { "L1" }).Select(i => $"{i.GroupId}:{i.DisplayOrder}").OrderBy(s => s));
                // Asking for g2 returns every item of each list that contains g2: both L1 items,
                // g1 included, and L2's item. L3 is left out because it holds only g3.
                Assert.Equal(new[] { "L1:g1", "L1:g2", "L2:g2" },
                    db2.GetGroupListItemsForGroupListsContainingGroupIds(tx, a, new[] { "g2" }).Select(i => $"{i.GroupListId}:{i.GroupId}").OrderBy(s => s));

                Assert.True(db2.DeleteFolder(tx, a, "f1"));
                Assert.True(db2.DeleteGroup(tx, a, "g1"));
                Assert.True(db2.DeleteGroupList(tx, a, "L1"));
                // DeleteGroupList above returned true, yet its two items are still there to be
                // deleted here. Deleting a list does not remove its items.
                Assert.Equal(2, db2.DeleteGroupListItems(tx, a, "L1"));
                Assert.Empty(db2.GetFolders(tx, a, new[] { "f1" }));
                Assert.Equal(new[] { "g2" }, db2.GetGroups(tx, a, new[] { "g1", "g2" }).Select(g => g.GroupId));
                Assert.Empty(db2.GetGroupLists(tx, a, new[] { "L1" }));
                Assert.Empty(db2.GetGroupListItems(tx, a, new[] { "L1" }));

                // After these calls and the commit, report a has no activities, timeline, groups
                // or L2/L3 items left, as the next transaction checks, while report b's group g1
                // keeps its name.
                db2.CollectActivityGarbage(tx, a);
                db2.CollectTimelineGarbage(tx, a);
                db2.CollectFolderGarbage(tx, a);
                db2.CollectGroupGarbage(tx, a);
                db2.CollectGroupListGarbage(tx, a);
                db2.CollectGroupListItemGarbage(tx, a);
                tx.Commit();
            }
            using (var tx = await db2.StartTransactionAsync(CancellationToken.None))
            {
                // The range runs from a year after DateTime.MinValue to a year before MaxValue, so
                // it covers every stored activity, the "old" rows included; only report b's row is
                // left.
                Assert.Equal(new[] { b }, db2.GetActivities(tx, new[] { a, b }, DateTime.MinValue.AddYears(1), DateTime.MaxValue.AddYears(-1)).Select(x => x.ReportId));
                Assert.Null(db2.GetTimeline(tx, a));
                Assert.Empty(db2.GetGroups(tx, a, new[] { "g2" }));
                Assert.Empty(db2.GetGroupListItems(tx, a, new[] { "L2", "L3" }));
                Assert.Equal("b-one", db2.GetGroups(tx, b, new[] { "g1" }).Single().Name);
            }
        }

        [Theory, InlineData("SQLite"), InlineData("PostgreSql")]
        public async Task UpgradeFrom1000AddsSourceIdFromGroupAndName(string provider)
        {
            using var host = provider == "SQLite" ? TestHost.SQLite() : TestHost.PostgreSql();
            var db = host.Container.Resolve<IActivityReportDatabase>();
            var script = provider == "SQLite"
                ? Shared.Storage.SQLite.Reporting.ActivityReport.ActivityReportDbScripts.V1_0_0_0
                : Shared.Storage.PostgreSql.Reporting.ActivityReport.ActivityReportDbScripts.V1_0_0_0;
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                // The current activity table is dropped and recreated with the older schema.
                tx.ExecuteNonQuery("drop table Ar_Activity");
                tx.ExecuteNonQuery(script.Replace("{tablePrefix}", "Ar_"));
                // Inserts report 1's row without a SourceId column. The local value is Day, and
                // the UTC value is the same clock time marked as UTC.
                tx.ExecuteNonQuery("insert into Ar_Activity (ReportId, Name, GroupId, GroupListId, StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, " +
                    "CurrentChangeSequence, CurrentChangeRandomValue) values (1, 'name', 'group', 'L', @Local, @Utc, @Local, @Utc, 0, 0)",
                    Shared.Storage.Databases.DbQueryParameter.Create("Local", Day), Shared.Storage.Databases.DbQueryParameter.Create("Utc", DateTime.SpecifyKind(Day, DateTimeKind.Utc)));
                // On a new host two registry keys end in "/ActivityReport"; both are set to
                // 1.0.0.0.
                Assert.Equal(2, tx.ExecuteNonQuery("update Registry set Value = '1.0.0.0' where RegistryKey like '%/ActivityReport'"));
                tx.Commit();
            }

            using var reopened = Reopen(host);
            var db2 = reopened.Container.Resolve<IActivityReportDatabase>();
            using (var tx = await db2.StartTransactionAsync(CancellationToken.None))
            {
                // After reopening, the row has SourceId "group:name": its GroupId and Name joined
                // by a colon. The window Day ± 1 hour contains the row's time.
                Assert.Equal("group:name", db2.GetActivities(tx, new[] { 1 }, Day.AddHours(-1), Day.AddHours(1)).Single().SourceId);
            }
        }

        [Theory, InlineData("SQLite"), InlineData("PostgreSql")]
        public async Task Caches_give_what_the_database_holds_after_a_restart_a_rollback_and_a_change_by_the_caller(string provider)
        {
            using var host = provider == "SQLite" ? TestHost.SQLite() : TestHost.PostgreSql();
            var timeline = host.Container.Resolve<ITimelineDatabase>();
            var db = host.Container.Resolve<IActivityReportDatabase>();
            var folder = new ReportFolderRow { FolderId = "f1", Key = "fk", Name = "folder" };
            ChangeLogRow created;
            int a;
            // Got or created on a new database, in one transaction.
            using (var tx = await timeline.StartTransactionAsync(CancellationToken.None))
            {
                // GetChangeLog takes no queryable and returns null for an unknown key, so a new
                // database creates the row here.
                created = timeline.GetChangeLog("log") ?? timeline.CreateChangeLog(tx, "log", "Created");
                Assert.Null(timeline.GetChangeLog("other"));
                tx.Commit();
            }
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                a = db.GetReportId(tx, "report-a");
                db.CreateFolder(tx, a, folder);
                db.CreateGroups(tx, a, new[] { Group("g1", "one") });
                tx.Commit();
            }

            // The caller's row changed after it was written.
            folder.Name = "changed";
            // The folder object was changed after CreateFolder, but the read still gives "folder".
            // The stored row does not follow later changes to the caller's object.
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
                Assert.Equal("folder", db.GetFolders(tx, a, new[] { "f1" }).Single().Name);

            // Written, and read inside the transaction, then disposed without commit.
            using (var tx = await timeline.StartTransactionAsync(CancellationToken.None))
                Assert.NotNull(timeline.UpdateChangeLog(tx, "log", "Rolled back", created.Timestamp));
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                Assert.True(db.UpdateFolder(tx, a, new ReportFolderRow { FolderId = "f1", Key = "fk", Name = "rolled back" }));
                Assert.True(db.UpdateGroup(tx, a, Group("g1", "rolled back")));
                // Inside the uncommitted transaction the update is visible. After disposal, the
                // reads below give the committed "folder" and "one" again.
                Assert.Equal("rolled back", db.GetGroups(tx, a, new[] { "g1" }).Single().Name);
            }
            // The change log is back to "Created" once its transaction is disposed uncommitted.
            Assert.Equal("Created", timeline.GetChangeLog("log").State);
            using (var tx = await db.StartTransactionAsync(CancellationToken.None))
            {
                Assert.Equal("folder", db.GetFolders(tx, a, new[] { "f1" }).Single().Name);
                Assert.Equal("one", db.GetGroups(tx, a, new[] { "g1" }).Single().Name);
            }

            // Restarted: the change log is read from its table and updated with the timestamp it gives.
            using var reopened = Reopen(host);
            var timeline2 = reopened.Container.Resolve<ITimelineDatabase>();
            var found = timeline2.GetChangeLog("log");
            // The reopened host reads the row from its table, and its timestamp equals the one
            // from creation. The rolled-back update therefore left the stored timestamp unchanged.
            Assert.Equal(created.Timestamp, found.Timestamp);
            using (var tx = await timeline2.StartTransactionAsync(CancellationToken.None))
            {
                // Updating with the timestamp just read succeeds, and the state read afterwards is
                // "Published".
                Assert.NotNull(timeline2.UpdateChangeLog(tx, "log", "Published", found.Timestamp));
                tx.Commit();
            }
            Assert.Equal("Published", timeline2.GetChangeLog("log").State);
        }

        // The same settings file: the same databases.
        private static TestHost Reopen(TestHost host) =>
            TestHost.Create(File.ReadAllText(Path.Combine(host.Folder, "ManicTimeServerSettings.json")));

        /// <summary>
        /// Each group gets report group type 3, key "fk", folder f1 and a key hash of "h" plus its
        /// id.
        /// </summary>
        private static ReportGroupRow Group(string id, string name) =>
            new ReportGroupRow { GroupId = id, ReportGroupType = 3, KeyHash = "h" + id, Key = "fk", Name = name, FolderId = "f1", GroupType = "t" };

        private static ReportGroupListItemRow Item(string list, string group, int order) =>
            new ReportGroupListItemRow { GroupListId = list, GroupId = group, DisplayOrder = order };

        /// <summary>
        /// GroupId is "g-" plus the name and SourceId is the name plus "-source", which the reads
        /// above compare against. Times are whole hours from Day, and activities are active unless
        /// stated.
        /// </summary>
        private static ReportActivityRow Activity(string name, string groupList, int fromHour, int toHour, bool active = true) => new ReportActivityRow
        {
            Name = name, GroupId = "g-" + name, GroupListId = groupList, IsActive = active, Notes = "", SourceId = name + "-source",
            StartLocalTime = Day.AddHours(fromHour), StartUtcTime = Day.AddHours(fromHour).ToUniversalTime(),
            EndLocalTime = Day.AddHours(toHour), EndUtcTime = Day.AddHours(toHour).ToUniversalTime()
        };
    }
}
