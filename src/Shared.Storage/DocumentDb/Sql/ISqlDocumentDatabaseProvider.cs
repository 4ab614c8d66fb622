/*
 * A dialect's document SQL; query statements must use the parameter names SqlDocumentDatabase
 * binds, such as Id1, Id2 for Ids.
 */
namespace Shared.Storage.DocumentDb.Sql
{
	public interface ISqlDocumentDatabaseProvider
	{
		string QuerySql(DocumentQuery query);

		string QueryMetadataSql(DocumentQuery query);

		string CountSql(DocumentQuery query);

		string CreateDocumentSql();

		string UpdateDocumentSql(bool key, bool timestamp);

		string UpdateTimestampSql(bool timestamp);

		string DeleteDocumentSql(DocumentQuery query);
	}
}
