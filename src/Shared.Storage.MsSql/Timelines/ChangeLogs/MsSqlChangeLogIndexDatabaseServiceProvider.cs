/*
 * Registers the SQL Server services behind the change-log index database in an Autofac builder:
 * shared SQL Server storage, a document database, the index database itself, and a database and
 * provider pair for each of the four index kinds. The document database gets its connection string
 * from MsSqlChangeLogIndexDatabaseProvider. That works even though the provider is registered
 * further down, because Autofac runs registration lambdas only when a component is resolved. The
 * index database is assembled by hand from the document, database and index providers registered
 * here or by RegisterMsSqlStorage.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines.Indexes;
using Shared.Storage.DocumentDb;
using Shared.Storage.MsSql.DocumentDb;
using Shared.Storage.MsSql.Sequences;
using Shared.Storage.MsSql.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReference;

namespace Shared.Storage.MsSql.Timelines.ChangeLogs
{
    /// <summary>
    /// Tags the class with the database type and role it registers services for.
    /// </summary>
    [DatabaseServiceProvider("MsSql", "ChangeLogIndex")]
    public class MsSqlChangeLogIndexDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterMsSqlStorage();
            builder.RegisterMsSqlDocumentDatabase(c => c.Resolve<MsSqlChangeLogIndexDatabaseProvider>().ConnectionString);

            // Built in a lambda because it wraps a freshly made SqlDocumentDatabase around the SQL
            // Server document provider and sequence. With no lifetime given, Autofac builds a new
            // one on each resolve.
            builder.Register(c => new SqlChangeLogIndexDatabase(new SqlDocumentDatabase(c.Resolve<MsSqlDocumentDatabaseProvider>(), c.Resolve<MsSqlSequence>()),
                    c.Resolve<MsSqlDatabaseProvider>(),
                    c.Resolve<ISqlChangeLogIndexDatabaseProvider>()))
                .AsSelf()
                .As<IChangeLogIndexDatabase>();
            // A single instance, so the connection string lambda above and every
            // ISqlChangeLogIndexDatabaseProvider consumer get the same provider object.
            builder.RegisterType<MsSqlChangeLogIndexDatabaseProvider>()
                .AsSelf()
                .As<ISqlChangeLogIndexDatabaseProvider>()
                .SingleInstance();

            // Each index kind is a database class exposed through its interface, plus the SQL
            // Server provider behind the matching ISql interface.
            builder.RegisterType<SqlChangeLogEntityReferenceIndexDatabase>().As<IChangeLogEntityReferenceIndexDatabase>();
            builder.RegisterType<MsSqlChangeLogEntityReferenceIndexDatabaseProvider>().As<ISqlChangeLogEntityReferenceIndexDatabaseProvider>().SingleInstance();

            builder.RegisterType<SqlChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<MsSqlChangeLogEntityKeyIndexDatabaseProvider>().As<ISqlChangeLogEntityKeyIndexDatabaseProvider>().SingleInstance();

            builder.RegisterType<SqlChangeLogEntityChangeByEntityIdIndexDatabase>().As<IChangeLogEntityChangeByEntityIdIndexDatabase>();
            builder.RegisterType<MsSqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>().As<ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>();

            builder.RegisterType<SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>().As<IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>();
            builder.RegisterType<MsSqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>().As<ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>().SingleInstance();
        }
    }
}
