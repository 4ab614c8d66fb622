namespace Shared.Storage.PostgreSql.Timelines.ChangeLogs {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of ChangeLogDbScripts.resx.
    /// </summary>
    internal class ChangeLogDbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.PostgreSql.Timelines.ChangeLogs.ChangeLogDbScripts", typeof(ChangeLogDbScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string CreateEntityReferenceIndexTable {
            get {
                return ResourceManager.GetString("CreateEntityReferenceIndexTable");
            }
        }
        
        internal static string CreateEntityKeyIndexTable {
            get {
                return ResourceManager.GetString("CreateEntityKeyIndexTable");
            }
        }
        
        internal static string CreateEntityChangeByEntityIdIndexTable {
            get {
                return ResourceManager.GetString("CreateEntityChangeByEntityIdIndexTable");
            }
        }
        
        internal static string CreateEntityChangeByEntityTypeAndIdIndexTable {
            get {
                return ResourceManager.GetString("CreateEntityChangeByEntityTypeAndIdIndexTable");
            }
        }
    }
}
