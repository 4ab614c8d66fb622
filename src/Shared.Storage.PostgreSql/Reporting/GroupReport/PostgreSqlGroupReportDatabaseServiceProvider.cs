#region Using Directives

using System;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.PostgreSql.DocumentDb;
using Shared.Storage.PostgreSql.Sequences;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Sequences;

#endregion

namespace Shared.Storage.PostgreSql.Reporting.GroupReport
{
    [DatabaseServiceProvider("PostgreSql", "GroupReport")]
    public class PostgreSqlGroupReportDatabaseServiceProvider : IDatabaseServiceProvider
    {
        /// <summary>
        /// Created on first resolve and shared by every SqlGroupReportDatabase this registration
        /// builds.
        /// </summary>
        private readonly Lazy<SqlEntityReportCache> _entityReportCache = new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterPostgreSqlStorage();
            builder.RegisterPostgreSqlSequence(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);
            builder.RegisterPostgreSqlDocumentDatabase(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);

            // A new instance is built on each resolve, so resolving it as ICacheThings yields
            // another object that shares the same cache.
            builder.Register(c => new SqlGroupReportDatabase(
                c.Resolve<PostgreSqlDatabaseProvider>(),
                c.Resolve<ISqlGroupReportDatabaseProvider>(),
                new PostgreSqlEntityReportDatabaseProvider(PostgreSqlGroupReportDatabaseProvider.TablePrefix),
                c.Resolve<PostgreSqlSequence>(),
                new SqlReportingDatabase(new SqlDocumentDatabase(
                    c.Resolve<PostgreSqlDocumentDatabaseProvider>(),
                    c.Resolve<PostgreSqlSequence>())), _entityReportCache.Value)).As<IGroupReportDatabase>().As<ICacheThings>();
            builder.RegisterType<PostgreSqlGroupReportDatabaseProvider>().AsSelf().As<ISqlGroupReportDatabaseProvider>().SingleInstance();
            builder.RegisterPostgreSqlDatabaseUpdater(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString, "GroupReport",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0),
                    (EntityReportDbScripts.V1_0_0_0 + GroupReportDbScripts.V1_0_0_0).Replace("{tablePrefix}", PostgreSqlGroupReportDatabaseProvider.TablePrefix)));
        }
    }
}
