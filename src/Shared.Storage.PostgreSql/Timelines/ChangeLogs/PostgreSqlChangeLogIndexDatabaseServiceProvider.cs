/*
 * The attribute links this provider to the "PostgreSql" database and the "ChangeLogIndex"
 * connection name. RegisterServices sets up PostgreSQL storage and a document database that uses
 * the index provider's connection string. It builds the composite SqlChangeLogIndexDatabase by
 * hand and pairs each generic SQL index database with its PostgreSQL SQL provider. Resolving the
 * composite therefore depends on the connection string being configured.
 */
using Autofac;
using Shared.Storage.PostgreSql.DocumentDb;

namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs
{
    [Databases.DatabaseServiceProvider(databaseName: "PostgreSql", databaseConnectionName: "ChangeLogIndex")]
    public class PostgreSqlChangeLogIndexDatabaseServiceProvider : Databases.IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterPostgreSqlStorage();
            // The connection string is fetched from the index provider when the document database
            // is resolved, so a missing setting surfaces there as the provider's constructor
            // exception.
            builder.RegisterPostgreSqlDocumentDatabase(c => c.Resolve<Indexes.PostgreSqlChangeLogIndexDatabaseProvider>().ConnectionString);
            // Registered without SingleInstance, so under Autofac's default lifetime each resolve
            // builds a new composite, including a new SqlDocumentDatabase.
            builder.Register(c => new Databases.Sql.Timelines.Indexes.SqlChangeLogIndexDatabase(
                    documentDatabase: new Storage.DocumentDb.SqlDocumentDatabase(
                        documentDatabaseProvider: c.Resolve<DocumentDb.PostgreSqlDocumentDatabaseProvider>(),
                        sequence: c.Resolve<Sequences.PostgreSqlSequence>()),
                    database: c.Resolve<PostgreSqlDatabaseProvider>(),
                    databaseProvider: c.Resolve<Databases.Sql.Timelines.Indexes.ISqlChangeLogIndexDatabaseProvider>()))
                .AsSelf()
                .As<Storage.Timelines.ChangeLogs.Indexes.IChangeLogIndexDatabase>();
            // Single instance, so the connection string is read once per container.
            builder.RegisterType<Indexes.PostgreSqlChangeLogIndexDatabaseProvider>()
                .AsSelf()
                .As<Databases.Sql.Timelines.Indexes.ISqlChangeLogIndexDatabaseProvider>()
                .SingleInstance();
            // The generic index databases use the default lifetime, while most of their SQL
            // providers below are single instances.
            builder.RegisterType<Databases.Sql.Timelines.Indexes.SqlChangeLogEntityReferenceIndexDatabase>()
                .As<Storage.Timelines.ChangeLogs.Indexes.EntityReference.IChangeLogEntityReferenceIndexDatabase>();
            builder.RegisterType<Indexes.PostgreSqlChangeLogEntityReferenceIndexDatabaseProvider>()
                .As<Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityReferenceIndexDatabaseProvider>()
                .SingleInstance();
            builder.RegisterType<Databases.Sql.Timelines.Indexes.SqlChangeLogEntityKeyIndexDatabase>()
                .As<Storage.Timelines.ChangeLogs.Indexes.EntityKey.IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<Indexes.PostgreSqlChangeLogEntityKeyIndexDatabaseProvider>()
                .As<Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityKeyIndexDatabaseProvider>()
                .SingleInstance();
            builder.RegisterType<Databases.Sql.Timelines.Indexes.SqlChangeLogEntityChangeByEntityIdIndexDatabase>()
                .As<Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId.IChangeLogEntityChangeByEntityIdIndexDatabase>();
            // This is the only SQL provider here without SingleInstance; it holds no state, so the
            // difference is only how many instances are created.
            builder.RegisterType<Indexes.PostgreSqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>()
                .As<Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityChangeByEntityIdIndexDatabaseProvider>();
            builder.RegisterType<Databases.Sql.Timelines.Indexes.SqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>()
                .As<Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId.IChangeLogEntityChangeByEntityTypeAndIdIndexDatabase>();
            builder.RegisterType<Indexes.PostgreSqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>()
                .As<Databases.Sql.Timelines.Indexes.ISqlChangeLogEntityChangeByEntityTypeAndIdIndexDatabaseProvider>()
                .SingleInstance();
        }
    }
}
