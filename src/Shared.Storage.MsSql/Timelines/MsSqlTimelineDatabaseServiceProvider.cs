/*
 * Registers in an Autofac container builder the services that back a timeline database on SQL
 * Server. MsSqlTimelineDatabaseProvider is the single shared source of the connection string,
 * which the document database, the timeline document database and the schema updater all read from
 * it. ITimelineDatabase is built from that provider, the SQL Server database and document database
 * providers, the shared ChangeLogCache and MsSqlSequence, with a new SqlDocumentDatabase made by
 * the helper at the end for each timeline or document database it builds. The attribute keys this
 * provider by the names MsSql and Timeline.
 */
using System;
using System.Data.SqlClient;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.MsSql.DocumentDb;
using Shared.Storage.MsSql.Sequences;
using Shared.Storage.Sequences;
using Shared.Storage.Timelines;
using Oblatix.ManicTime.Shared;
using Autofac;

namespace Shared.Storage.MsSql.Timelines
{
    [DatabaseServiceProvider("MsSql", "Timeline")]
    public class MsSqlTimelineDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterMsSqlStorage();
            builder.RegisterMsSqlDocumentDatabase(c => c.Resolve<MsSqlTimelineDatabaseProvider>().ConnectionString);

            // Registered both as the interface and as itself so that the lambdas resolving
            // MsSqlTimelineDatabaseProvider by its own type get the same single instance.
            builder.RegisterType<MsSqlTimelineDatabaseProvider>()
                .As<ISqlTimelineDatabaseProvider>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ChangeLogCache>()
                .SingleInstance();

            // Has no lifetime set, so with Autofac's default each resolve of ITimelineDatabase
            // builds a new SqlTimelineDatabase, each with its own SqlDocumentDatabase from the
            // helper below.
            builder.Register(c => new SqlTimelineDatabase(c.Resolve<IGlobalAppSettingsSnapshot>(),
                c.Resolve<MsSqlDatabaseProvider>(),
                c.Resolve<ISqlTimelineDatabaseProvider>(),
                CreateSqlDocumentDatabase(c),
                c.Resolve<ChangeLogCache>(),
                c.Resolve<MsSqlSequence>()))
                .As<ITimelineDatabase>();


            builder.Register(c => new TimelineDocumentDatabase(c.Resolve<MsSqlDatabaseProvider>(),
                CreateSqlDocumentDatabase(c),
                c.Resolve<ISqlTimelineDatabaseProvider>().ConnectionString));

            builder.RegisterMsSqlDatabaseUpdater(c => c.Resolve<MsSqlTimelineDatabaseProvider>().ConnectionString,
                "Timeline",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), null, null));
        }

        /// <summary>
        /// Each call builds a new SqlDocumentDatabase from the SQL Server document database
        /// provider and MsSqlSequence resolved from the context passed in.
        /// </summary>
        private static SqlDocumentDatabase CreateSqlDocumentDatabase(IComponentContext c)
        {
            return new SqlDocumentDatabase(c.Resolve<MsSqlDocumentDatabaseProvider>(),
                c.Resolve<MsSqlSequence>());
        }
    }
}
