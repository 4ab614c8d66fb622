using System.Collections.Generic;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// The database names a container has updated, by database: each is updated once.
	/// </summary>
	public class SqlDatabaseUpdates
	{
		private readonly HashSet<string> _updated = new HashSet<string>();

		/// <summary>
		/// False when the name on that database was taken already.
		/// </summary>
		public bool Add(string databaseKey, string databaseName)
		{
			lock (_updated)
			{
				// The newline keeps pairs apart: ("ab", "c") and ("a", "bc") give different
				// entries.
				return _updated.Add(databaseKey + "\n" + databaseName);
			}
		}
	}
}
