using Shared.Storage.Databases;

namespace Shared.Storage.Sequences
{
	public interface ISqlSequence
	{
		/// <summary>
		/// Null before the first GetNextValue and after Delete; otherwise the last value taken, 13
		/// after taking 1, 1, 10 and 1.
		/// </summary>
		int? GetCurrentValue(IDatabaseQueryable queryable, string name);

		/// <summary>
		/// Adds <paramref name="incrementBy"/> to the sequence and gives the first of the values taken.
		/// </summary>
		int GetNextValue(IDatabaseQueryable queryable, string name, int incrementBy);

		bool Delete(IDatabaseQueryable queryable, string name);
	}
}
