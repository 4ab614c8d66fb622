/*
 * Registers SQLite services for the general document database: the shared storage, a SQLite
 * document database on the connection string from a singleton connection-string provider, and a
 * DocumentDatabase built on each resolve from the SQLite database provider, a new
 * SqlDocumentDatabase and that same connection string.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.SQLite.DocumentDb;

namespace Shared.Storage.SQLite
{
	[DatabaseServiceProvider("SQLite", "Document")]
	public class SQLiteDocumentDatabaseServiceProvider : IDatabaseServiceProvider
	{
		public void RegisterServices(ContainerBuilder builder)
		{
			builder.RegisterSQLiteStorage();
			builder.RegisterSQLiteDocumentDatabase(c => c.Resolve<SQLiteDocumentDatabaseConnectionStringProvider>().ConnectionString);
			builder.RegisterType<SQLiteDocumentDatabaseConnectionStringProvider>().SingleInstance();

			builder.Register(c => new DocumentDatabase(c.Resolve<SQLiteDatabaseProvider>(), new SqlDocumentDatabase(c.Resolve<SQLiteDocumentDatabaseProvider>(), c.Resolve<SQLiteSequence>()), c.Resolve<SQLiteDocumentDatabaseConnectionStringProvider>().ConnectionString));
		}
	}
}
