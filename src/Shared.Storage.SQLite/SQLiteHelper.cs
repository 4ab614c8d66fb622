/*
 * Builds an SQLite connection string as "Data Source=" followed by the absolute form of the path,
 * so a relative path is resolved against the current directory at call time.
 */
using System.IO;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite
{
	public static class SQLiteHelper
	{
		public static string CreateConnectionString(string databasePath)
		{
			return $"Data Source={Path.GetFullPath(databasePath)}";
		}
	}
}
