using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sequences;
using Shared.Storage.Timelines;

namespace Shared.Storage.Databases.Sql.Timelines
{
	/// <summary>
	/// Runs the timeline SQL of a dialect on the timeline database; the ChangeLog table is created, when absent, before its rows are written.
	/// </summary>
	public class SqlTimelineDatabase : ITimelineDatabase
	{
		private readonly ISqlDatabase _database;
		private readonly ISqlTimelineDatabaseProvider _timelineDatabaseProvider;
		private readonly ChangeLogCache _changeLogCache;
		private readonly Lazy<bool> _changeLogTableCreated;

		public SqlDocumentDatabase DocumentDatabase { get; }

		public ISqlSequence Sequence { get; }

		public SqlTimelineDatabase(IGlobalAppSettingsSnapshot appSettingsSnapshot, ISqlDatabaseProvider databaseProvider, ISqlTimelineDatabaseProvider timelineDatabaseProvider,
			SqlDocumentDatabase documentDatabase, ChangeLogCache changeLogCache, ISqlSequence sequence)
		{
			// Reached by the timeline provider's connection string.
			_database = databaseProvider.GetDatabase(timelineDatabaseProvider.ConnectionString);
			_timelineDatabaseProvider = timelineDatabaseProvider;
			_changeLogCache = changeLogCache;
			// With PublicationOnly, racing threads may each run the creation and only one result
			// is kept. A run that throws is not cached, so the next access tries again.
			_changeLogTableCreated = new Lazy<bool>(CreateChangeLogTable, LazyThreadSafetyMode.PublicationOnly);
			DocumentDatabase = documentDatabase;
			Sequence = sequence;
		}

		public Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken)
		{
			// Forced before the transaction opens, so the creation never runs inside it.
			_ = _changeLogTableCreated.Value;
			return _database.StartTransactionAsync(cancellationToken);
		}

		public ChangeLogRow GetChangeLog(string changeLogKey)
		{
			// Only found rows are cached, so a key with no row is read from the database on every
			// call.
			var changeLog = _changeLogCache.Get(changeLogKey);
			if (changeLog != null)
				return changeLog;
			_ = _changeLogTableCreated.Value;
			// A connection of its own, opened by blocking on the async call, so the read is
			// outside any caller's transaction.
			using (var connection = _database.OpenConnectionAsync(CancellationToken.None).GetAwaiter().GetResult())
			{
				changeLog = ((IDatabaseQueryable) connection).ExecuteReader(_timelineDatabaseProvider.GetChangeLogSql(),
					r => new ChangeLogRow { ChangeLogKey = Convert.ToString(r["ChangeLogKey"]), State = r["State"] as string, Timestamp = (byte[]) r["Timestamp"] },
					DbQueryParameter.Create("ChangeLogKey", changeLogKey)).FirstOrDefault();
			}
			// A null result is not cached, so a change log created later is found.
			if (changeLog != null)
				_changeLogCache.Set(changeLog);
			return changeLog;
		}

