namespace Shared.Storage.SQLite.Reporting.ActivityReport {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of ActivityReportDbScripts.resx.
    /// </summary>
    public class ActivityReportDbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.SQLite.Reporting.ActivityReport.ActivityReportDbScripts", typeof(ActivityReportDbScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string V1_0_0_0 {
            get {
                return ResourceManager.GetString("V1_0_0_0");
            }
        }
        
        public static string V1_0_1_0 {
            get {
                return ResourceManager.GetString("V1_0_1_0");
            }
        }
    }
}
