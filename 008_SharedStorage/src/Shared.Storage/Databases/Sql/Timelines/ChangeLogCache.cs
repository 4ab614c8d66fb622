using System.Collections.Concurrent;
using Shared.Storage.Timelines;

namespace Shared.Storage.Databases.Sql.Timelines
{
	/// <summary>
	/// The change-log rows written by this program, by change-log key.
	/// </summary>
	public class ChangeLogCache
	{
		private readonly ConcurrentDictionary<string, ChangeLogRow> _changeLogs = new ConcurrentDictionary<string, ChangeLogRow>();

		public ChangeLogRow Get(string changeLogKey)
		{
			ChangeLogRow changeLog;
			return _changeLogs.TryGetValue(changeLogKey, out changeLog) ? changeLog : null;
		}

		public void Set(ChangeLogRow changeLog)
		{
			_changeLogs[changeLog.ChangeLogKey] = changeLog;
		}
	}
}
