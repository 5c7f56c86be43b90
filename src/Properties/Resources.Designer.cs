namespace CustomFolder4.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up the template bitmaps, the colour wheel
    ///   and the drag cursor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CustomFolder4.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Icon cursor {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("cursor");
            }
        }
        
        internal static global::System.Drawing.Bitmap RuedaColores {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("RuedaColores");
            }
        }
    }
}
