/*
 * A plain connection: its commands run outside any transaction, because it keeps the base's null
 * Transaction.
 */
using System.Data;

namespace Shared.Storage.Databases.Sql
{
	public abstract class DatabaseConnection : DatabaseQueryable, IDatabaseConnection
	{
		protected DatabaseConnection(ISqlDatabase database, IDbConnection connection)
			: base(database, connection)
		{
		}
	}
}
