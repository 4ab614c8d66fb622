/*
 * Builds the update-side provider for the database a connection string names.
 */
namespace Shared.Storage.DatabaseInitialization.Sql
{
	public interface ISqlDatabaseUpdaterProviderFactory
	{
		IDatabaseUpdaterProvider Create(string connectionString);
	}
}
