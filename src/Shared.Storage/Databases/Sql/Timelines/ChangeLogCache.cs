using System.Collections.Concurrent;
using Shared.Storage.Timelines;

namespace Shared.Storage.Databases.Sql.Timelines
{
	/// <summary>
	/// The change-log rows read or written by this program, by change-log key: copies of their own.
	/// </summary>
	public class ChangeLogCache
	{
		private readonly ConcurrentDictionary<string, ChangeLogRow> _changeLogs = new ConcurrentDictionary<string, ChangeLogRow>();

		public ChangeLogRow Get(string changeLogKey)
		{
			ChangeLogRow changeLog;
			// This returns null when nothing is cached for the key.
			return _changeLogs.TryGetValue(changeLogKey, out changeLog) ? changeLog : null;
		}

		/// <summary>
		/// Keeps a copy of the row; one written in a transaction only until the transaction ends, committed or not, so that the next read takes what the database holds.
		/// </summary>
		public void Set(ChangeLogRow changeLog, IDatabaseQueryable queryable = null)
		{
			// The cache stores a copy, so later changes to the caller's row don't reach it.
			_changeLogs[changeLog.ChangeLogKey] = new ChangeLogRow { ChangeLogKey = changeLog.ChangeLogKey, State = changeLog.State, Timestamp = changeLog.Timestamp };
			(queryable as IDatabaseTransaction)?.WhenEnded(() => _changeLogs.TryRemove(changeLog.ChangeLogKey, out _));
		}
	}
}
