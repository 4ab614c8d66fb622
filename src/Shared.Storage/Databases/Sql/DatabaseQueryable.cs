/*
 * Each query method builds a command through CreateCommand, runs it, and disposes the command (and
 * its reader) before it returns. Subclasses choose the transaction that commands join through
 * Transaction, and how the connection is released through DisposeConnection. Dispose acts once: it
 * calls OnDisposing first and then releases the connection, even if OnDisposing throws.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Shared.Storage.Databases.Sql
{
	/// <summary>
	/// Runs commands on a connection, in a transaction when one is given.
	/// </summary>
	public abstract class DatabaseQueryable : IDatabaseQueryable, IDisposable
	{
		private readonly IDbConnection _connection;
		private bool _isDisposed;

		protected DatabaseQueryable(ISqlDatabase database, IDbConnection connection)
		{
			Database = database;
			_connection = connection;
		}

		public ISqlDatabase Database { get; }

		protected virtual IDbTransaction Transaction
		{
			get { return null; }
		}

		public object ExecuteScalar(string sql, params DbQueryParameter[] parameters)
		{
			using (var command = CreateCommand(sql, parameters))
			{
				var value = command.ExecuteScalar();
				// A database NULL comes back as a C# null, so callers need not test for DBNull.
				return value is DBNull ? null : value;
			}
		}

		public int ExecuteNonQuery(string sql, params DbQueryParameter[] parameters)
		{
			using (var command = CreateCommand(sql, parameters))
			{
				return command.ExecuteNonQuery();
			}
		}

		public List<T> ExecuteReader<T>(string sql, Func<IDataRecord, T> readRow, params DbQueryParameter[] parameters)
		{
			var rows = new List<T>();
			using (var command = CreateCommand(sql, parameters))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					rows.Add(readRow(reader));
				}
			}
			return rows;
		}

		protected IDbCommand CreateCommand(string sql, IEnumerable<DbQueryParameter> parameters)
		{
			var command = _connection.CreateCommand();
			command.CommandText = sql;
			command.Transaction = Transaction;
			foreach (var parameter in parameters)
			{
				var dbParameter = command.CreateParameter();
				// The '@' prefix is added here, so callers pass bare names such as EntityId.
				dbParameter.ParameterName = "@" + parameter.Name;
				dbParameter.Value = parameter.Value ?? DBNull.Value;
				// A null value carries no type of its own, so a null byte[] is marked Binary to
				// match its column.
				if (parameter.Value == null && parameter.Type == typeof(byte[]))
					dbParameter.DbType = DbType.Binary;
				command.Parameters.Add(dbParameter);
			}
			return command;
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			try
			{
				OnDisposing();
			}
			finally
			{
				DisposeConnection(_connection);
			}
		}

		protected virtual void OnDisposing()
		{
		}

		protected abstract void DisposeConnection(IDbConnection connection);
	}
}
