/*
 * Runs the document-store tests on SQLite and on PostgreSQL. The first resolves the provider's
 * database provider, document connection string and sequence. It then steps a sequence in one
 * transaction that is never committed. The second drives DocumentDatabase over two collections,
 * "A" and "B". It covers creating, querying by ids, keys, index values and owners, counting,
 * reading metadata only, timestamp-checked updates, timestamp renewal and deleting.
 */
using System.Linq;
using System.Threading;
using Autofac;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.PostgreSql;
using Shared.Storage.PostgreSql.DocumentDb;
using Shared.Storage.PostgreSql.Sequences;
using Shared.Storage.Sequences;
using Shared.Storage.SQLite;
using Shared.Storage.SQLite.DocumentDb;
using Xunit;

namespace ManicTimeServer.Tests
{
    public class DocumentTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public void Sequence_GivesNextValuesCurrentValueAndDeletes(bool postgreSql)
        {
            using var host = postgreSql ? TestHost.PostgreSql() : TestHost.SQLite();
            var c = host.Container;
            // Casting the first arm to the interfaces gives the conditional a tuple type that the
            // SQLite arm converts to.
            var (provider, connectionString, sequence) = postgreSql
                ? ((ISqlDatabaseProvider) c.Resolve<PostgreSqlDatabaseProvider>(), c.Resolve<PostgreSqlDocumentDatabaseConnectionStringProvider>().ConnectionString, (ISqlSequence) c.Resolve<PostgreSqlSequence>())
                : (c.Resolve<SQLiteDatabaseProvider>(), c.Resolve<SQLiteDocumentDatabaseConnectionStringProvider>().ConnectionString, c.Resolve<SQLiteSequence>());
            // Blocks on the task with Result. The transaction is disposed at the end without
            // Commit.
            using var transaction = provider.GetDatabase(connectionString).StartTransactionAsync(CancellationToken.None).Result;
            Assert.Null(sequence.GetCurrentValue(transaction, "s"));
            // Increments 1, 1, 10, 1 give 1, 2, 3, 13. Each call returns the first value of the
            // block it takes, so the call with 10 takes 3 to 12 and the next starts at 13. The
            // current value is then the last one handed out.
            Assert.Equal(new[] { 1, 2, 3, 13 }, new[] { 1, 1, 10, 1 }.Select(increment => sequence.GetNextValue(transaction, "s", increment)));
            Assert.Equal(13, sequence.GetCurrentValue(transaction, "s"));
            Assert.True(sequence.Delete(transaction, "s"));
            Assert.Null(sequence.GetCurrentValue(transaction, "s"));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void Documents_AreCreatedFoundCountedUpdatedAndDeleted(bool postgreSql)
        {
            using var host = postgreSql ? TestHost.PostgreSql() : TestHost.SQLite();
            var documents = host.Container.Resolve<DocumentDatabase>();
            // Create returns the stored row with its timestamp, which the queries and updates
            // below use.
            var first = documents.Create("A", new DocumentRow { Id = "1", Key = "k1", IndexValue = "i1", Owner = "o1", Content = new byte[] { 1 } });
            documents.Create("A", new DocumentRow { Id = "2", Key = "k2", IndexValue = "i2", Owner = "o2", Content = new byte[] { 2 } });
            // Id "1" is reused in collection "B". The counts at the end show the collections are
            // kept apart.
            documents.Create("B", new DocumentRow { Id = "1", Key = "k1", IndexValue = "i1", Owner = "o1", Content = new byte[] { 3 } });

            string Ids(DocumentQuery query) => string.Join(",", documents.Query("A", query).Select(d => d.Id).OrderBy(id => id));
            // Only existing ids come back; "3" is skipped.
            Assert.Equal("1,2", Ids(new DocumentQuery { Ids = new[] { "1", "2", "3" } }));
            Assert.Equal("2", Ids(new DocumentQuery { Keys = new[] { "k2", "k3" } }));
            Assert.Equal("1,2", Ids(new DocumentQuery { Indexes = new[] { "i1", "i2" } }));
            Assert.Equal("1", Ids(new DocumentQuery { Owners = new[] { "o1" }, Timestamp = first.Timestamp }));
            Assert.Equal(new byte[] { 1 }, documents.Query("A", new DocumentQuery { Ids = new[] { "1" } }).Single().Content);
            Assert.Equal(2, documents.Count("A", new DocumentQuery()));
            // QueryMetadata gives every row of "A" with Content null.
            Assert.All(documents.QueryMetadata("A", new DocumentQuery()), d => Assert.Null(d.Content));

            var changed = new DocumentRow { Id = "1", Key = "k9", IndexValue = "i1", Owner = "o1", Content = new byte[] { 9 }, Timestamp = new byte[8] };
            // A timestamp that is not the document's current one makes Update return null.
            Assert.Null(documents.Update("A", changed, true, true));
            changed.Timestamp = first.Timestamp;
            // With the current timestamp the update returns a new timestamp, and the document is
            // found by its new key k9 with it.
            var timestamp = documents.Update("A", changed, true, true);
            Assert.NotEqual(first.Timestamp, timestamp);
            Assert.Equal("1", Ids(new DocumentQuery { Keys = new[] { "k9" }, Timestamp = timestamp }));
            // UpdateTimestamp also checks the stored timestamp: the stale one gives null, and the
            // current one gives a new value.
            Assert.Null(documents.UpdateTimestamp("A", "1", first.Timestamp));
            Assert.NotNull(documents.UpdateTimestamp("A", "1", timestamp));

            // Delete returns the number removed. "B" keeps its one document.
            Assert.Equal(1, documents.Delete("A", new DocumentQuery { Ids = new[] { "1" } }));
            Assert.Equal(1, documents.Count("A", new DocumentQuery()));
            Assert.Equal(1, documents.Count("B", new DocumentQuery()));
        }
    }
}
