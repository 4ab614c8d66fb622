using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// The folder, group and group-list rows of each report as last read.
	/// </summary>
	public class SqlEntityReportCache
	{
		/// <summary>
		/// All three tables share this lock, so a Table and the dictionaries behind it are never
		/// touched outside it.
		/// </summary>
		private readonly object _lock = new object();
		private readonly Dictionary<int, Dictionary<string, ReportFolderRow>> _folders = new Dictionary<int, Dictionary<string, ReportFolderRow>>();
		private readonly Dictionary<int, Dictionary<string, ReportGroupRow>> _groups = new Dictionary<int, Dictionary<string, ReportGroupRow>>();
		private readonly Dictionary<int, Dictionary<string, ReportGroupListRow>> _groupLists = new Dictionary<int, Dictionary<string, ReportGroupListRow>>();

		/// <summary>
		/// Each access builds a new wrapper; the rows live in the dictionaries here, so nothing is
		/// lost between accesses.
		/// </summary>
		public Table<ReportFolderRow> Folders => new Table<ReportFolderRow>(_lock, _folders);

		public Table<ReportGroupRow> Groups => new Table<ReportGroupRow>(_lock, _groups);

		public Table<ReportGroupListRow> GroupLists => new Table<ReportGroupListRow>(_lock, _groupLists);

		/// <summary>
		/// The rows of one kind, by report and id.
		/// </summary>
		public class Table<T>
		{
			private readonly object _lock;
			private readonly Dictionary<int, Dictionary<string, T>> _rowsByReport;

			internal Table(object lockObject, Dictionary<int, Dictionary<string, T>> rowsByReport)
			{
				_lock = lockObject;
				_rowsByReport = rowsByReport;
			}

			/// <summary>
			/// The cached rows of the ids; the ids not cached in <paramref name="missingIds"/>.
			/// </summary>
			public List<T> Get(int reportId, IEnumerable<string> ids, out List<string> missingIds)
			{
				var rows = new List<T>();
				missingIds = new List<string>();
				lock (_lock)
				{
					// A report with nothing cached reports every id as missing.
					_rowsByReport.TryGetValue(reportId, out var reportRows);
					// A duplicate id yields a duplicate row or a duplicate missing id; callers
					// pass distinct ids.
					foreach (var id in ids)
					{
						if (reportRows != null && reportRows.TryGetValue(id, out var row))
							rows.Add(row);
						else
							missingIds.Add(id);
					}
				}
				return rows;
			}

			public void Set(int reportId, string id, T row)
			{
				lock (_lock)
				{
					if (!_rowsByReport.TryGetValue(reportId, out var reportRows))
						_rowsByReport[reportId] = reportRows = new Dictionary<string, T>();
					reportRows[id] = row;
				}
			}

			/// <summary>
			/// Does nothing when the report or the id is not cached.
			/// </summary>
			public void Remove(int reportId, string id)
			{
				lock (_lock)
				{
					if (_rowsByReport.TryGetValue(reportId, out var reportRows))
						reportRows.Remove(id);
				}
			}

			/// <summary>
			/// Drops the row now and again when the transaction ends, committed or not, so that the next read takes what the database holds.
			/// </summary>
			public void Remove(IDatabaseQueryable queryable, int reportId, string id)
			{
				// Removing now keeps a stale row from being served for the rest of the
				// transaction. Removing at the end also drops anything cached in between, such as
				// uncommitted rows.
				Remove(reportId, id);
				(queryable as IDatabaseTransaction)?.WhenEnded(() => Remove(reportId, id));
			}

			/// <summary>
			/// Drops every row of the report, for when which ids changed is not known.
			/// </summary>
			public void Clear(int reportId)
			{
				lock (_lock)
				{
					_rowsByReport.Remove(reportId);
				}
			}
		}
	}
}
