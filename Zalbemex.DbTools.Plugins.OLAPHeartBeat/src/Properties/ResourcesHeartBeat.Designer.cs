namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up the plugin's images.
    /// </summary>
    internal class ResourcesHeartBeat {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Zalbemex.DbTools.Plugins.OLAPHeartBeat.Properties.ResourcesHeartBeat", typeof(ResourcesHeartBeat).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Circle4 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Circle4"))); }
        }
        
        internal static System.Drawing.Bitmap Circle5 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Circle5"))); }
        }
        
        internal static System.Drawing.Bitmap hammer2 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("hammer2"))); }
        }
        
        internal static System.Drawing.Bitmap Refresh {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Refresh"))); }
        }
        
        internal static System.Drawing.Bitmap Run {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Run"))); }
        }
        
        internal static System.Drawing.Bitmap Stop {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Stop"))); }
        }
    }
}
