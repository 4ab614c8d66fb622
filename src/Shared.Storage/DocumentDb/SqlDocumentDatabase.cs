/*
 * Turns document operations into the provider's dialect SQL and runs them on the caller's
 * queryable, so the caller owns the transaction scope. Queries bind DocumentType plus one numbered
 * parameter per list entry, and writes bind row fields by name. Each create or update stamps a
 * fresh 8-byte timestamp and the current UTC time. An update returns the new timestamp only when a
 * row changed, so a caller can pass the old timestamp and detect a concurrent change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.Sequences;

namespace Shared.Storage.DocumentDb
{
	/// <summary>
	/// Runs the document SQL of a dialect on the queryable it is given.
	/// </summary>
	public class SqlDocumentDatabase
	{
		private readonly ISqlDocumentDatabaseProvider _documentDatabaseProvider;

		public ISqlSequence Sequence { get; }

		public SqlDocumentDatabase(ISqlDocumentDatabaseProvider documentDatabaseProvider, ISqlSequence sequence)
		{
			_documentDatabaseProvider = documentDatabaseProvider;
			Sequence = sequence;
		}

		public List<DocumentRow> Query(IDatabaseQueryable queryable, string documentType, DocumentQuery query)
		{
			return queryable.ExecuteReader(_documentDatabaseProvider.QuerySql(query), r => ReadRow(r, true), QueryParameters(documentType, query));
		}

		public List<DocumentRow> QueryMetadata(IDatabaseQueryable queryable, string documentType, DocumentQuery query)
		{
			return queryable.ExecuteReader(_documentDatabaseProvider.QueryMetadataSql(query), r => ReadRow(r, false), QueryParameters(documentType, query));
		}

		public int Count(IDatabaseQueryable queryable, string documentType, DocumentQuery query)
		{
			return queryable.ExecuteScalar(_documentDatabaseProvider.CountSql(query), QueryParameters(documentType, query)).AsInt32();
		}

		/// <summary>
		/// Stores the document with a new timestamp and update time, set on it.
		/// </summary>
		public DocumentRow Create(IDatabaseQueryable queryable, string documentType, DocumentRow document)
		{
			// Any Timestamp or UpdatedUtcTime set by the caller is overwritten, and the same
			// object is returned so the caller sees the stored values.
			document.Timestamp = NewTimestamp();
			document.UpdatedUtcTime = DateTime.UtcNow;
			queryable.ExecuteNonQuery(_documentDatabaseProvider.CreateDocumentSql(),
				DbQueryParameter.Create("Id", document.Id),
				DbQueryParameter.Create("Key", document.Key),
				DbQueryParameter.Create("IndexValue", document.IndexValue),
				DbQueryParameter.Create("Owner", document.Owner),
				DbQueryParameter.Create("Timestamp", document.Timestamp),
				DbQueryParameter.Create("Content", document.Content),
				DbQueryParameter.Create("DocumentType", documentType),
				DbQueryParameter.Create("UpdatedUtcTime", document.UpdatedUtcTime));
			return document;
		}

		/// <summary>
		/// Updates the document, its key too when <paramref name="updateKey"/>, only while its timestamp is still
		/// <c>document.Timestamp</c> when <paramref name="checkTimestamp"/>; gives the new timestamp, or null when nothing was updated.
		/// </summary>
		public byte[] Update(IDatabaseQueryable queryable, string documentType, DocumentRow document, bool updateKey, bool checkTimestamp)
		{
			// The new timestamp is made before the statement but returned only when at least one
			// row was affected. With checkTimestamp, a null result therefore also means that
			// another writer changed the row first.
			var newTimestamp = NewTimestamp();
			var parameters = new List<DbQueryParameter>
			{
				DbQueryParameter.Create("Id", document.Id),
				DbQueryParameter.Create("IndexValue", document.IndexValue),
				DbQueryParameter.Create("Owner", document.Owner),
				DbQueryParameter.Create("NewTimestamp", newTimestamp),
				DbQueryParameter.Create("Content", document.Content),
				DbQueryParameter.Create("UpdatedUtcTime", DateTime.UtcNow),
				DbQueryParameter.Create("DocumentType", documentType)
			};
			// Key and Timestamp are bound only when their flag is set, and the same flags select
			// the SQL, so the statement and its parameters always agree.
			if (updateKey)
				parameters.Add(DbQueryParameter.Create("Key", document.Key));
			if (checkTimestamp)
				parameters.Add(DbQueryParameter.Create("Timestamp", document.Timestamp));
			return queryable.ExecuteNonQuery(_documentDatabaseProvider.UpdateDocumentSql(updateKey, checkTimestamp), parameters.ToArray()) > 0 ? newTimestamp : null;
		}

		/// <summary>
		/// Gives the document a new timestamp, only while it is <paramref name="currentTimestamp"/> when that is set; null when nothing was updated.
		/// </summary>
		public byte[] UpdateTimestamp(IDatabaseQueryable queryable, string documentType, string id, byte[] currentTimestamp)
		{
			var newTimestamp = NewTimestamp();
			var parameters = new List<DbQueryParameter>
			{
				DbQueryParameter.Create("Id", id),
				DbQueryParameter.Create("NewTimestamp", newTimestamp),
				DbQueryParameter.Create("UpdatedUtcTime", DateTime.UtcNow),
				DbQueryParameter.Create("DocumentType", documentType)
			};
			// A null currentTimestamp refreshes the timestamp unconditionally.
			if (currentTimestamp != null)
				parameters.Add(DbQueryParameter.Create("Timestamp", currentTimestamp));
			return queryable.ExecuteNonQuery(_documentDatabaseProvider.UpdateTimestampSql(currentTimestamp != null), parameters.ToArray()) > 0 ? newTimestamp : null;
		}

		public int Delete(IDatabaseQueryable queryable, string documentType, DocumentQuery query)
		{
			// Returns the number of rows the statement reports as deleted.
			return queryable.ExecuteNonQuery(_documentDatabaseProvider.DeleteDocumentSql(query), QueryParameters(documentType, query));
		}

		/// <summary>
		/// Example: Ids ["a","b"] and Owners ["x"] bind DocumentType, Id1 = "a", Id2 = "b" and
		/// Owner1 = "x". Numbering restarts at 1 for each list, and null or empty lists bind
		/// nothing.
		/// </summary>
		private static DbQueryParameter[] QueryParameters(string documentType, DocumentQuery query)
		{
			var parameters = new List<DbQueryParameter> { DbQueryParameter.Create("DocumentType", documentType) };
			AddListParameters(parameters, "Id", query.Ids);
			AddListParameters(parameters, "Key", query.Keys);
			AddListParameters(parameters, "IndexValue", query.Indexes);
			AddListParameters(parameters, "Owner", query.Owners);
			if (query.Timestamp != null)
				parameters.Add(DbQueryParameter.Create("Timestamp", query.Timestamp));
			return parameters.ToArray();
		}

		private static void AddListParameters(List<DbQueryParameter> parameters, string name, string[] values)
		{
			if (values != null)
				parameters.AddRange(values.Select((v, i) => DbQueryParameter.Create(name + (i + 1), v)));
		}

		/// <summary>
		/// Content is read only when withContent is true, so metadata SQL needs no Content column.
		/// Timestamp is cast directly, so every row must carry one. A database null in Id or Key
		/// reads as an empty string, and in IndexValue or Owner as null.
		/// </summary>
		private static DocumentRow ReadRow(IDataRecord record, bool withContent)
		{
			return new DocumentRow
			{
				Id = Convert.ToString(record["Id"]),
				Key = Convert.ToString(record["Key"]),
				IndexValue = record["IndexValue"] as string,
				Owner = record["Owner"] as string,
				UpdatedUtcTime = Convert.ToDateTime(record["UpdatedUtcTime"]),
				Timestamp = (byte[]) record["Timestamp"],
				Content = withContent ? record["Content"] as byte[] : null
			};
		}

		private static byte[] NewTimestamp()
		{
			// Eight bytes of a new GUID, random rather than ordered, so timestamps can be compared
			// only for equality, never for age.
			return Guid.NewGuid().ToByteArray().Take(8).ToArray();
		}
	}
}
