using System;
using System.Collections.Generic;

namespace Shared.Storage.Databases
{
	public interface IDatabaseTransaction : IDatabaseQueryable, IDisposable
	{
		/// <summary>
		/// Without this call, disposing rolls back. In DatabaseTransaction, WhenEnded actions run
		/// at disposal, after the commit or rollback.
		/// </summary>
		void Commit();

		/// <summary>
		/// Runs the action when the transaction is disposed, committed or rolled back.
		/// </summary>
		void WhenEnded(Action action);

		/// <summary>
		/// Inserts the rows, values in the order of the table's columns, several rows to a statement.
		/// </summary>
		void Insert(DbTable table, IEnumerable<object[]> rows);

		/// <summary>
		/// Runs one indexed statement per item, several to a command: <paramref name="getSql"/> and
		/// <paramref name="getParameters"/> get the statement's index in its command, or null when the commands hold one.
		/// </summary>
		int ExecuteBatch<T>(IEnumerable<T> items, Func<int?, string> getSql, Func<T, int?, IEnumerable<DbQueryParameter>> getParameters);
	}
}
