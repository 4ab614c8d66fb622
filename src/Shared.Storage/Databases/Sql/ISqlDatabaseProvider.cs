/*
 * Maps a connection string to a database and classifies its exceptions.
 */
using System;

namespace Shared.Storage.Databases.Sql
{
	public interface ISqlDatabaseProvider
	{
		ISqlDatabase GetDatabase(string connectionString);

		SqlDatabaseExceptionType? GetExceptionType(Exception ex);
	}
}
