/*
 * Implements ISQLiteDatabaseProvider over System.Data.SQLite. It parses connection strings with
 * SQLiteConnectionStringBuilder, turns their data source into an absolute path, creates database
 * files, opens connections and maps SQLite errors to storage exception kinds. Every method that
 * reads or writes a data source resolves it through the shared GetAbsolutePath helper.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.SQLite.Windows
{
    public class WindowsSQLiteDatabaseProvider : ISQLiteDatabaseProvider
    {
        public string GetDatabasePath(string connectionString)
        {
            return Oblatix.ManicTime.Shared.Paths.GetAbsolutePath(new SQLiteConnectionStringBuilder(connectionString).DataSource);
        }

        public string GetConnectionStringWithNewPath(string connectionString, string newPath)
        {
            return new SQLiteConnectionStringBuilder(connectionString)
                {
                    DataSource = Oblatix.ManicTime.Shared.Paths.GetAbsolutePath(newPath)
                }.ConnectionString;
        }

        public void CreateDatabase(string databasePath)
        {
            // CreateFile needs the folder to exist, so any missing directories are created first;
            // CreateDirectory does nothing when they already exist.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(databasePath));
            SQLiteConnection.CreateFile(databasePath);
        }

        public IDbConnection CreateConnection(string connectionString)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder(connectionString);
            // An empty data source is passed through unchanged instead of being resolved as a
            // path.
            if (!string.IsNullOrEmpty(builder.DataSource))
            {
                builder.DataSource = Oblatix.ManicTime.Shared.Paths.GetAbsolutePath(builder.DataSource);
            }
            return new SQLiteConnection(builder.ConnectionString);
        }

        public SqlDatabaseExceptionType? GetExceptionType(Exception ex)
        {
            SQLiteException sqlEx = ex as SQLiteException;

            if (sqlEx != null)
            {
                if (sqlEx.ErrorCode == (int)SQLiteErrorCode.Constraint)
                {
                    return SqlDatabaseExceptionType.Constraint;
                }
            }
               
            // Any other exception, or any other SQLite error code, yields null, meaning no known
            // category.
            return null;
        }
    }
}
