/*
 * The exception kinds a provider can recognise; constraint is the only one.
 */
namespace Shared.Storage.Databases.Sql
{
	public enum SqlDatabaseExceptionType
	{
		Constraint
	}
}
