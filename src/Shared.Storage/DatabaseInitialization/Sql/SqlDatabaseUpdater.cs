/*
 * Brings one named schema in one database up to the highest version among its updaters. Update
 * gets a provider for the connection string, creates the database and the registry table when
 * missing, and reads the stored version and last-use rows. The provider then decides whether to
 * stop, refuse, create or upgrade. Creation runs the upgraders on the database itself, while an
 * upgrade runs them on the provider's backup and then swaps it in. Run applies the upgraders and
 * writes both registry rows in one update, and each row write checks the timestamp read earlier.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.Shared.Logging;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// Brings one database name on one database to the newest version of its updaters, keeping the version in the Registry table.
	/// </summary>
	public class SqlDatabaseUpdater : IDatabaseUpdater
	{
		private readonly ISqlDatabaseUpdaterProviderFactory _providerFactory;
		private readonly IDatabaseRegistryTableProvider _registryTableProvider;
		private readonly SqlDatabaseUpdates _updates;
		private readonly string _connectionString;
		private readonly string _databaseName;
		private readonly ISqlDatabaseVersionUpdater[] _updaters;

		public SqlDatabaseUpdater(ISqlDatabaseUpdaterProviderFactory providerFactory, IDatabaseRegistryTableProvider registryTableProvider, SqlDatabaseUpdates updates, string connectionString, string databaseName, ISqlDatabaseVersionUpdater[] updaters)
		{
			_providerFactory = providerFactory;
			_registryTableProvider = registryTableProvider;
			_updates = updates;
			_connectionString = connectionString;
			_databaseName = databaseName;
			_updaters = updaters;
		}

		/// <summary>
		/// Registry keys carry the database name, so several named schemas in the same database
		/// keep separate version rows.
		/// </summary>
		private string VersionKey => "DatabaseVersion/" + _databaseName;

		private string LastUseKey => "DatabaseLastUse/" + _databaseName;

		public void Update()
		{
			var provider = _providerFactory.Create(_connectionString);
			// When Add returns false for this key and name, the method does nothing more.
			if (!_updates.Add(provider.DatabaseKey, _databaseName))
				return;

			if (!provider.DatabaseExists())
				provider.CreateDatabase();

			DatabaseVersionRow versionRow;
			DatabaseLastUseRow lastUseRow;
			using (var connection = provider.OpenConnection())
			{
				var queryable = (IDatabaseQueryable) connection;
				// A null scalar means the registry table is missing; it is created and committed
				// in its own update before any row is read.
				if (queryable.ExecuteScalar(_registryTableProvider.TableExistsSql()) == null)
				{
					var update = provider.StartUpdate();
					try
					{
						SqlScriptDatabaseVersionUpdater.RunScript(update, _registryTableProvider.CreateScript());
						provider.CommitUpdate(update);
					}
					finally
					{
						(update as IDisposable)?.Dispose();
					}
				}

				var versionRegistryRow = ReadRegistryRow(queryable, VersionKey);
				// The stored text is parsed as a Version, and the row's Timestamp is kept so the
				// later write can be checked against it.
				versionRow = versionRegistryRow == null ? null : new DatabaseVersionRow { Version = new Version(versionRegistryRow.Value), Timestamp = versionRegistryRow.Timestamp };
				var lastUseRegistryRow = ReadRegistryRow(queryable, LastUseKey);
				lastUseRow = lastUseRegistryRow == null ? null : new DatabaseLastUseRow { Version = new Version(lastUseRegistryRow.Value), Timestamp = lastUseRegistryRow.Timestamp };
			}

			// The program version is the highest updater version, and both registry rows receive
			// it after a run.
			var programVersion = _updaters.Max(u => u.Version);
			switch (provider.CheckDatabaseVersion(versionRow, lastUseRow, _updaters))
			{
				case DatabaseVersionCheckResult.UpToDate:
					return;
				case DatabaseVersionCheckResult.NewerThanProgram:
					throw new InvalidOperationException(string.Format("Database '{0}' ({1}) is at version {2}, newer than this program's {3}: update the program.",
						_databaseName, provider.DatabaseName, new[] { versionRow?.Version, lastUseRow?.Version }.Max(), programVersion));
				case DatabaseVersionCheckResult.Create:
					Run(provider, provider.GetUpgraders(versionRow, lastUseRow, _updaters), versionRow, lastUseRow, programVersion);
					break;
				case DatabaseVersionCheckResult.Upgrade:
					// The upgrade goes to the provider's backup, which may be the database itself,
					// and the swap happens only after Run returns without throwing.
					var backup = provider.CreateTemporaryDatabaseBackup();
					Run(backup, provider.GetUpgraders(versionRow, lastUseRow, _updaters), versionRow, lastUseRow, programVersion);
					provider.SwitchDatabaseWithTemporaryBackup(backup);
					break;
			}

			ApplicationLog.WriteInfo(string.Format("Database '{0}' ({1}) updated from version {2} to {3}.", _databaseName, provider.DatabaseName, versionRow?.Version.ToString() ?? "none", programVersion));
		}

		private void Run(IDatabaseUpdaterProvider provider, ISqlDatabaseVersionUpdater[] upgraders, DatabaseVersionRow versionRow, DatabaseLastUseRow lastUseRow, Version programVersion)
		{
			// All upgraders and both registry writes share one update, and CommitUpdate is reached
			// only if none of them throws.
			var update = provider.StartUpdate();
			try
			{
				foreach (var upgrader in upgraders)
				{
					upgrader.Update(update);
				}

				WriteRegistryRow(update, VersionKey, programVersion.ToString(), versionRow?.Timestamp);
				WriteRegistryRow(update, LastUseKey, programVersion.ToString(), lastUseRow?.Timestamp);
				provider.CommitUpdate(update);
			}
			finally
			{
				(update as IDisposable)?.Dispose();
			}
		}

		private RegistryRow ReadRegistryRow(IDatabaseQueryable queryable, string key)
		{
			return queryable.ExecuteReader(_registryTableProvider.GetByKeySql(),
					r => new RegistryRow { Value = Convert.ToString(r["Value"]), Timestamp = (byte[]) r["Timestamp"] },
					DbQueryParameter.Create("RegistryKey", key))
				.FirstOrDefault();
		}

		private void WriteRegistryRow(IDatabaseQueryable queryable, string key, string value, byte[] currentTimestamp)
		{
			// A fresh 8-byte value taken from a new Guid becomes the row's next timestamp.
			var parameters = new[]
			{
				DbQueryParameter.Create("RegistryKey", key),
				DbQueryParameter.Create("Value", value),
				DbQueryParameter.Create("Timestamp", Guid.NewGuid().ToByteArray().Take(8).ToArray()),
				DbQueryParameter.Create("UpdatedUtcTime", DateTime.UtcNow),
				DbQueryParameter.Create("CurrentTimestamp", currentTimestamp)
			};
			// No timestamp read means no row yet, so the row is inserted with the first four
			// parameters; CurrentTimestamp must stay last in the array for Take(4) to leave it
			// out.
			if (currentTimestamp == null)
			{
				queryable.ExecuteNonQuery(_registryTableProvider.CreateSql(), parameters.Take(4).ToArray());
			}
			else if (queryable.ExecuteNonQuery(_registryTableProvider.UpdateSql(), parameters) == 0)
			{
				// Zero updated rows is treated as the row having changed since it was read, and
				// the throw keeps Run from reaching CommitUpdate.
				throw new InvalidOperationException(string.Format("Registry row '{0}' was changed while database '{1}' was updated.", key, _databaseName));
			}
		}

		/// <summary>
		/// Holds the raw registry value text and its timestamp before they are parsed into version
		/// rows.
		/// </summary>
		private class RegistryRow
		{
			public string Value { get; set; }

			public byte[] Timestamp { get; set; }
		}
	}
}
