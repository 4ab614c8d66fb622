using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization
{
	/// <summary>
	/// One database of a dialect, as its updater sees it.
	/// </summary>
	public interface IDatabaseUpdaterProvider
	{
		/// <summary>
		/// Same for the same database, whichever registration asks.
		/// </summary>
		string DatabaseKey { get; }

		/// <summary>
		/// The database as messages name it.
		/// </summary>
		string DatabaseName { get; }

		/// <summary>
		/// SqlDatabaseUpdater casts the result to IDatabaseQueryable, so it must implement that
		/// too.
		/// </summary>
		IDatabaseConnection OpenConnection();

		/// <summary>
		/// Changes go through CommitUpdate; callers dispose the result when it is IDisposable,
		/// whether or not the commit ran.
		/// </summary>
		IDatabaseQueryable StartUpdate();

		void CommitUpdate(IDatabaseQueryable queryable);

		bool DatabaseExists();

		void CreateDatabase();

		/// <summary>
		/// The database to upgrade: a copy where the dialect can make one, else this one.
		/// </summary>
		IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup();

		/// <summary>
		/// Puts the upgraded copy in the place of this database.
		/// </summary>
		void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup);

		/// <summary>
		/// Either row may be null when the registry has no row for that key.
		/// </summary>
		DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);

		ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
	}
}
