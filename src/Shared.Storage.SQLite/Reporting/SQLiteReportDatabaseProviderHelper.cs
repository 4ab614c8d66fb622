/*
 * Builds a batched delete: the subquery picks at most 1000 key values for the report, and every
 * row with those keys is removed.
 */
namespace Shared.Storage.SQLite.Reporting
{
    public static class SQLiteReportDatabaseProviderHelper
    {
        public static string CollectTableGarbageSql(string tableName, string keyColumnName)
        {
            return $"delete from {tableName} where ReportId = @ReportId and {keyColumnName} in " +
                   $"(select {keyColumnName} from {tableName} where ReportId = @ReportId limit 1000)";
        }
    }
}
