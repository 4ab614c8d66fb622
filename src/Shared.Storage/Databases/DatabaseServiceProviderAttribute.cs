using System;

namespace Shared.Storage.Databases
{
	/// <summary>
	/// Names the database (SQLite, PostgreSql, MsSql) and the connection (Timeline, Document, ...) whose services a provider registers.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DatabaseServiceProviderAttribute : Attribute
	{
		/// <summary>
		/// A class carries it at most once, since AllowMultiple defaults to false, so a provider
		/// names one database and one connection.
		/// </summary>
		public string DatabaseName { get; }

		public string DatabaseConnectionName { get; }

		public DatabaseServiceProviderAttribute(string databaseName, string databaseConnectionName)
		{
			DatabaseName = databaseName;
			DatabaseConnectionName = databaseConnectionName;
		}
	}
}
