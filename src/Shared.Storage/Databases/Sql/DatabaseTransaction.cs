/*
 * Adds a transaction that every command joins, plus batched inserts and batched statements. Insert
 * and ExecuteBatch split their input with Batch and send each group as one command. Dispose,
 * through OnDisposing, rolls back when Commit was not called, disposes the transaction, and then
 * runs each WhenEnded action in the order it was added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Shared.Storage.Databases.Sql
{
	/// <summary>
	/// A transaction on its own connection: rolled back when disposed without <see cref="Commit"/>.
	/// </summary>
	public abstract class DatabaseTransaction : DatabaseQueryable, IDatabaseTransaction
	{
		private readonly IDbTransaction _transaction;
		private bool _isCommitted;
		private readonly List<Action> _endedActions = new List<Action>();

		protected DatabaseTransaction(ISqlDatabase database, IDbTransaction transaction)
			: base(database, transaction.Connection)
		{
			_transaction = transaction;
		}

		protected override IDbTransaction Transaction
		{
			get { return _transaction; }
		}

		/// <summary>
		/// Rows in one multi-row insert.
		/// </summary>
		protected virtual int MaxInsertBatchSize
		{
			get { return 100; }
		}

		/// <summary>
		/// Indexed statements in one command.
		/// </summary>
		protected virtual int QueryBatchSize
		{
			get { return 10; }
		}

		public void Commit()
		{
			_transaction.Commit();
			_isCommitted = true;
		}

		public void WhenEnded(Action action)
		{
			_endedActions.Add(action);
		}

		public void Insert(DbTable table, IEnumerable<object[]> rows)
		{
			var columns = string.Join(", ", table.Columns.Select(c => c.Name));
			foreach (var batch in Batch(rows, MaxInsertBatchSize))
			{
				var sql = new StringBuilder();
				var parameters = new List<DbQueryParameter>();
				sql.Append($"insert into {table.Name} ({columns}) values ");
				for (var row = 0; row < batch.Count; row++)
				{
					var names = new string[table.Columns.Length];
					for (var column = 0; column < names.Length; column++)
					{
						// Names are unique per row and column: row 2, column 0 becomes p2_0, so a
						// 100-row batch of 3 columns binds 300 distinct parameters.
						names[column] = $"p{row}_{column}";
						parameters.Add(DbQueryParameter.Create(names[column], batch[row][column], table.Columns[column].Type));
					}
					sql.Append(row == 0 ? "" : ", ").Append("(@").Append(string.Join(", @", names)).Append(')');
				}
				using (var command = CreateCommand(sql.ToString(), parameters))
				{
					command.ExecuteNonQuery();
				}
			}
		}

		public int ExecuteBatch<T>(IEnumerable<T> items, Func<int?, string> getSql, Func<T, int?, IEnumerable<DbQueryParameter>> getParameters)
		{
			var affected = 0;
			foreach (var batch in Batch(items, QueryBatchSize))
			{
				// When QueryBatchSize is 1 the index is null; otherwise statements are numbered
				// from 1, so three items give 1, 2 and 3. getSql and getParameters must build
				// matching parameter names from the same index.
				var indexes = QueryBatchSize == 1 ? new int?[] { null } : Enumerable.Range(1, batch.Count).Select(i => (int?) i).ToArray();
				var sql = string.Join(";\n", indexes.Select(getSql));
				var parameters = batch.SelectMany((item, i) => getParameters(item, indexes[i]));
				using (var command = CreateCommand(sql, parameters))
				{
					affected += command.ExecuteNonQuery();
				}
			}
			return affected;
		}

		protected override void OnDisposing()
		{
			try
			{
				if (!_isCommitted)
					_transaction.Rollback();
			}
			finally
			{
				_transaction.Dispose();
				// The ended actions run after the transaction is disposed, whether the rollback
				// succeeded or threw.
				_endedActions.ForEach(action => action());
			}
		}

		/// <summary>
		/// Splits items into lists of the given size, with a shorter last list; empty input yields
		/// no list, so no command runs.
		/// </summary>
		private static IEnumerable<List<T>> Batch<T>(IEnumerable<T> items, int size)
		{
			var batch = new List<T>(size);
			foreach (var item in items)
			{
				batch.Add(item);
				if (batch.Count == size)
				{
					yield return batch;
					batch = new List<T>(size);
				}
			}
			if (batch.Count > 0)
				yield return batch;
		}
	}
}
