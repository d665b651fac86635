namespace R3.Avalanche.SimTypes {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SimTypesResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal SimTypesResources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("R3.Avalanche.SimTypes.SimTypesResources", typeof(SimTypesResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assessment items are not allowed here.
        /// </summary>
        internal static string MSG_ASSESSMENT_ITEMS_NOT_ALLOWED {
            get {
                return ResourceManager.GetString("MSG_ASSESSMENT_ITEMS_NOT_ALLOWED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Branch points must be on the control track.
        /// </summary>
        internal static string MSG_BRANCH_POINTS_MUST_BE_ON_CONTROL_TRACK {
            get {
                return ResourceManager.GetString("MSG_BRANCH_POINTS_MUST_BE_ON_CONTROL_TRACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Injects are not allowed on this track.
        /// </summary>
        internal static string MSG_INJECTS_NOT_ALLOWED_ON_TRACK {
            get {
                return ResourceManager.GetString("MSG_INJECTS_NOT_ALLOWED_ON_TRACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This item cannot be moved.
        /// </summary>
        internal static string MSG_ITEM_MOVE_NOT_ALLOWED {
            get {
                return ResourceManager.GetString("MSG_ITEM_MOVE_NOT_ALLOWED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This type of item is not allowed on this track.
        /// </summary>
        internal static string MSG_ITEM_TYPE_NOT_ALLOWED_ON_TRACK {
            get {
                return ResourceManager.GetString("MSG_ITEM_TYPE_NOT_ALLOWED_ON_TRACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Silent injects must be on the control track.
        /// </summary>
        internal static string MSG_SILENT_INJECTS_MUST_BE_ON_CONTROL_TRACK {
            get {
                return ResourceManager.GetString("MSG_SILENT_INJECTS_MUST_BE_ON_CONTROL_TRACK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Another item is already at this time on this track.
        /// </summary>
        internal static string MSG_TIMELINE_TIME_COLLISION {
            get {
                return ResourceManager.GetString("MSG_TIMELINE_TIME_COLLISION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Timewarps must be on the global track.
        /// </summary>
        internal static string MSG_TIMEWARPS_MUST_BE_ON_GLOBAL_TRACK {
            get {
                return ResourceManager.GetString("MSG_TIMEWARPS_MUST_BE_ON_GLOBAL_TRACK", resourceCulture);
            }
        }
    }
}
