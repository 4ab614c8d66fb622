namespace Oblatix.ManicTime.Shared
{
    public interface IGlobalAppSettingsSnapshot
    {
        /// <summary>
        /// The setting at &lt;databaseName in camelCase&gt;.database.&lt;setting&gt;, else at &lt;databaseType&gt;.database.&lt;setting&gt;, else null.
        /// </summary>
        string GetDatabaseSetting(string databaseName, string databaseType, string setting);

        string GetConnectionString(string databaseName, string databaseType);

        string DataDir();
    }
}
