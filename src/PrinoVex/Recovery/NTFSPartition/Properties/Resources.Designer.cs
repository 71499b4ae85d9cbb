namespace PrinoVex.Recovery.NTFSPartition.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PrinoVex.Recovery.NTFSPartition.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Hard_disk {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Hard_disk")));
            }
        }
        
        internal static System.Drawing.Bitmap filesave {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("filesave")));
            }
        }
        
        internal static System.Drawing.Bitmap back {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("back")));
            }
        }
    }
}
