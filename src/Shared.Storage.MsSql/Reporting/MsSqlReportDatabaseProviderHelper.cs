/*
 * Builds a delete for one report's rows in a given table, limited to keys among up to 1000 values
 * picked by a subquery.
 */
using System.Linq;

namespace Shared.Storage.MsSql.Reporting
{
    public static class MsSqlReportDatabaseProviderHelper
    {
        public static string CollectTableGarbageSql(string tableName, string keyColumnName)
        {
            return
                $"delete from {tableName} where ReportId = @ReportId and {keyColumnName} in " +
                $"(select top 1000 {keyColumnName} from {tableName} where ReportId = @ReportId)";
        }
    }
}
