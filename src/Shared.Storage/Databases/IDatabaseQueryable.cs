using System;
using System.Collections.Generic;
using System.Data;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.Databases
{
	public interface IDatabaseQueryable
	{
		ISqlDatabase Database { get; }

		/// <summary>
		/// DatabaseQueryable returns null both for a database null and for an empty result.
		/// </summary>
		object ExecuteScalar(string sql, params DbQueryParameter[] parameters);

		int ExecuteNonQuery(string sql, params DbQueryParameter[] parameters);

		/// <summary>
		/// Reads each row of the result with <paramref name="readRow"/>.
		/// </summary>
		List<T> ExecuteReader<T>(string sql, Func<IDataRecord, T> readRow, params DbQueryParameter[] parameters);
	}
}
