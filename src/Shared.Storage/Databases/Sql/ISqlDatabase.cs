/*
 * An opened database: it hands out connections or transactions asynchronously and takes a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases.Sql
{
	public interface ISqlDatabase
	{
		Task<IDatabaseConnection> OpenConnectionAsync(CancellationToken cancellationToken);

		Task<IDatabaseTransaction> StartTransactionAsync(CancellationToken cancellationToken);
	}
}
