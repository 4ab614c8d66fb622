/*
 * Builds update providers for a connection string. Each provider gets this factory along with the
 * shared temp-file handler and both database providers, so a provider can create another provider,
 * such as one for its temporary upgrade copy, through the same factory and dependencies.
 */
using Oblatix.ManicTime.Common;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.SQLite.DatabaseInitialization
{
	public class SQLiteDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
	{
		private readonly TempFileHandler _tempFileHandler;
		private readonly ISQLiteDatabaseProvider _provider;
		private readonly SQLiteDatabaseProvider _databaseProvider;

		public SQLiteDatabaseUpdateProviderFactory(TempFileHandler tempFileHandler, ISQLiteDatabaseProvider provider, SQLiteDatabaseProvider databaseProvider)
		{
			_tempFileHandler = tempFileHandler;
			_provider = provider;
			_databaseProvider = databaseProvider;
		}

		public virtual IDatabaseUpdaterProvider Create(string connectionString)
		{
			return new SQLiteDatabaseUpdateProvider(this, _tempFileHandler, _provider, _databaseProvider, connectionString);
		}
	}
}
