namespace Shared.Storage.Reporting.ReportQueries
{
	/// <summary>
	/// The hours from <see cref="From"/> to <see cref="To"/>, both included (DateTime.Ticks / TimeSpan.TicksPerHour).
	/// </summary>
	public record TableHourQuery(long From, long To);
}
