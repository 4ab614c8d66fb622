/*
 * Builds the SQL text the document database runs against the Document table. Query, count and
 * delete statements share one where clause from CreateSqlWhere, which always filters on
 * @DocumentType and adds a test for each filter the DocumentQuery sets. Update statements can also
 * require the stored Timestamp to match, so a concurrent change makes them affect no row.
 */
#region Using Directives

using System.Linq;
using System.Text;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;

#endregion

namespace Shared.Storage.PostgreSql.DocumentDb
{
    public class PostgreSqlDocumentDatabaseProvider : ISqlDocumentDatabaseProvider
    {
        public string QuerySql(DocumentQuery query) => "select Id, Key, IndexValue, Owner, UpdatedUtcTime, Timestamp, Content from Document where " + CreateSqlWhere(query);

        public string QueryMetadataSql(DocumentQuery query) => "select Id, Key, IndexValue, Owner, UpdatedUtcTime, Timestamp from Document where " + CreateSqlWhere(query);

        public string CountSql(DocumentQuery query) => "select count(1) from Document where " + CreateSqlWhere(query);

        public string CreateDocumentSql() => "insert into Document (Id, Key, IndexValue, Owner, Timestamp, Content, DocumentType, UpdatedUtcTime) " +
                                             "values (@Id, @Key, @IndexValue, @Owner, @Timestamp, @Content, @DocumentType, @UpdatedUtcTime)";

        public string UpdateDocumentSql(bool key, bool timestamp) => $"update Document set {(key ? "Key = @Key, " : "")}IndexValue = @IndexValue, Owner = @Owner, Timestamp = @NewTimestamp, " +
                                                                     $"Content = @Content, UpdatedUtcTime = @UpdatedUtcTime " +
                                                                     $"where Id = @Id and DocumentType = @DocumentType {(timestamp ? "and Timestamp = @Timestamp" : "")} ";

        public string UpdateTimestampSql(bool timestamp) => $"update Document set Timestamp = @NewTimestamp, UpdatedUtcTime = @UpdatedUtcTime " +
                                                            $"where Id = @Id and DocumentType = @DocumentType {(timestamp ? "and Timestamp = @Timestamp" : "")} ";

        public string DeleteDocumentSql(DocumentQuery query) => "delete from Document where " + CreateSqlWhere(query);

        private string CreateSqlWhere(DocumentQuery query)
        {
            var sb = new StringBuilder();
            sb.Append("DocumentType = @DocumentType");
            // Parameter names are numbered from 1 by position, so the caller must bind values in
            // the same order: two Ids give "Id in (@Id1,@Id2)". Only null skips a filter; an empty
            // list still adds an in clause with nothing inside.
            if (query.Ids != null)
                sb.Append($" and Id in ({string.Join(",", query.Ids.Select((k, i) => $"@Id{i + 1}"))})");
            if (query.Keys != null)
                sb.Append($" and Key in ({string.Join(",", query.Keys.Select((k, i) => $"@Key{i + 1}"))})");
            if (query.Indexes != null)
                sb.Append($" and IndexValue in ({string.Join(",", query.Indexes.Select((k, i) => $"@IndexValue{i + 1}"))})");
            if (query.Owners != null)
                sb.Append($" and Owner in ({string.Join(",", query.Owners.Select((k, i) => $"@Owner{i + 1}"))})");
            // Only whether Timestamp is set is tested here; the caller binds its value as
            // @Timestamp.
            if (query.Timestamp != null)
                sb.Append(" and Timestamp = @Timestamp");
            return sb.ToString();
        }
    }
}
