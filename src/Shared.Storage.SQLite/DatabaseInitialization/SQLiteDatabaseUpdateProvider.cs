/*
 * Drives schema upgrades of one SQLite database file named by a connection string. It checks
 * whether the file exists, creates it, and opens connections and transactions synchronously.
 * CreateTemporaryDatabaseBackup copies the file into the temp directory and returns a provider for
 * the copy, built through the factory, so an upgrade can run there first.
 * SwitchDatabaseWithTemporaryBackup then moves that copy into the original path and keeps the
 * original aside. Version checks and the choice of upgraders go to SqlUpgradeHelper.
 */
using System;
using System.IO;
using System.Threading;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;
using SQLiteDatabaseTransaction = Shared.Storage.SQLite.Windows.SQLiteDatabaseTransaction;

namespace Shared.Storage.SQLite.DatabaseInitialization
{
	public class SQLiteDatabaseUpdateProvider : IDatabaseUpdaterProvider
	{
		private readonly SQLiteDatabaseUpdateProviderFactory _providerFactory;
		private readonly TempFileHandler _tempFileHandler;
		private readonly ISQLiteDatabaseProvider _provider;
		private readonly SQLiteDatabase _database;
		private readonly string _connectionString;

		public string DatabaseKey { get; private set; }

		public string DatabaseName { get; private set; }

		public string DatabasePath { get; private set; }

		public SQLiteDatabaseUpdateProvider(SQLiteDatabaseUpdateProviderFactory providerFactory, TempFileHandler tempFileHandler, ISQLiteDatabaseProvider provider, SQLiteDatabaseProvider databaseProvider, string connectionString)
		{
			_providerFactory = providerFactory;
			_tempFileHandler = tempFileHandler;
			_provider = provider;
			_database = databaseProvider.GetDatabase(connectionString, useConnectionPool: false);
			_connectionString = connectionString;
			DatabasePath = provider.GetDatabasePath(_connectionString);

			// The key is the raw connection string with "sqlite:" in front, so providers built
			// from the same string share a key. The name is just the resolved file path.
			DatabaseKey = "sqlite:" + connectionString;
			DatabaseName = DatabasePath;
		}

		public IDatabaseConnection OpenConnection()
		{
			// Blocks on the task with .Result, so a failure surfaces wrapped in an
			// AggregateException.
			return _database.OpenConnectionAsync(CancellationToken.None).Result;
		}

		public IDatabaseQueryable StartUpdate()
		{
			return _database.StartTransactionAsync(CancellationToken.None).Result;
		}

		/// <summary>
		/// The queryable must be the transaction returned by StartUpdate; any other type fails the
		/// cast with InvalidCastException.
		/// </summary>
		public void CommitUpdate(IDatabaseQueryable queryable)
		{
			((SQLiteDatabaseTransaction)queryable).Commit();
		}

		public virtual bool DatabaseExists()
		{
			return File.Exists(DatabasePath);
		}

		public virtual void CreateDatabase()
		{
			// Refuses to overwrite an existing file, so callers must check DatabaseExists first.
			if (DatabaseExists())
			{
				throw new InvalidOperationException(string.Format("Database file '{0}' already exists.", DatabasePath));
			}

			_provider.CreateDatabase(DatabasePath);
			ApplicationLog.WriteInfo(string.Format("Database file '{0}' created.", DatabasePath));
		}

		public virtual IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
		{
			string temporaryDatabasePath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(DatabasePath), ".Upgrade");
			// The directory is ensured before File.Copy, which needs it to exist.
			_tempFileHandler.EnsureTempDirectoryExists();
			File.Copy(DatabasePath, temporaryDatabasePath);
			// The new provider points at the copy, so updates made through it leave the original
			// file untouched until the switch.
			return _providerFactory.Create(_provider.GetConnectionStringWithNewPath(_connectionString, temporaryDatabasePath));
		}

		public virtual void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
		{
			// The backup must be a provider of this type; its path is the upgraded copy.
			string backupPath = ((SQLiteDatabaseUpdateProvider)backup).DatabasePath;
			string backupOfOriginalPath = PathGenerator.GetNextFreeFilePath(_tempFileHandler.GetFullPath(backupPath), ".Backup");
			// The original is moved aside first, then the copy is moved into its place. The
			// moved-aside original is not deleted here.
			File.Move(DatabasePath, backupOfOriginalPath);
			try
			{
				File.Move(backupPath, DatabasePath);
			}
			catch (Exception exception)
			{
				ApplicationLog.WriteError(exception);
				// If the second move fails, the original is put back and the error is rethrown, so
				// the database path is not left empty by that failure.
				File.Move(backupOfOriginalPath, DatabasePath);
				throw;
			}
		}

		public DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
		{
			return SqlUpgradeHelper.CheckDatabaseVersion(latestVersionRow, lastUseRow, updaters);
		}

		public ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
		{
			return SqlUpgradeHelper.GetUpgraders(latestVersionRow, lastUseRow, updaters);
		}
	}
}
