/*
 * Supplies SQL Server statements for a Registry table of key-value rows, where Timestamp acts as a
 * row version. Update and delete take effect only while Timestamp still equals @CurrentTimestamp.
 */
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.MsSql.DatabaseRegistry.Scripts;

namespace Shared.Storage.MsSql.DatabaseRegistry
{
    public class MsSqlDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
    {
        public string CreateScript()
        {
            return DatabaseRegistryScripts.CreateDatabaseRegistry;
        }

        public string TableExistsSql()
        {
            // Views named Registry are excluded, so only a real table counts as existing.
            return "select 1 from information_schema.tables where table_name = 'Registry' and table_type <> 'view'";
        }

        public string CreateSql()
        {
            return "insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) " +
                   "values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";
        }

        public string UpdateSql()
        {
            // If another writer changed Timestamp first, no row matches and zero rows are
            // affected.
            return "update Registry set Value = @Value, Timestamp = @Timestamp, " +
                   "UpdatedUtcTime = @UpdatedUtcTime where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string GetByKeySql()
        {
            return "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";
        }

        public string DeleteSql()
        {
            return "delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
        }

        public string GetByKeyStartSql()
        {
            // LIKE treats the parameter as a pattern, so a prefix search needs a trailing %:
            // 'app.%' finds 'app.x', while a bare 'app.' finds only that exact key.
            return "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
        }
    }
}
