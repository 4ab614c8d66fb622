/*
 * Supplies the connection string, table description and SQL text for activity report storage in
 * PostgreSQL. Every statement targets the Activity table under the "Ar_" prefix, the same prefix
 * the service provider puts into the schema scripts, so the names here match the created tables.
 * The constructor reads the "ActivityReport" reporting connection string and throws when it is
 * null.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Shared;
using JetBrains.Annotations;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.ActivityReport.Sql;

#endregion

namespace Shared.Storage.PostgreSql.Reporting.ActivityReport
{
    public class PostgreSqlActivityReportDatabaseProvider : ISqlActivityReportDatabaseProvider
    {
        /// <summary>
        /// The service provider replaces {tablePrefix} in the schema scripts with this value, so
        /// changing it renames every table these statements use.
        /// </summary>
        public static readonly string TablePrefix = "Ar_";

        public PostgreSqlActivityReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("ActivityReport", DatabaseTypes.Reporting);
            if (ConnectionString == null)
                throw new InvalidOperationException("Sql Server connection string missing at activityReport.database.connectionString");
            ActivityTable = ActivityReportTables.ActivityTable(TablePrefix);
        }

        public string ConnectionString { get; }

        public DbTable ActivityTable { get; }

        /// <summary>
        /// Rewrites the mutable columns of one activity found by ReportId and ActivityId; SourceId
        /// is not among the columns set.
        /// </summary>
        public string UpdateActivitySql() => $"update {TablePrefix}Activity set Name = @Name, GroupId = @GroupId, " +
            "GroupListId = @GroupListId, IsActive = @IsActive, StartLocalTime = @StartLocalTime, StartUtcTime = @StartUtcTime, " +
            $"EndLocalTime = @EndLocalTime, EndUtcTime = @EndUtcTime, Notes = @Notes, RelatedActivityId = @RelatedActivityId, " +
            $"CurrentChangeSequence = @CurrentChangeSequence,CurrentChangeRandomValue = @CurrentChangeRandomValue, Other = @Other " +
            $"where ReportId = @ReportId and ActivityId = @ActivityId";

        public string UpdateActivityNamesSql() => $"update {TablePrefix}Activity set Name = @Name where ReportId = @ReportId and GroupListId = @GroupListId";

        public string DeleteActivitySql() => $"delete from {TablePrefix}Activity where ReportId = @ReportId and ActivityId = @ActivityId";

        public string CollectActivityGarbageSql() => PostgreSqlReportDatabaseProviderHelper.CollectTableGarbageSql($"{TablePrefix}Activity", "ActivityId");

        [NotNull]
        public string GetActivitiesSql([NotNull] IEnumerable<string> reportIdParameters) =>
            "select ReportId, ActivityId, Name, GroupId, GroupListId, IsActive, StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, Notes, RelatedActivityId, SourceId, " +
            $"CurrentChangeSequence, CurrentChangeRandomValue, Other from {TablePrefix}Activity " +
            $" where ReportId in ({string.Join(", ", reportIdParameters.Select(p => $"@{p}"))}) " +
            "and StartLocalTime < @ToTime and EndLocalTime > @FromTime";

        /// <summary>
        /// Per report, finds the earliest start and latest end among activities whose IsActive is
        /// null or true.
        /// </summary>
        [NotNull]
        public string GetFirstLastActivitiesSql([NotNull] IEnumerable<string> reportIdParameters) =>
            $"select ReportId, Min(StartLocalTime) as MinLocalTime, Max(EndLocalTime) as MaxLocalTime from {TablePrefix}Activity " +
            $"where ReportId in ({string.Join(", ", reportIdParameters.Select(p => $"@{p}"))}) and (IsActive is null or IsActive) group by ReportId";
    }
}
