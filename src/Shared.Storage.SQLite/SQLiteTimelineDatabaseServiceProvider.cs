/*
 * Registers SQLite services for the timeline database: shared storage, a document database on the
 * timeline connection string, the timeline provider and ChangeLogCache as singletons, the timeline
 * database, the timeline document database, and a schema updater named "Timeline". Both databases
 * get a fresh SqlDocumentDatabase from the helper, but they share the singleton provider and
 * cache.
 */
using Autofac;
using Oblatix.ManicTime.Shared;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DocumentDb;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Timelines;
using Shared.Storage.Timelines;

namespace Shared.Storage.SQLite
{
	[DatabaseServiceProvider("SQLite", "Timeline")]
	public class SQLiteTimelineDatabaseServiceProvider : IDatabaseServiceProvider
	{
		public void RegisterServices(ContainerBuilder builder)
		{
			builder.RegisterSQLiteStorage();
			builder.RegisterSQLiteDocumentDatabase(c => c.Resolve<SQLiteTimelineDatabaseProvider>().ConnectionString);

			// AsSelf and SingleInstance let the connection-string lambdas resolve the concrete
			// type and get the same instance that is handed out under the interface.
			builder.RegisterType<SQLiteTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>().AsSelf().SingleInstance();
			builder.RegisterType<ChangeLogCache>().SingleInstance();

			builder.Register(c => new SqlTimelineDatabase(c.Resolve<IGlobalAppSettingsSnapshot>(), c.Resolve<SQLiteDatabaseProvider>(), c.Resolve<ISqlTimelineDatabaseProvider>(), CreateSqlDocumentDatabase(c), c.Resolve<ChangeLogCache>(), c.Resolve<SQLiteSequence>())).As<ITimelineDatabase>();
			builder.Register(c => new TimelineDocumentDatabase(c.Resolve<SQLiteDatabaseProvider>(), CreateSqlDocumentDatabase(c), c.Resolve<ISqlTimelineDatabaseProvider>().ConnectionString));

			builder.RegisterDatabaseUpdater(
				c => c.Resolve<SQLiteTimelineDatabaseProvider>().ConnectionString,
				"Timeline",
				// Initial version
				new SqlScriptDatabaseVersionUpdater(new System.Version(1, 0, 0, 0), null, null));
		}

		/// <summary>
		/// Each call builds a new SqlDocumentDatabase over the shared SQLite document provider and
		/// sequence.
		/// </summary>
		private static SqlDocumentDatabase CreateSqlDocumentDatabase(IComponentContext c)
		{
			return new SqlDocumentDatabase(c.Resolve<SQLiteDocumentDatabaseProvider>(), c.Resolve<SQLiteSequence>());
		}
	}
}
