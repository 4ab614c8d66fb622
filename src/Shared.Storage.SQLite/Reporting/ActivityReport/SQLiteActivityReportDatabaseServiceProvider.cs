/*
 * Registers the SQLite-backed activity report database with Autofac. IActivityReportDatabase is
 * built on each resolve from the shared SQLite provider, the activity report provider, an entity
 * report provider with the Ar_ prefix and a document-backed reporting database. Because the
 * document database takes its connection string from the activity report provider, documents and
 * report tables share one database file.
 */
using System;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.Reporting.ActivityReport;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.SQLite.DocumentDb;
using Shared.Storage.SQLite.Sequences;

namespace Shared.Storage.SQLite.Reporting.ActivityReport
{
  [DatabaseServiceProvider("SQLite", "ActivityReport")]
  public class SQLiteActivityReportDatabaseServiceProvider : IDatabaseServiceProvider
  {
    /// <summary>
    /// Created on first use, then shared by every database this provider instance builds.
    /// </summary>
    readonly Lazy<SqlEntityReportCache> _entityReportCache =
      new Lazy<SqlEntityReportCache>(() => new SqlEntityReportCache());

    public void RegisterServices(ContainerBuilder builder)
    {
      builder.RegisterSQLiteStorage();
      builder.RegisterSQLiteDocumentDatabase(c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString);

      builder.Register(c =>
        new SqlActivityReportDatabase(
          c.Resolve<SQLiteDatabaseProvider>(),
          c.Resolve<ISqlActivityReportDatabaseProvider>(),
          new SQLiteEntityReportDatabaseProvider(SQLiteActivityReportDatabaseProvider.TablePrefix),
          new SqlReportingDatabase(
            new SqlDocumentDatabase(c.Resolve<SQLiteDocumentDatabaseProvider>(), c.Resolve<SQLiteSequence>())),
          _entityReportCache.Value))
        .As<IActivityReportDatabase>();

      builder.RegisterType<SQLiteActivityReportDatabaseProvider>()
        .AsSelf()
        .As<ISqlActivityReportDatabaseProvider>()
        .SingleInstance();

      builder.RegisterDatabaseUpdater(
        c => c.Resolve<ISqlActivityReportDatabaseProvider>().ConnectionString,
        "ActivityReport",
        new SqlScriptDatabaseVersionUpdater(
          new Version(1, 0, 0, 0),
          (EntityReportDbScripts.V1_0_0_0 +
           ActivityReportDbScripts.V1_0_0_0).Replace("{tablePrefix}",
            SQLiteActivityReportDatabaseProvider.TablePrefix)),
        new SqlScriptDatabaseVersionUpdater(
          new Version(1, 0, 1, 0),
          null,
          ActivityReportDbScripts.V1_0_1_0.Replace("{tablePrefix}",
            SQLiteActivityReportDatabaseProvider.TablePrefix)));
    }
  }
}
