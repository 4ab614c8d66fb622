namespace Shared.Storage.DatabaseRegistry
{
	/// <summary>
	/// The Registry table of a dialect: rows of RegistryKey, Value, Timestamp, UpdatedUtcTime.
	/// </summary>
	public interface IDatabaseRegistryTableProvider
	{
		/// <summary>
		/// Each member returns the dialect's SQL text and does not run it.
		/// </summary>
		string CreateScript();

		string TableExistsSql();

		string CreateSql();

		string UpdateSql();

		string DeleteSql();

		string GetByKeySql();

		string GetByKeyStartSql();
	}
}
