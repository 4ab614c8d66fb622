/*
 * Supplies the connection string and the T-SQL for the activity-report tables, whose names all
 * begin with the Ar_ prefix. The constructor fails fast when no "ActivityReport" connection string
 * is configured, and it builds the table description from the same prefix.
 */
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.Reporting.ActivityReport.Sql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.MsSql.Reporting.ActivityReport
{
    public class MsSqlActivityReportDatabaseProvider : ISqlActivityReportDatabaseProvider
    {
        /// <summary>
        /// The service provider also substitutes this value for {tablePrefix} in the schema
        /// scripts, so the created tables match the names used here.
        /// </summary>
        public static readonly string TablePrefix = "Ar_";

        public string ConnectionString { get; }

        public DbTable ActivityTable { get; }

        public MsSqlActivityReportDatabaseProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("ActivityReport", DatabaseTypes.Reporting);
            if (ConnectionString == null)
            {
                throw new InvalidOperationException("Sql Server connection string missing at activityReport.database.connectionString");
            }

            ActivityTable = ActivityReportTables.ActivityTable(TablePrefix);
        }

        public string UpdateActivitySql()
        {
            // Rows are matched by ReportId together with ActivityId; SourceId is read by
            // GetActivitiesSql but not written by this statement.
            return $@"update {TablePrefix}Activity set Name = @Name, GroupId = @GroupId, " +
                @"GroupListId = @GroupListId, IsActive = @IsActive, StartLocalTime = @StartLocalTime, StartUtcTime = @StartUtcTime, EndLocalTime = @EndLocalTime, EndUtcTime = @EndUtcTime, Notes = @Notes, RelatedActivityId = @RelatedActivityId, CurrentChangeSequence = @CurrentChangeSequence," +
                @"CurrentChangeRandomValue = @CurrentChangeRandomValue, Other = @Other where ReportId = @ReportId and ActivityId = @ActivityId";
        }

        public string UpdateActivityNamesSql()
        {
            // Renames every activity that has the given group list within one report.
            return $"update {TablePrefix}Activity set Name = @Name where ReportId = @ReportId and GroupListId = @GroupListId";
        }

        public string DeleteActivitySql()
        {
            return $@"delete from {TablePrefix}Activity where ReportId = @ReportId and ActivityId = @ActivityId";
        }

        public string CollectActivityGarbageSql()
        {
            return MsSqlReportDatabaseProviderHelper.CollectTableGarbageSql($"{TablePrefix}Activity", "ActivityId");
        }

        public string GetActivitiesSql(IEnumerable<string> reportIdParameters)
        {
            return $@"select ReportId, ActivityId, Name, GroupId, GroupListId, IsActive, StartLocalTime, StartUtcTime, EndLocalTime, EndUtcTime, Notes, RelatedActivityId, SourceId, " +
                $@"CurrentChangeSequence, CurrentChangeRandomValue, Other from {TablePrefix}Activity " +
                $@" where ReportId in ({string.Join(", ", reportIdParameters.Select(p => "@" + p))}) " +
                @"and StartLocalTime < @ToTime and EndLocalTime > @FromTime";
        }

        /// <summary>
        /// A null IsActive counts as active, and each report yields its earliest start and latest
        /// end among active rows.
        /// </summary>
        public string GetFirstLastActivitiesSql(IEnumerable<string> reportIdParameters)
        {
            return $@"select ReportId, Min(StartLocalTime) as MinLocalTime, Max(EndLocalTime) as MaxLocalTime from {TablePrefix}Activity " +
                $@"where ReportId in ({string.Join(", ", reportIdParameters.Select(p => "@" + p))}) " +
                @"and (IsActive is null or IsActive <> 0) group by ReportId";
        }
    }
}
