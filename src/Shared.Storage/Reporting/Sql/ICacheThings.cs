namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// A database that caches what it reads (its registration says so; nothing calls it).
	/// </summary>
	public interface ICacheThings
	{
	}
}
