using System;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// Brings a database from the version before it to <see cref="Version"/>.
	/// </summary>
	public interface ISqlDatabaseVersionUpdater
	{
		Version Version { get; }

		/// <summary>
		/// Runs on the shared update queryable; the caller commits after all upgraders.
		/// </summary>
		void Update(IDatabaseQueryable queryable);
	}
}
