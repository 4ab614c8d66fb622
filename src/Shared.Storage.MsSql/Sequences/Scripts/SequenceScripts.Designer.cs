namespace Shared.Storage.MsSql.Sequences.Scripts {
    /// <summary>
    ///   A strongly-typed resource class for the scripts of SequenceScripts.resx.
    /// </summary>
    internal class SequenceScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Shared.Storage.MsSql.Sequences.Scripts.SequenceScripts", typeof(SequenceScripts).Assembly);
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
