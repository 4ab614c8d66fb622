/*
 * Builds the document database connection string once, in the constructor, from the global app
 * settings snapshot, passing the "Document" name, the Other database type and the ManicTimeCore.db
 * file name.
 */
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.SQLite.DocumentDb
{
  public class SQLiteDocumentDatabaseConnectionStringProvider : ISqlDocumentDatabaseConnectionStringProvider
  {
    public string ConnectionString { get; }

    public SQLiteDocumentDatabaseConnectionStringProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
    {
      ConnectionString = appSettingsSnapshot.GetSQLiteConnectionString(
        "Document",
        DatabaseTypes.Other,
        "ManicTimeCore.db");
    }
  }
}
