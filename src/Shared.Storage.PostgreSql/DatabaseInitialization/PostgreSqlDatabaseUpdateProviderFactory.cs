/*
 * Builds a fresh update provider for each connection string it is given, and every one of them
 * shares the single PostgreSqlDatabaseProvider passed to the constructor; Create is virtual so a
 * subclass can return a derived provider.
 */
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.PostgreSql.DatabaseInitialization
{
    public class PostgreSqlDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
    {
        private readonly PostgreSqlDatabaseProvider _databaseProvider;

        public PostgreSqlDatabaseUpdateProviderFactory(
            PostgreSqlDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        public virtual IDatabaseUpdaterProvider Create(string connectionString)
        {
            return new PostgreSqlDatabaseUpdateProvider(_databaseProvider, connectionString);
        }
    }
}
