/*
 * Registers in an Autofac builder the SQLite services for the change-log index database: the
 * shared SQLite storage, a document database whose connection string comes from the change-log
 * index provider, the main index database, and four specific index databases, each paired with its
 * SQLite provider. The main index database is built by hand so that it wraps its own
 * SqlDocumentDatabase over the SQLite document provider and sequence. The attribute tags the class
 * with the storage kind and database role it serves.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Indexes;
using Shared.Storage.DocumentDb;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReference;

namespace Shared.Storage.SQLite
{
	[DatabaseServiceProvider("SQLite", "ChangeLogIndex")]
	public class SQLiteChangeLogIndexDatabaseServiceProvider : IDatabaseServiceProvider
	{
		public void RegisterServices(ContainerBuilder builder)
		{
			// RegisterSQLiteStorage returns early for a builder it has already seen, so other
			// service providers can call it on the same builder without registering anything
			// twice.
			builder.RegisterSQLiteStorage();
			// The lambda reads the connection string only at resolve time, so it can depend on the
			// provider registered further down.
			builder.RegisterSQLiteDocumentDatabase(c => c.Resolve<SQLiteChangeLogIndexDatabaseProvider>().ConnectionString);

			// No lifetime is given, so Autofac's default applies and each resolve builds a new
			// index database with a new SqlDocumentDatabase.
			builder.Register(c => new SqlChangeLogIndexDatabase(new SqlDocumentDatabase(c.Resolve<SQLiteDocumentDatabaseProvider>(), c.Resolve<SQLiteSequence>()), c.Resolve<SQLiteDatabaseProvider>(), c.Resolve<ISqlChangeLogIndexDatabaseProvider>())).As<IChangeLogIndexDatabase>().AsSelf();
			// AsSelf lets the connection-string lambda above resolve the concrete type, and
			// SingleInstance makes it the same object that is handed out under the interface.
			builder.RegisterType<SQLiteChangeLogIndexDatabaseProvider>().As<ISqlChangeLogIndexDatabaseProvider>().AsSelf().SingleInstance();

			builder.RegisterType<SqlChangeLogEntityReferenceIndexDatabase>().As<IChangeLogEntityReferenceIndexDatabase>();
			builder.RegisterType<SQLiteChangeLogEntityReferenceIndexDatabaseProvider>().As<ISqlChangeLogEntityReferenceIndexDatabaseProvider>().SingleInstance();

			builder.RegisterType<SqlChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
			builder.RegisterType<SQLiteChangeLogEntityKeyIndexDatabaseProvider>().As<ISqlChangeLogEntityKeyIndexDatabaseProvider>().SingleInstance();

			builder.RegisterType<SqlChangeLogEntityChangeByEntityIdIndexDatabase>().As<IChangeLogEntityChangeByEntityIdIndexDatabase>();
			builder.RegisterType<SQLiteChangeLogEntityChangeByEntityIdIndexDatabaseProvider>().As<ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>();

			builder.RegisterType<SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>().As<IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>();
			builder.RegisterType<SQLiteChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>().As<ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>().SingleInstance();
		}
	}
}
