using System.Globalization;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Reporting.Sql
{
	/// <summary>
	/// Which report id belongs to which report key: a document per report, its id from the sequence.
	/// </summary>
	public class SqlReportingDatabase
	{
		private const string DocumentType = "Report";
		private const string SequenceName = "ReportId";

		private readonly SqlDocumentDatabase _documentDatabase;

		public SqlReportingDatabase(SqlDocumentDatabase documentDatabase)
		{
			_documentDatabase = documentDatabase;
		}

		/// <summary>
		/// The id of the report, given a new one when the key has none.
		/// </summary>
		public int GetReportId(IDatabaseQueryable queryable, string reportKey)
		{
			// The lookup reads metadata only, since the document holds no content; only its id is
			// needed.
			var document = _documentDatabase.QueryMetadata(queryable, DocumentType, new DocumentQuery { Keys = new[] { reportKey } }).FirstOrDefault();
			if (document != null)
				return document.Id.AsInt32();
			// Taking one value yields a single new id that no other report key has been given.
			var reportId = _documentDatabase.Sequence.GetNextValue(queryable, SequenceName, 1);
			// The id is written in invariant culture so AsInt32 reads the same number back; the
			// document only pairs the key with the id.
			_documentDatabase.Create(queryable, DocumentType, new DocumentRow
			{
				Id = reportId.ToString(CultureInfo.InvariantCulture),
				Key = reportKey,
				Owner = "",
				Content = new byte[0]
			});
			return reportId;
		}
	}
}
