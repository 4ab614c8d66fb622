/*
 * Registers the SQLite-backed group report database with Autofac. The sequence and document
 * database both resolve their connection string from the group report provider, so they share its
 * database. The resulting SqlGroupReportDatabase receives the SQLite provider, the group report
 * provider, a prefixed entity report provider, the sequence, a document-backed reporting database
 * and one shared cache.
 */
using System;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Reporting.GroupReport.Sql;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Reporting.GroupReport;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Sequences;

namespace Shared.Storage.SQLite.Reporting.GroupReport
{
  [DatabaseServiceProvider("SQLite", "GroupReport")]
  public class SQLiteGroupReportDatabaseServiceProvider : IDatabaseServiceProvider
  {
    /// <summary>
    /// Created on first use, then shared by every group report database this provider instance
    /// builds.
    /// </summary>
    readonly Lazy<SqlEntityReportCache> _entityReportCache =
      new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());
    
    public void RegisterServices(ContainerBuilder builder)
    {
      builder.RegisterSQLiteStorage();

      // RegisterSQLiteDocumentDatabase also registers the sequence with the same connection-string
      // function.
      builder.RegisterSQLiteSequence(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);
      builder.RegisterSQLiteDocumentDatabase(c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString);
      // Built on each resolve and also exposed as ICacheThings.
      builder.Register(c =>
        new SqlGroupReportDatabase(
          c.Resolve<SQLiteDatabaseProvider>(),
          c.Resolve<ISqlGroupReportDatabaseProvider>(),
          new SQLiteEntityReportDatabaseProvider(SQLiteGroupReportDatabaseProvider.TablePrefix),
          c.Resolve<SQLiteSequence>(),
          new SqlReportingDatabase(
            new SqlDocumentDatabase(c.Resolve<SQLiteDocumentDatabaseProvider>(), c.Resolve<SQLiteSequence>())),
          _entityReportCache.Value))
        .As<IGroupReportDatabase>()
        .As<ICacheThings>();
      
      builder.RegisterType<SQLiteGroupReportDatabaseProvider>()
        .AsSelf()
        .As<ISqlGroupReportDatabaseProvider>()
        .SingleInstance();

      builder.RegisterDatabaseUpdater(
        c => c.Resolve<ISqlGroupReportDatabaseProvider>().ConnectionString,
        "GroupReport",
        new SqlScriptDatabaseVersionUpdater(
          new Version(1, 0, 0, 0),
          (EntityReportDbScripts.V1_0_0_0 +
           GroupReportDbScripts.V1_0_0_0).Replace("{tablePrefix}",
            SQLiteGroupReportDatabaseProvider.TablePrefix)));
    }
  }
}
