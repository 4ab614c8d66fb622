/*
 * Registers the SQL Server activity-report stack in Autofac: shared storage, a document database
 * on the activity report's own connection string, the activity-report database built from those
 * parts, and a schema updater with two versions.
 */
using System;
using Autofac;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Sequences;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.MsSql.DocumentDb;
using Shared.Storage.MsSql.Sequences;


namespace Shared.Storage.MsSql.Reporting.ActivityReport
{
    [DatabaseServiceProvider("MsSql", "ActivityReport")]
    public class MsSqlActivityReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// There is one cache per service-provider instance, and every database resolved from the
        /// registration below shares it.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterMsSqlStorage();
            // This call also registers MsSqlSequence, which the lambda below resolves.
            builder.RegisterMsSqlDocumentDatabase(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString);

            // The registration is not SingleInstance, so Autofac builds a new database on each
            // resolve, but all of them share the cache above.
            builder.Register(c => new SqlActivityReportDatabase(c.Resolve<MsSqlDatabaseProvider>(), c.Resolve<ISqlActivityReportDatabaseProvider>(), new MsSqlEntityReportDatabaseProvider(MsSqlActivityReportDatabaseProvider.TablePrefix),
                new SqlReportingDatabase(new SqlDocumentDatabase(c.Resolve<MsSqlDocumentDatabaseProvider>(), c.Resolve<MsSqlSequence>())), _entityReportCache.Value))
                .As<IActivityReportDatabase>();
            builder.RegisterType<MsSqlActivityReportDatabaseProvider>().AsSelf().As<ISqlActivityReportDatabaseProvider>().SingleInstance();
            builder.RegisterMsSqlDatabaseUpdater(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString, "ActivityReport",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), (EntityReportDbScripts.V1_0_0_0 + ActivityReportDbScripts.V1_0_0_0).Replace("{tablePrefix}", MsSqlActivityReportDatabaseProvider.TablePrefix), null),
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 1, 0), null, ActivityReportDbScripts.V1_0_1_0.Replace("{tablePrefix}", MsSqlActivityReportDatabaseProvider.TablePrefix)));
        }
    }
}
