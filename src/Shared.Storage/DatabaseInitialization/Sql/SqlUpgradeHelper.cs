/*
 * Compares a database's recorded version rows with the highest version among the program's
 * updaters to choose create, upgrade, up to date or newer than program, and picks the updaters an
 * upgrade runs.
 */
using System;
using System.Linq;
using Shared.Storage.DatabaseVersioning;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	public static class SqlUpgradeHelper
	{
		public static DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
		{
			var programVersion = updaters.Max(u => u.Version);
			if (latestVersionRow != null && latestVersionRow.Version > programVersion || lastUseRow != null && lastUseRow.Version > programVersion)
				return DatabaseVersionCheckResult.NewerThanProgram;
			if (latestVersionRow == null)
				return DatabaseVersionCheckResult.Create;
			return latestVersionRow.Version == programVersion ? DatabaseVersionCheckResult.UpToDate : DatabaseVersionCheckResult.Upgrade;
		}

		/// <summary>
		/// The updaters above the database's version, oldest first.
		/// </summary>
		public static ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
		{
			var version = latestVersionRow?.Version ?? new Version(0, 0);
			return updaters.Where(u => u.Version > version).OrderBy(u => u.Version).ToArray();
		}
	}
}
