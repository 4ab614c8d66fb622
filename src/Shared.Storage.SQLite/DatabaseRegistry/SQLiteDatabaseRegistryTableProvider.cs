/*
 * Supplies the SQLite text for the Registry table: a creation script, an existence check against
 * sqlite_master, and parameterized insert, update, delete and lookup statements. Update and delete
 * match both the key and @CurrentTimestamp, so a caller holding a stale timestamp changes zero
 * rows instead of overwriting a newer value.
 */
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.SQLite.DatabaseRegistry.Scripts;

namespace Shared.Storage.SQLite.DatabaseRegistry
{
  public class SQLiteDatabaseRegistryTableProvider : IDatabaseRegistryTableProvider
  {
    public string CreateScript()
    {
      return DatabaseRegistryScripts.CreateDatabaseRegistry;
    }
    
    public string TableExistsSql()
    {
      return "select 1 from sqlite_master where type='table' AND name='Registry'";
    }

    public string CreateSql()
    {
      return
        "insert into Registry(RegistryKey, Value, Timestamp, UpdatedUtcTime) " +
        "values(@RegistryKey, @Value, @Timestamp, @UpdatedUtcTime)";
    }

    public string UpdateSql()
    {
      return
        "update Registry set Value = @Value, Timestamp = @Timestamp, UpdatedUtcTime = @UpdatedUtcTime " +
        "where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
    }

    public string DeleteSql()
    {
      return
        "delete from Registry where RegistryKey = @RegistryKey and Timestamp = @CurrentTimestamp";
    }

    public string GetByKeySql()
    {
      return
        "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey = @RegistryKey";
    }

    /// <summary>
    /// The pattern is bound as given, so the caller must add any "%" wildcard; without one, "app."
    /// matches only that exact key.
    /// </summary>
    public string GetByKeyStartSql()
    {
      return
        "select RegistryKey, Value, Timestamp, UpdatedUtcTime from Registry where RegistryKey like @RegistryKeyStart";
    }
  }
}
