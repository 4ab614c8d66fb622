/*
 * Lets one call wire SQLite storage, the SQLite sequence, the document database provider and the
 * "Document" schema updater into an Autofac builder for a given connection string. Several report
 * modules call it against the same builder, so a static set guards the provider registration.
 */
using System;
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DatabaseInitialization.Sql;
using System.Collections.Generic;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.SQLite.Sequences;

namespace Shared.Storage.SQLite.DocumentDb
{
  public static class SQLiteDocumentDatabaseContainerBuilderExtensions
  {
    /// <summary>
    /// Holds every builder seen for the life of the process; ContainerBuilder uses reference
    /// equality, so each builder instance is tracked separately.
    /// </summary>
    static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

    public static void RegisterSQLiteDocumentDatabase(
      this ContainerBuilder builder,
      Func<IComponentContext, string> getConnectionString)
    {
      builder.RegisterSQLiteStorage();
      builder.RegisterSQLiteSequence(getConnectionString);

      // make sure we register once
      if (_registeredBuilders.Add(builder))
      {
        builder.RegisterType<SQLiteDocumentDatabaseProvider>().SingleInstance();
      }

      builder.RegisterDatabaseUpdater(
        getConnectionString,
        "Document",
        new SqlScriptDatabaseVersionUpdater(
          new Version(1, 0, 0, 0),
          DocumentDbScripts.V1_0_0_0),
        new SqlDocumentDbVersionUpdater_1_0_1_0("Key"));
    }
  }
}
