namespace Shared.Storage.DatabaseInitialization
{
	/// <summary>
	/// Brings one database name on one database to the newest version of its updaters.
	/// </summary>
	public interface IDatabaseUpdater
	{
		/// <summary>
		/// The SQL implementation creates a missing database and throws when the database is newer
		/// than the program.
		/// </summary>
		void Update();
	}
}
