/*
 * Creates an MsSqlDatabaseUpdateProvider per connection string, with every provider it creates
 * sharing the single MsSqlDatabaseProvider passed to its constructor.
 */
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.MsSql.DatabaseInitialization
{
    public class MsSqlDatabaseUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
    {
        private readonly MsSqlDatabaseProvider _databaseProvider;

        public MsSqlDatabaseUpdateProviderFactory(MsSqlDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        /// <summary>
        /// Virtual so that a subclass can return a different provider for the same string.
        /// </summary>
        public virtual IDatabaseUpdaterProvider Create(string connectionString)
        {
            return new MsSqlDatabaseUpdateProvider(_databaseProvider, connectionString);
        }
    }
}
