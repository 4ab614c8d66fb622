/*
 * Hands out blocks of integers from named counters, each kept as one row of a Sequence table keyed
 * by Name. GetNextValue takes a per-name lock through a lock service shared by every instance,
 * then in one database transaction adds the increment to the row, creating the row on first use,
 * and returns the first value of the reserved block. GetCurrentValue reads a counter without
 * changing it, and Delete removes its row.
 */
using Shared.Storage.Databases;
using Shared.Storage.Sequences;
using Oblatix.ManicTime.Shared;
using System;
using System.Threading;

namespace Shared.Storage.MsSql.Sequences
{
    public class MsSqlSequence : ISqlSequence
    {
        private static readonly LockService _lockService = new LockService();

        /// <summary>
        /// Returns null when no row exists for the name, so a counter never used reads as null
        /// rather than zero.
        /// </summary>
        public int? GetCurrentValue(IDatabaseQueryable queryable, string name)
        {
            return queryable.ExecuteScalar("select Value From Sequence where Name = @Name",
                DbQueryParameter.Create("Name", name)).AsNullableInt32();
        }

        public virtual int GetNextValue(IDatabaseQueryable queryable, string name, int incrementBy)
        {
            try
            {
                // The lock waits up to three seconds and is taken before the transaction starts;
                // the using blocks dispose them in reverse order, so the transaction ends before
                // the lock is released.
                using (_lockService.LockSingleAsync(name, TimeSpan.FromSeconds(3), CancellationToken.None).Result)
                using (var databaseTransaction = queryable.Database.StartTransactionAsync(CancellationToken.None).Result)
                {
                    var updateCount = databaseTransaction.ExecuteNonQuery(@"update Sequence set Value = Value + @IncrementBy where Name = @Name",
                        DbQueryParameter.Create("Name", name),
                        DbQueryParameter.Create("IncrementBy", incrementBy));

                    // No row was updated, so this is the counter's first use: the row starts at
                    // incrementBy and the caller gets the block starting at 1, e.g. incrementBy 5
                    // stores 5 and returns 1 for 1..5.
                    if (updateCount == 0)
                    {
                        databaseTransaction.ExecuteNonQuery(@"insert into Sequence(Name, Value) values(@Name, @Value)",
                            DbQueryParameter.Create("Name", name),
                            DbQueryParameter.Create("Value", incrementBy));
                        
                        databaseTransaction.Commit();
                        return 1;
                    }

                    var endValue = databaseTransaction.ExecuteScalar(@"select Value from Sequence where Name = @Name",
                        DbQueryParameter.Create("Name", name)).AsInt32();

                    databaseTransaction.Commit();

                    // endValue is the last value of the block just reserved, e.g. a row at 5
                    // incremented by 3 reads 8 and returns 6, covering 6..8.
                    return endValue - incrementBy + 1;
                }
            }
            catch (Exception e)
            {
                // Any failure, including a lock or transaction error, is rethrown with the name
                // and increment and the original exception as inner.
                throw new InvalidOperationException(string.Format("Error updating sequence: {0}, {1}", name, incrementBy), e);
            }
        }

        public bool Delete(IDatabaseQueryable queryable, string name)
        {
            // Returns true only when exactly one row was removed, so a missing name gives false.
            return queryable.ExecuteNonQuery(
                @"delete from Sequence where Name = @Name",
                DbQueryParameter.Create("Name", name)) == 1;
        }
    }
}
