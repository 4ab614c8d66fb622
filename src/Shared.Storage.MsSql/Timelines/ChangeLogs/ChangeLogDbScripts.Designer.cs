namespace Shared.Storage.MsSql.Timelines.ChangeLogs {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of ChangeLogDbScripts.resx.
    /// </summary>
    internal class ChangeLogDbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.MsSql.Timelines.ChangeLogs.ChangeLogDbScripts", typeof(ChangeLogDbScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string CreateChangeLogTable {
            get {
                return ResourceManager.GetString("CreateChangeLogTable");
            }
        }
        
        internal static string CreateChangeLogChangeTable {
            get {
                return ResourceManager.GetString("CreateChangeLogChangeTable");
            }
        }
        
        internal static string CreateChangeLogContentTable {
            get {
                return ResourceManager.GetString("CreateChangeLogContentTable");
            }
        }
        
        internal static string CreateEntitySourceMapTable {
            get {
                return ResourceManager.GetString("CreateEntitySourceMapTable");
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
