/*
 * The time unit by which report totals are grouped.
 */
namespace Shared.Storage.Reporting.CommonQueries
{
	public enum GroupByTime
	{
		Day,
		Week,
		Month,
		Year
	}
}
