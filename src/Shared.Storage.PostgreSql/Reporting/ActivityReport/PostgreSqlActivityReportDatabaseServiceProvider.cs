#region Using Directives

using System;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.PostgreSql.DocumentDb;
using Shared.Storage.PostgreSql.Sequences;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Reporting.Sql;

#endregion

namespace Shared.Storage.PostgreSql.Reporting.ActivityReport
{
    [DatabaseServiceProvider("PostgreSql", "ActivityReport")]
    public class PostgreSqlActivityReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// The cache is created on first resolve and shared by every SqlActivityReportDatabase this
        /// registration builds.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterPostgreSqlStorage();
            builder.RegisterPostgreSqlDocumentDatabase(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString);

            // No lifetime is set, so Autofac builds a new SqlActivityReportDatabase on each
            // resolve; all of them receive the same cache instance.
            builder.Register(c => new SqlActivityReportDatabase(
                c.Resolve<PostgreSqlDatabaseProvider>(),
                c.Resolve<ISqlActivityReportDatabaseProvider>(),
                new PostgreSqlEntityReportDatabaseProvider(PostgreSqlActivityReportDatabaseProvider.TablePrefix),
                new SqlReportingDatabase(new SqlDocumentDatabase(
                    c.Resolve<PostgreSqlDocumentDatabaseProvider>(),
                    c.Resolve<PostgreSqlSequence>())), _entityReportCache.Value)).As<IActivityReportDatabase>();
            // SingleInstance means the connection string is read from settings once and reused by
            // every lambda above that resolves the interface.
            builder.RegisterType<PostgreSqlActivityReportDatabaseProvider>().AsSelf().As<ISqlActivityReportDatabaseProvider>().SingleInstance();
            builder.RegisterPostgreSqlDatabaseUpdater(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString, "ActivityReport",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0),
                    (EntityReportDbScripts.V1_0_0_0 + ActivityReportDbScripts.V1_0_0_0).Replace("{tablePrefix}", PostgreSqlActivityReportDatabaseProvider.TablePrefix)),
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 1, 0),
                    null, ActivityReportDbScripts.V1_0_1_0.Replace("{tablePrefix}", PostgreSqlActivityReportDatabaseProvider.TablePrefix))
                );
        }
    }
}
