using System.Collections.Generic;
using Shared.Storage.Databases;

namespace Shared.Storage.Reporting.ActivityReport.Sql
{
	/// <summary>
	/// The SQL of a dialect for the activity table of the activity report database.
	/// </summary>
	public interface ISqlActivityReportDatabaseProvider
	{
		string ConnectionString { get; }

		DbTable ActivityTable { get; }

		string UpdateActivitySql();

		string UpdateActivityNamesSql();

		string DeleteActivitySql();

		string CollectActivityGarbageSql();

		string GetActivitiesSql(IEnumerable<string> reportIdParameters);

		string GetFirstLastActivitiesSql(IEnumerable<string> reportIdParameters);
	}
}
