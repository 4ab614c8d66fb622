/*
 * Keeps named integer counters in a Sequence table and hands out blocks of values. GetNextValue
 * takes a per-name lock, then, inside a transaction, raises the stored value by the increment and
 * reads it back. It returns the first value of the block it reserved and creates the row when the
 * name is new. GetCurrentValue reads the stored value without changing it, and Delete removes a
 * counter.
 */
using System;
using System.Threading;
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Sequences;
using static Oblatix.ManicTime.Shared.ObjectExtensions;

namespace Shared.Storage.PostgreSql.Sequences
{
    public class PostgreSqlSequence : ISqlSequence
    {
        /// <summary>
        /// Static, so every instance in the process takes its per-name locks from the same lock
        /// service.
        /// </summary>
        private static readonly LockService _lockService = new LockService();

        public int? GetCurrentValue(IDatabaseQueryable queryable, string name)
        {
            return queryable.ExecuteScalar(
                    "select Value From Sequence where Name = @Name",
                    DbQueryParameter.Create("Name", name))
                .AsNullableInt32();
        }

        public virtual int GetNextValue(IDatabaseQueryable queryable, string name, int incrementBy)
        {
            try
            {
                // Waits synchronously on the async lock and transaction; failures from these waits
                // are wrapped by the catch below.
                using (_lockService.LockSingleAsync(name, TimeSpan.FromSeconds(3), CancellationToken.None).Result)
                using (var transaction =
                       queryable.Database.StartTransactionAsync(CancellationToken.None).Result)
                {
                    var affected = transaction.ExecuteNonQuery("update Sequence set Value = Value + @IncrementBy where Name = @Name",
                        DbQueryParameter.Create("Name", name),
                        DbQueryParameter.Create("IncrementBy", incrementBy));
                    // No updated row means the name is new. It is inserted with Value =
                    // incrementBy, which reserves 1..incrementBy, so 1 is returned.
                    if (affected == 0)
                    {
                        transaction.ExecuteNonQuery("insert into Sequence(Name, Value) values(@Name, @Value)",
                            DbQueryParameter.Create("Name", name),
                            DbQueryParameter.Create("Value", incrementBy));
                        transaction.Commit();
                        return 1;
                    }

                    var value = transaction.ExecuteScalar("select Value from Sequence where Name = @Name",
                        DbQueryParameter.Create("Name", name));
                    // The stored value is now the last value of the block. Example: stored 10,
                    // incrementBy 5 gives 15 after the update, so the result is 11 and values
                    // 11..15 are reserved.
                    var result = value.AsInt32() - incrementBy + 1;
                    transaction.Commit();
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the lock or the commit, is rethrown with the
                // sequence name and increment attached.
                throw new InvalidOperationException($"Error updating sequence: {name}, {incrementBy}", ex);
            }
        }

        public bool Delete(IDatabaseQueryable queryable, string name)
        {
            // True only when exactly one row was deleted; an unknown name gives false.
            return queryable.ExecuteNonQuery("delete from Sequence where Name = @Name",
                DbQueryParameter.Create("Name", name)) == 1;
        }
    }
}
