/*
 * String constants that name database types: reporting and other.
 */
namespace Shared.Storage.Databases
{
	public static class DatabaseTypes
	{
		public const string Reporting = "reporting";
		public const string Other = "other";
	}
}