		public ChangeLogRow CreateChangeLog(IDatabaseQueryable queryable, string changeLogKey, string state)
		{
			// The create-if-absent script also runs on the caller's queryable, so the table is
			// there for this write even before the lazy creation has run.
			CreateChangeLogTable(queryable);
			// Every create and update gives a new 8-byte timestamp, which UpdateChangeLog is later
			// given back as currentTimestamp.
			var changeLog = new ChangeLogRow { ChangeLogKey = changeLogKey, State = state, Timestamp = NewTimestamp() };
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateChangeLogSql(),
				DbQueryParameter.Create("ChangeLogKey", changeLog.ChangeLogKey),
				DbQueryParameter.Create("State", changeLog.State),
				DbQueryParameter.Create("Timestamp", changeLog.Timestamp));
			// The cache gets the row as written, with its new timestamp.
			_changeLogCache.Set(changeLog, queryable);
			return changeLog;
		}

		public ChangeLogRow UpdateChangeLog(IDatabaseQueryable queryable, string changeLogKey, string state, byte[] currentTimestamp)
		{
			CreateChangeLogTable(queryable);
			var changeLog = new ChangeLogRow { ChangeLogKey = changeLogKey, State = state, Timestamp = NewTimestamp() };
			var updated = queryable.ExecuteNonQuery(_timelineDatabaseProvider.UpdateChangeLogSql(),
				DbQueryParameter.Create("ChangeLogKey", changeLog.ChangeLogKey),
				DbQueryParameter.Create("State", changeLog.State),
				DbQueryParameter.Create("Timestamp", changeLog.Timestamp),
				DbQueryParameter.Create("CurrentTimestamp", currentTimestamp));
			// No row was updated: null is returned and the cache keeps its entry.
			if (updated == 0)
				return null;
			_changeLogCache.Set(changeLog, queryable);
			return changeLog;
		}

		public List<string> GetChangeLogTables(IDatabaseQueryable queryable)
		{
			return queryable.ExecuteReader(_timelineDatabaseProvider.GetChangeLogTablesSql(), r => Convert.ToString(r[0]));
		}

		public void CreateChangeTable(IDatabaseQueryable queryable, string changeLogKey)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateChangeLogChangeTableSql(changeLogKey));
		}

		public void CreateContentTable(IDatabaseQueryable queryable, string changeLogKey)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateChangeLogContentTableSql(changeLogKey));
		}

		public void CreateChange(IDatabaseQueryable queryable, string changeLogKey, ChangeRow change)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateChangeSql(changeLogKey),
				DbQueryParameter.Create("LastSequence", change.LastSequence),
				DbQueryParameter.Create("ContentId", change.ContentId));
		}

		public void InsertContent(IDatabaseTransaction transaction, string changeLogKey, IEnumerable<ContentRow> content)
		{
			// Values follow the content table's column order: ContentId, then Content.
			transaction.Insert(_timelineDatabaseProvider.ContentTable(changeLogKey), content.Select(c => new object[] { c.ContentId, c.Content }));
		}

		public List<ChangeRow> GetChanges(IDatabaseQueryable queryable, string changeLogKey, int fromLastSequence, int toLastSequence)
		{
			return queryable.ExecuteReader(_timelineDatabaseProvider.GetChangeRowsSql(changeLogKey),
				r => new ChangeRow { LastSequence = Convert.ToInt32(r["LastSequence"]), ContentId = Convert.ToInt32(r["ContentId"]) },
				DbQueryParameter.Create("FromLastSequence", fromLastSequence),
				DbQueryParameter.Create("ToLastSequence", toLastSequence));
		}

		public byte[] GetContent(IDatabaseQueryable queryable, string changeLogKey, int contentId)
		{
			return (byte[]) queryable.ExecuteScalar(_timelineDatabaseProvider.GetContentSql(changeLogKey), DbQueryParameter.Create("ContentId", contentId));
		}

		public bool ChangeRowsExist(IDatabaseQueryable queryable, string changeLogKey)
		{
			// Any non-null scalar means at least one row.
			return queryable.ExecuteScalar(_timelineDatabaseProvider.ChangeRowsExistSql(changeLogKey)) != null;
		}

		public bool ContentRowsExist(IDatabaseQueryable queryable, string changeLogKey)
		{
			return queryable.ExecuteScalar(_timelineDatabaseProvider.ContentRowsExistSql(changeLogKey)) != null;
		}

		public int DeleteChanges(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> lastSequences)
		{
			// The names in the SQL and the parameters come from one array, so they always agree in
			// number and order.
			var parameters = ListParameters("LastSequence", lastSequences);
			return queryable.ExecuteNonQuery(_timelineDatabaseProvider.DeleteChangesSql(changeLogKey, parameters.Select(p => p.Name)), parameters);
		}

		public int DeleteContent(IDatabaseQueryable queryable, string changeLogKey, IEnumerable<int> contentIds)
		{
			var parameters = ListParameters("ContentId", contentIds);
			return queryable.ExecuteNonQuery(_timelineDatabaseProvider.DeleteContentSql(changeLogKey, parameters.Select(p => p.Name)), parameters);
		}

		public int DeleteAllChanges(IDatabaseQueryable queryable, string changeLogKey)
		{
			return queryable.ExecuteNonQuery(_timelineDatabaseProvider.DeleteAllChangesSql(changeLogKey));
		}

		public int DeleteAllContent(IDatabaseQueryable queryable, string changeLogKey)
		{
			return queryable.ExecuteNonQuery(_timelineDatabaseProvider.DeleteAllContentSql(changeLogKey));
		}

		public void DeleteTable(IDatabaseQueryable queryable, string tableName)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.DeleteTableSql(tableName));
		}

		public void CreateEntitySourceMapTable(IDatabaseQueryable queryable, string publicChangeLogKey)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateEntitySourceMapTableSql(publicChangeLogKey));
		}

		public void InsertEntitySourceMap(IDatabaseTransaction transaction, string publicChangeLogKey, IEnumerable<EntitySourceMapRow> entries)
		{
			// Values follow the map table's column order: EntityTypeId, EntitySourceId, EntityId,
			// CurrentChangeSequence.
			transaction.Insert(_timelineDatabaseProvider.EntitySourceMapTable(publicChangeLogKey),
				entries.Select(e => new object[] { e.EntityTypeId, e.EntitySourceId, e.EntityId, e.CurrentChangeSequence }));
		}

		public List<EntitySourceMapRow> GetEntitySourceMapChangeIds(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, IEnumerable<string> entitySourceIds)
		{
			var parameters = ListParameters("EntitySourceId", entitySourceIds);
			// EntityTypeId comes after the list. The rows carry the given entityTypeId and leave
			// EntityId at 0, since it is not read.
			return queryable.ExecuteReader(_timelineDatabaseProvider.GetEntitySourceMapChangeIdsSql(publicChangeLogKey, parameters.Select(p => p.Name)),
				r => new EntitySourceMapRow { EntityTypeId = entityTypeId, EntitySourceId = Convert.ToString(r["EntitySourceId"]), CurrentChangeSequence = Convert.ToInt32(r["CurrentChangeSequence"]) },
				parameters.Append(DbQueryParameter.Create("EntityTypeId", entityTypeId)).ToArray());
		}

		public List<EntitySourceMapRow> GetEntitySourceMapSourceIds(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, IEnumerable<int> entityIds)
		{
			var parameters = ListParameters("EntityId", entityIds);
			// The rows carry the given entityTypeId and leave CurrentChangeSequence at 0, since it
			// is not read.
			return queryable.ExecuteReader(_timelineDatabaseProvider.GetEntitySourceMapSourceIdsSql(publicChangeLogKey, parameters.Select(p => p.Name)),
				r => new EntitySourceMapRow { EntityTypeId = entityTypeId, EntityId = Convert.ToInt32(r["EntityId"]), EntitySourceId = Convert.ToString(r["EntitySourceId"]) },
				parameters.Append(DbQueryParameter.Create("EntityTypeId", entityTypeId)).ToArray());
		}

		public bool UpdateEntitySourceMapEntry(IDatabaseQueryable queryable, string publicChangeLogKey, int entityTypeId, string entitySourceId, int currentChangeSequence)
		{
			// True when at least one row took the new sequence.
			return queryable.ExecuteNonQuery(_timelineDatabaseProvider.UpdateEntitySourceMapEntrySql(publicChangeLogKey),
				DbQueryParameter.Create("CurrentChangeSequence", currentChangeSequence),
				DbQueryParameter.Create("EntityTypeId", entityTypeId),
				DbQueryParameter.Create("EntitySourceId", entitySourceId)) > 0;
		}

		/// <summary>
		/// Runs on the queryable it is given, inside a transaction when that is one.
		/// </summary>
		private void CreateChangeLogTable(IDatabaseQueryable queryable)
		{
			queryable.ExecuteNonQuery(_timelineDatabaseProvider.CreateChangeLogTableSql());
		}

		// Made once on a connection of its own, so that no read of the ChangeLog table writes while a caller holds a transaction.
		private bool CreateChangeLogTable()
		{
			using (var connection = _database.OpenConnectionAsync(CancellationToken.None).GetAwaiter().GetResult())
				CreateChangeLogTable((IDatabaseQueryable) connection);
			return true;
		}

		private static DbQueryParameter[] ListParameters<T>(string name, IEnumerable<T> values)
		{
			// The names are 1-based and follow the input order: name "LastSequence" with values
			// {7, 9} gives LastSequence1 = 7 and LastSequence2 = 9. An empty input gives no
			// parameters.
			return values.Select((v, i) => DbQueryParameter.Create(name + (i + 1), v)).ToArray();
		}

		private static byte[] NewTimestamp()
		{
			// 8 of the 16 bytes of a new Guid.
			return Guid.NewGuid().ToByteArray().Take(8).ToArray();
		}
	}
}
