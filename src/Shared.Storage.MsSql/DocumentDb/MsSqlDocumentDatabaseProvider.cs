/*
 * Builds T-SQL text for the Document table, with every value left as a named parameter that the
 * caller must bind. Query, metadata, count and delete statements share one WHERE builder, while
 * insert and the two updates use fixed parameter names.
 */
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using System.Linq;
using System.Text;

namespace Shared.Storage.MsSql.DocumentDb
{
    public class MsSqlDocumentDatabaseProvider : ISqlDocumentDatabaseProvider
    {
        public string QuerySql(DocumentQuery query)
        {
            return "select Id, [Key], IndexValue, Owner, UpdatedUtcTime, Timestamp, Content from Document where " + CreateSqlWhere(query);
        }

        public string QueryMetadataSql(DocumentQuery query)
        {
            return "select Id, [Key], IndexValue, Owner, UpdatedUtcTime, Timestamp from Document where " + CreateSqlWhere(query);
        }

        public string CountSql(DocumentQuery query)
        {
            return "select count(1) from Document where " + CreateSqlWhere(query);
        }

        public string CreateDocumentSql()
        {
            return "insert into Document (Id, [Key], IndexValue, Owner, Timestamp, Content, DocumentType,UpdatedUtcTime) values (@Id, @Key, @IndexValue, @Owner, @Timestamp, @Content, @DocumentType, @UpdatedUtcTime)";
        }

        public string UpdateDocumentSql(bool key, bool timestamp)
        {
            return $@"update Document set {(key ? @"[Key] = @Key, " : "")}IndexValue = @IndexValue, Owner = @Owner, Timestamp = @NewTimestamp, " +
                @"Content = @Content, UpdatedUtcTime = @UpdatedUtcTime " +
                $@"where Id = @Id and DocumentType = @DocumentType {(timestamp ? @"and Timestamp = @Timestamp" : "")}";
        }

        public string UpdateTimestampSql(bool timestamp)
        {
            return @"update Document set Timestamp = @NewTimestamp, UpdatedUtcTime = @UpdatedUtcTime " +
                $@"where Id = @Id and DocumentType = @DocumentType {(timestamp ? @"and Timestamp = @Timestamp" : "")} ";
        }

        public string DeleteDocumentSql(DocumentQuery query)
        {
            return "delete from Document where " + CreateSqlWhere(query);
        }

        private string CreateSqlWhere(DocumentQuery query)
        {
            var b = new StringBuilder();
            // The type filter always comes first, so every statement is limited to one document
            // type and each later clause can start with " and".
            b.Append($"DocumentType = @DocumentType");
            if (query.Ids != null)
            {
                // Parameter names are numbered from 1 by position; two ids give "Id in
                // (@Id1,@Id2)", and the caller must bind @Id1 and @Id2 in the same order. A null
                // list adds no filter.
                b.Append($@" and Id in ({string.Join(",", query.Ids.Select((k, i) => $"@Id{i + 1}"))})");
            }
            if (query.Keys != null)
            {
                b.Append($@" and [Key] in ({string.Join(",", query.Keys.Select((k, i) => $"@Key{i + 1}"))})");
            }
            if (query.Indexes != null)
            {
                b.Append($@" and IndexValue in ({string.Join(",", query.Indexes.Select((k, i) => $"@IndexValue{i + 1}"))})");
            }
            if (query.Owners != null)
            {
                b.Append($@" and Owner in ({string.Join(",", query.Owners.Select((k, i) => $"@Owner{i + 1}"))})");
            }
            if(query.Timestamp != null)
            {
                // Reuses the @Timestamp name that the update statements use for their concurrency
                // check.
                b.Append(" and Timestamp = @Timestamp");
            }
            return b.ToString();
        }
    }
}
