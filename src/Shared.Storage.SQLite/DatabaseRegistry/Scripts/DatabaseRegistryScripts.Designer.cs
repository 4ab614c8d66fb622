namespace Shared.Storage.SQLite.DatabaseRegistry.Scripts {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of DatabaseRegistryScripts.resx.
    /// </summary>
    internal class DatabaseRegistryScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.SQLite.DatabaseRegistry.Scripts.DatabaseRegistryScripts", typeof(DatabaseRegistryScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string CreateDatabaseRegistry {
            get {
                return ResourceManager.GetString("CreateDatabaseRegistry");
            }
        }
    }
}
