/*
 * Abstracts SQLite-specific work: reading or replacing the file path in a connection string,
 * creating a database, opening connections, and classifying exceptions.
 */
using System;
using System.Data;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite
{
  public interface ISQLiteDatabaseProvider
  {
    string GetDatabasePath(string connectionString);
    string GetConnectionStringWithNewPath(string connectionString, string newPath);
    void CreateDatabase(string databasePath);
    IDbConnection CreateConnection(string connectionString);
    SqlDatabaseExceptionType? GetExceptionType(Exception ex);
  }
}
