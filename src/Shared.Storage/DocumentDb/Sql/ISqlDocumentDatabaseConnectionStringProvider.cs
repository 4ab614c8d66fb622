/*
 * Supplies the connection string of the SQL document database.
 */
namespace Shared.Storage.DocumentDb.Sql
{
	public interface ISqlDocumentDatabaseConnectionStringProvider
	{
		string ConnectionString { get; }
	}
}
