/*
 * Supplies the PostgreSQL SQL text for a key/value Registry table: a create script, an existence
 * check, and parameterized insert, read, update and delete statements. Update and delete also
 * match @CurrentTimestamp, so they change no row once the stored Timestamp differs from the
 * caller's.
 */
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.PostgreSql.DatabaseRegistry.Scripts;

namespace Shared.Storage.PostgreSql.DatabaseRegistry
{
    public class PostgreSqlDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
    {
        public string CreateScript() => DatabaseRegistryScripts.CreateDatabaseRegistry;

        /// <summary>
        /// Comparing lower(table_name) finds the table whatever case its name is stored in.
        /// </summary>
        public string TableExistsSql() => "select 1 from information_schema.tables where lower(table_name) = 'registry' and table_type <> 'view'";

        public string CreateSql() => "insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";

        public string UpdateSql() => "update Registry set Value = @Value, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";

        public string GetByKeySql() => "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";

        public string DeleteSql() => "delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";

        public string GetByKeyStartSql() => "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
    }
}
