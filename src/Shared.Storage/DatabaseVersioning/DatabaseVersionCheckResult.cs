/*
 * Outcomes of comparing a database's recorded version with the program's.
 */
namespace Shared.Storage.DatabaseVersioning
{
	public enum DatabaseVersionCheckResult
	{
		UpToDate,
		Create,
		Upgrade,
		NewerThanProgram
	}
}
