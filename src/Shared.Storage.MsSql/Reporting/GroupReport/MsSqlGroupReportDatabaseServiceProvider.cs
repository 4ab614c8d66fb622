/*
 * Registers the SQL Server group-report stack in Autofac, with the sequence, the document database
 * and the schema updater all on the group report's connection string. The group-report database is
 * built per resolve around a shared entity-report cache.
 */
using System;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.MsSql.DocumentDb;
using Shared.Storage.MsSql.Sequences;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sequences;

namespace Shared.Storage.MsSql.Reporting.GroupReport
{
    [DatabaseServiceProvider("MsSql", "GroupReport")]
    public class MsSqlGroupReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// There is one cache per service-provider instance, shared by every database the
        /// registration below creates.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterMsSqlStorage();
            // RegisterMsSqlDocumentDatabase on the next line also calls RegisterMsSqlSequence with
            // an equivalent connection-string lambda.
            builder.RegisterMsSqlSequence(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);
            builder.RegisterMsSqlDocumentDatabase(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);
            // The same instance is also exposed as ICacheThings, so code that handles caches can
            // reach the group-report database.
            builder.Register(c => new SqlGroupReportDatabase(c.Resolve<MsSqlDatabaseProvider>(), c.Resolve<ISqlGroupReportDatabaseProvider>(), new MsSqlEntityReportDatabaseProvider(MsSqlGroupReportDatabaseProvider.TablePrefix),
                c.Resolve<MsSqlSequence>(), new SqlReportingDatabase(new SqlDocumentDatabase(c.Resolve<MsSqlDocumentDatabaseProvider>(), c.Resolve<MsSqlSequence>())), _entityReportCache.Value)).As<IGroupReportDatabase>().As<ICacheThings>();
            builder.RegisterType<MsSqlGroupReportDatabaseProvider>().AsSelf().As<ISqlGroupReportDatabaseProvider>().SingleInstance();
            builder.RegisterMsSqlDatabaseUpdater(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString, "GroupReport",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), (EntityReportDbScripts.V1_0_0_0 + GroupReportDbScripts.V1_0_0_0).Replace("{tablePrefix}", MsSqlGroupReportDatabaseProvider.TablePrefix), null));
        }
    }
}
