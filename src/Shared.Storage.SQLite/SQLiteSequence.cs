/*
 * Keeps named integer counters in a Sequence table, one row per name. GetNextValue reserves a
 * block of incrementBy numbers and returns the first number of that block.
 */
using System;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Sequences;

namespace Shared.Storage.SQLite
{
	public class SQLiteSequence : ISqlSequence
	{
		public int? GetCurrentValue(IDatabaseQueryable queryable, string name)
		{
			return queryable.ExecuteScalar("select Value From Sequence where Name = @Name", DbQueryParameter.Create("Name", name)).AsNullableInt32();
		}

		public virtual int GetNextValue(IDatabaseQueryable queryable, string name, int incrementBy)
		{
			try
			{
				var affectedItems = queryable.ExecuteNonQuery("update Sequence set Value = Value + @IncrementBy where Name = @Name", DbQueryParameter.Create("Name", name), DbQueryParameter.Create("IncrementBy", incrementBy));
				// No row updated means the name is new. The row is inserted with Value =
				// incrementBy and the block starts at 1; for example, incrementBy 5 stores 5 and
				// returns 1.
				if (affectedItems == 0)
				{
					queryable.ExecuteNonQuery("insert into Sequence(Name, Value) values(@Name, @Value)", DbQueryParameter.Create("Name", name), DbQueryParameter.Create("Value", incrementBy));
					return 1;
				}

				// Value now holds the last number of the block. If Value was 10 and incrementBy is
				// 5, it reads 15 and returns 11, so the block is 11 to 15.
				return queryable.ExecuteScalar("select Value from Sequence where Name = @Name", DbQueryParameter.Create("Name", name)).AsInt32() - incrementBy + 1;
			}
			catch (Exception exception)
			{
				// Any failure, including one from the insert, is rethrown with the sequence name
				// and increment attached.
				throw new InvalidOperationException(string.Format("Error updating sequence: {0}, {1}", name, incrementBy), exception);
			}
		}

		public bool Delete(IDatabaseQueryable queryable, string name)
		{
			// True only when exactly one row was removed; a missing name gives false.
			return queryable.ExecuteNonQuery("delete from Sequence where Name = @Name", DbQueryParameter.Create("Name", name)) == 1;
		}
	}
}
