namespace Shared.Storage.PostgreSql.Reporting.GroupReport {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of GroupReportDbScripts.resx.
    /// </summary>
    internal class GroupReportDbScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.PostgreSql.Reporting.GroupReport.GroupReportDbScripts", typeof(GroupReportDbScripts).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static string V1_0_0_0 {
            get {
                return ResourceManager.GetString("V1_0_0_0");
            }
        }
    }
}
