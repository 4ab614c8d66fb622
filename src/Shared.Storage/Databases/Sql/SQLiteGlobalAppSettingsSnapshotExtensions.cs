/*
 * Resolves the SQLite connection string for a named database. A configured connection string wins;
 * otherwise the "name" setting, or the default file name, is joined to the data directory. For
 * example, with neither setting present, the result is "Data Source=" followed by the full path of
 * the default file in DataDir.
 */
using System.IO;
using Oblatix.ManicTime.Shared;
using Shared.Storage.SQLite;

namespace Shared.Storage.Databases.Sql
{
	public static class SQLiteGlobalAppSettingsSnapshotExtensions
	{
		public static string GetSQLiteConnectionString(this IGlobalAppSettingsSnapshot appSettingsSnapshot, string databaseName, string databaseType, string defaultDatabaseFileName = "ManicTimeCore.db")
		{
			var connectionString = appSettingsSnapshot.GetConnectionString(databaseName, databaseType);
			if (connectionString == null)
			{
				var databaseFileName = appSettingsSnapshot.GetDatabaseSetting(databaseName, databaseType, "name") ?? defaultDatabaseFileName;
				connectionString = SQLiteHelper.CreateConnectionString(Path.Combine(appSettingsSnapshot.DataDir(), databaseFileName));
			}
			return connectionString;
		}
	}
}
