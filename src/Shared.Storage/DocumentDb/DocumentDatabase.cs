/*
 * Gives document operations for one connection string, each wrapping a SqlDocumentDatabase call in
 * Run so that it runs in a transaction of its own. Run opens a transaction, runs the operation,
 * commits, and disposes the transaction. If the operation throws, Commit is skipped and the
 * transaction is only disposed. Results such as row lists, counts or new timestamps pass back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.DocumentDb
{
	/// <summary>
	/// The document operations of <see cref="SqlDocumentDatabase"/> on one database, each in a transaction of its own.
	/// </summary>
	public class DocumentDatabase
	{
		private readonly ISqlDatabaseProvider _databaseProvider;
		private readonly SqlDocumentDatabase _documentDatabase;
		private readonly string _connectionString;

		public DocumentDatabase(ISqlDatabaseProvider databaseProvider, SqlDocumentDatabase documentDatabase, string connectionString)
		{
			_databaseProvider = databaseProvider;
			_documentDatabase = documentDatabase;
			_connectionString = connectionString;
		}

		public List<DocumentRow> Query(string documentType, DocumentQuery query)
		{
			return Run(t => _documentDatabase.Query(t, documentType, query));
		}

		public List<DocumentRow> QueryMetadata(string documentType, DocumentQuery query)
		{
			return Run(t => _documentDatabase.QueryMetadata(t, documentType, query));
		}

		public int Count(string documentType, DocumentQuery query)
		{
			return Run(t => _documentDatabase.Count(t, documentType, query));
		}

		public DocumentRow Create(string documentType, DocumentRow document)
		{
			return Run(t => _documentDatabase.Create(t, documentType, document));
		}

		public byte[] Update(string documentType, DocumentRow document, bool updateKey, bool checkTimestamp)
		{
			return Run(t => _documentDatabase.Update(t, documentType, document, updateKey, checkTimestamp));
		}

		public byte[] UpdateTimestamp(string documentType, string id, byte[] currentTimestamp)
		{
			return Run(t => _documentDatabase.UpdateTimestamp(t, documentType, id, currentTimestamp));
		}

		public int Delete(string documentType, DocumentQuery query)
		{
			return Run(t => _documentDatabase.Delete(t, documentType, query));
		}

		private T Run<T>(Func<IDatabaseTransaction, T> operation)
		{
			// Blocks on the asynchronous start through Result, so a failure to start surfaces
			// wrapped in an AggregateException; the database is looked up from the connection
			// string on every call.
			using (var transaction = _databaseProvider.GetDatabase(_connectionString).StartTransactionAsync(CancellationToken.None).Result)
			{
				var result = operation(transaction);
				// The result is returned only after Commit has succeeded.
				transaction.Commit();
				return result;
			}
		}
	}
}
