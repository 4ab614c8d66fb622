/*
 * Exercises the timeline storage and the change-log index stores through interfaces resolved from
 * a test host's container. The first test takes one change log on SQLite through creation, updates
 * checked against its timestamp, change and content rows, deletes and an entity source map, then
 * drops every change-log table. The second test, on SQLite and PostgreSQL, fills four index kinds
 * in one transaction and expects their tables to appear on first use and again after being
 * dropped. The last test checks the error when an MsSql timeline has no connection string.
 */
using System;
using System.Linq;
using System.Threading;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReference;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class TimelineTests
    {
        // A key that is no table name as it stands.
        private const string Key = "user@example.com/Timeline 1";

        private static IDatabaseTransaction Start(ITimelineDatabase database) => database.StartTransactionAsync(CancellationToken.None).Result;

        [Fact]
        public void Change_log_on_SQLite_is_created_updated_appended_read_deleted_and_dropped()
        {
            using var host = TestHost.SQLite();
            var timeline = host.Container.Resolve<ITimelineDatabase>();
            using (var t = Start(timeline))
            {
                var created = timeline.CreateChangeLog(t, Key, "Created");
                // A timestamp other than the current one is refused. The call returns null and the
                // state stays Created.
                Assert.Null(timeline.UpdateChangeLog(t, Key, "Stale", new byte[8]));
                Assert.Equal("Created", timeline.GetChangeLog(Key).State);
                // Passing the timestamp from creation succeeds and returns a new one. After that
                // the old timestamp is refused and only updated.Timestamp works, so each update
                // moves the version on.
                var updated = timeline.UpdateChangeLog(t, Key, "Published", created.Timestamp);
                Assert.Equal("Published", timeline.GetChangeLog(Key).State);
                Assert.Null(timeline.UpdateChangeLog(t, Key, "Again", created.Timestamp));
                Assert.NotNull(timeline.UpdateChangeLog(t, Key, "Again", updated.Timestamp));

                timeline.CreateChangeTable(t, Key);
                timeline.CreateContentTable(t, Key);
                Assert.False(timeline.ChangeRowsExist(t, Key));
                timeline.CreateChange(t, Key, new ChangeRow { LastSequence = 1, ContentId = 10 });
                timeline.CreateChange(t, Key, new ChangeRow { LastSequence = 2, ContentId = 20 });
                timeline.InsertContent(t, Key, new[] { new ContentRow { ContentId = 10, Content = new byte[] { 1 } }, new ContentRow { ContentId = 20, Content = new byte[] { 2, 2 } } });
                t.Commit();
            }
            using (var t = Start(timeline))
            {
                // Sequences are sorted before comparing, so the order the store returns them in
                // isn't relied on. The call with 2 and 2 returns only sequence 2, whose content id
                // is 20.
                Assert.Equal(new[] { 1, 2 }, timeline.GetChanges(t, Key, 1, 5).Select(c => c.LastSequence).OrderBy(s => s));
                Assert.Equal(new[] { 20 }, timeline.GetChanges(t, Key, 2, 2).Select(c => c.ContentId));
                Assert.Equal(new byte[] { 2, 2 }, timeline.GetContent(t, Key, 20));

                // Each delete returns the number of rows removed. Afterwards only sequence 2 is
                // left and content 10 reads as null.
                Assert.Equal(1, timeline.DeleteChanges(t, Key, new[] { 1 }));
                Assert.Equal(1, timeline.DeleteContent(t, Key, new[] { 10 }));
                Assert.Equal(new[] { 2 }, timeline.GetChanges(t, Key, 1, 5).Select(c => c.LastSequence));
                Assert.Null(timeline.GetContent(t, Key, 10));
                // One change and one content row are left, so each delete-all reports 1 and both
                // tables end empty.
                Assert.Equal(1, timeline.DeleteAllChanges(t, Key));
                Assert.Equal(1, timeline.DeleteAllContent(t, Key));
                Assert.False(timeline.ChangeRowsExist(t, Key) || timeline.ContentRowsExist(t, Key));

                // The entity source map table takes a name of its own here, not Key.
                timeline.CreateEntitySourceMapTable(t, "public");
                timeline.InsertEntitySourceMap(t, "public", new[]
                {
                    new EntitySourceMapRow { EntityTypeId = 1, EntitySourceId = "a", EntityId = 100, CurrentChangeSequence = 5 },
                    new EntitySourceMapRow { EntityTypeId = 1, EntitySourceId = "b", EntityId = 101, CurrentChangeSequence = 6 },
                    new EntitySourceMapRow { EntityTypeId = 2, EntitySourceId = "a", EntityId = 200, CurrentChangeSequence = 7 }
                });
                // The row with type 1 and source b moves to sequence 9 and the call returns true.
                // Type 3 has no such row, so it returns false.
                Assert.True(timeline.UpdateEntitySourceMapEntry(t, "public", 1, "b", 9));
                Assert.False(timeline.UpdateEntitySourceMapEntry(t, "public", 3, "b", 9));
                // Of sources a, b and c for type 1, only a and b exist, and b shows its updated
                // sequence 9.
                Assert.Equal(new[] { "a:5", "b:9" }, timeline.GetEntitySourceMapChangeIds(t, "public", 1, new[] { "a", "b", "c" })
                    .Select(e => e.EntitySourceId + ":" + e.CurrentChangeSequence).OrderBy(s => s));
                // Of entity ids 100 and 200, only 200 has type 2, so a single row comes back.
                Assert.Equal(new[] { "200:a" }, timeline.GetEntitySourceMapSourceIds(t, "public", 2, new[] { 100, 200 }).Select(e => e.EntityId + ":" + e.EntitySourceId));

                var tables = timeline.GetChangeLogTables(t);
                // Three tables, matching the three create-table calls above; each is dropped, and
                // the list is then empty.
                Assert.Equal(3, tables.Count);
                tables.ForEach(table => timeline.DeleteTable(t, table));
                Assert.Empty(timeline.GetChangeLogTables(t));
                t.Commit();
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("PostgreSql")]
        public void Indexes_add_find_and_delete_entries_in_tables_created_on_first_use(string provider)
        {
            using var host = provider == "SQLite" ? TestHost.SQLite() : TestHost.PostgreSql();
            var indexes = host.Container.Resolve<IChangeLogIndexDatabase>();
            var references = host.Container.Resolve<IChangeLogEntityReferenceIndexDatabase>();
            var keys = host.Container.Resolve<IChangeLogEntityKeyIndexDatabase>();
            var byId = host.Container.Resolve<IChangeLogEntityChangeByEntityIdIndexDatabase>();
            var byType = host.Container.Resolve<IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>();
            // One transaction serves every index store in this test.
            using var t = indexes.StartTransactionAsync(CancellationToken.None).Result;
            // No index table exists before first use.
            Assert.Empty(indexes.GetChangeLogIndexTables(t));

            Assert.False(references.IsReferenced(t, Key, 1));
            references.CreateEntity(t, Key, 1, 2);
            references.CreateEntity(t, Key, 1, 3);
            // Entity 1 has two references. After deleting one it is still referenced, and after
            // deleting the second it is not.
            Assert.True(references.DeleteEntity(t, Key, 1, 2));
            Assert.True(references.IsReferenced(t, Key, 1));
            Assert.True(references.DeleteEntity(t, Key, 1, 3));
            Assert.False(references.IsReferenced(t, Key, 1));

            // Both entries share the hash but differ in type, so the lookup for type 1 returns
            // only sequence 5 with entity 100.
            keys.CreateEntity(t, Key, 1, "hash", 5, 100);
            keys.CreateEntity(t, Key, 2, "hash", 6, 200);
            Assert.Equal("5:100", keys.Get(t, Key, 1, "hash").Select(k => k.CurrentChangeSequence + ":" + k.EntityId).Single());
            Assert.Equal(1, keys.DeleteEntity(t, Key, 1, "hash"));
            Assert.Empty(keys.Get(t, Key, 1, "hash"));

            // The second write for entity 1 replaces its sequence and type, giving 1:3:2. Id 3 was
            // never written and is absent.
            byId.CreateOrUpdateEntity(t, Key, new ChangeLogEntityChangeRow { EntityId = 1, CurrentChangeSequence = 1, CurrentChangeType = 1 });
            byId.CreateOrUpdateEntity(t, Key, new ChangeLogEntityChangeRow { EntityId = 2, CurrentChangeSequence = 2, CurrentChangeType = 1 });
            byId.CreateOrUpdateEntity(t, Key, new ChangeLogEntityChangeRow { EntityId = 1, CurrentChangeSequence = 3, CurrentChangeType = 2 });
            Assert.Equal(new[] { "1:3:2", "2:2:1" }, byId.GetEntries(t, Key, new[] { 1, 2, 3 })
                .Select(e => $"{e.EntityId}:{e.CurrentChangeSequence}:{e.CurrentChangeType}").OrderBy(s => s));

            // Id 12 goes in as type 2 and the others as type 1. Each BaseState holds its own id as
            // one byte.
            foreach (var id in new[] { 10, 11, 12, 13 })
                byType.CreateEntity(t, Key, id == 12 ? 2 : 1, new ChangeLogEntityChangeRow { EntityId = id, CurrentChangeSequence = id, CurrentChangeType = 1, BaseState = new byte[] { (byte) id } });
            // The update row carries no BaseState, yet the check below expects entity 11's
            // BaseState to still be 11 with sequence 20 and type 3.
            Assert.True(byType.UpdateEntity(t, Key, new ChangeLogEntityChangeRow { EntityId = 11, CurrentChangeSequence = 20, CurrentChangeType = 3 }));
            // Ids are returned whatever their type: 10 and 12 exist, 99 doesn't.
            Assert.Equal(new[] { 10, 12 }, byType.GetEntityIds(t, Key, new[] { 10, 12, 99 }).OrderBy(i => i));
            // With type 1 and arguments 11 and 2, the result is 11 then 13: 10 is left out and 12,
            // of type 2, is skipped.
            var entities = byType.GetEntities(t, Key, 1, 11, 2);
            Assert.Equal(new[] { 11, 13 }, entities.Select(e => e.EntityId));
            Assert.Equal((20, 3, (byte) 11), (entities[0].CurrentChangeSequence, entities[0].CurrentChangeType, entities[0].BaseState[0]));

            var tables = indexes.GetChangeLogIndexTables(t);
            // Four tables, one per index kind used above.
            Assert.Equal(4, tables.Count);
            Assert.True(indexes.ChangeLogIndexRowsExist(t, Key, "EntityKey"));
            // The EntityKey table still holds the type-2 entry, while both reference rows were
            // deleted.
            Assert.False(indexes.ChangeLogIndexRowsExist(t, Key, "EntityReference"));
            tables.ForEach(table => indexes.DeleteTable(t, table));
            Assert.Empty(indexes.GetChangeLogIndexTables(t));
            // A dropped table is created again when next used.
            Assert.Empty(keys.Get(t, Key, 2, "hash"));
        }

        [Fact]
        public void Sql_Server_timeline_without_a_connection_string_is_an_error_naming_the_setting()
        {
            // Only the timeline uses MsSql and it has no connectionString. ToString includes inner
            // exceptions, so the setting path may come from any wrapped layer.
            using var host = TestHost.Create(@"{""timeline"":{""database"":{""provider"":""MsSql""}},""other"":{""database"":{""provider"":""SQLite""}},""reporting"":{""database"":{""provider"":""SQLite""}}}", false);
            var error = Assert.ThrowsAny<Exception>(() => host.Controller.Initialize());
            Assert.Contains("timeline.database.connectionString", error.ToString());
        }
    }
}
