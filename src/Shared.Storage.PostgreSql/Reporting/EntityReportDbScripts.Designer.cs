namespace Shared.Storage.PostgreSql.Reporting {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of EntityReportDbScripts.resx.
    /// </summary>
    public class EntityReportDbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.PostgreSql.Reporting.EntityReportDbScripts", typeof(EntityReportDbScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string V1_0_0_0 {
            get {
                return ResourceManager.GetString("V1_0_0_0");
            }
        }
    }
}
