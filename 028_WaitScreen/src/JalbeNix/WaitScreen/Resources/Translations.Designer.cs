namespace JalbeNix.WaitScreen.Resources {
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Translations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translations() {
        }
        
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JalbeNix.WaitScreen.Resources.Translations", typeof(Translations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Checking folders....
        /// </summary>
        public static string CHECK_FOLDERS {
            get {
                return ResourceManager.GetString("CHECK_FOLDERS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Checking for updates....
        /// </summary>
        public static string CHECK_UPDATES {
            get {
                return ResourceManager.GetString("CHECK_UPDATES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to An error occurred loading the application..
        /// </summary>
        public static string DEFAULT_ERROR {
            get {
                return ResourceManager.GetString("DEFAULT_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading....
        /// </summary>
        public static string DEFAULT_MESSAGE {
            get {
                return ResourceManager.GetString("DEFAULT_MESSAGE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading....
        /// </summary>
        public static string DEFAULT_PROGRESS {
            get {
                return ResourceManager.GetString("DEFAULT_PROGRESS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Starting up process....
        /// </summary>
        public static string DONE {
            get {
                return ResourceManager.GetString("DONE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading cameras....
        /// </summary>
        public static string INIT_CAMERAS {
            get {
                return ResourceManager.GetString("INIT_CAMERAS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Starting plugin services....
        /// </summary>
        public static string LOADING_EDITORWCF {
            get {
                return ResourceManager.GetString("LOADING_EDITORWCF", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading image processing extensions....
        /// </summary>
        public static string LOADING_EXTENSIONS {
            get {
                return ResourceManager.GetString("LOADING_EXTENSIONS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading user interface....
        /// </summary>
        public static string LOADING_GUI {
            get {
                return ResourceManager.GetString("LOADING_GUI", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading internal inspection settings....
        /// </summary>
        public static string LOADING_INERNALINSPECTIONSETTINGS {
            get {
                return ResourceManager.GetString("LOADING_INERNALINSPECTIONSETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading lanes....
        /// </summary>
        public static string LOADING_LANES {
            get {
                return ResourceManager.GetString("LOADING_LANES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading language....
        /// </summary>
        public static string LOADING_LANGUAGE {
            get {
                return ResourceManager.GetString("LOADING_LANGUAGE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Connecting to server....
        /// </summary>
        public static string LOADING_QLINK {
            get {
                return ResourceManager.GetString("LOADING_QLINK", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading rolelist....
        /// </summary>
        public static string LOADING_ROLELIST {
            get {
                return ResourceManager.GetString("LOADING_ROLELIST", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading services....
        /// </summary>
        public static string LOADING_SERVICES {
            get {
                return ResourceManager.GetString("LOADING_SERVICES", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Loading settings....
        /// </summary>
        public static string LOADING_SETTINGS {
            get {
                return ResourceManager.GetString("LOADING_SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Setting up live images....
        /// </summary>
        public static string SETUP_LIVEIMAGE {
            get {
                return ResourceManager.GetString("SETUP_LIVEIMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Setting up notifications....
        /// </summary>
        public static string SETUP_NOTIFICATIONS {
            get {
                return ResourceManager.GetString("SETUP_NOTIFICATIONS", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Starting {0}.
        /// </summary>
        public static string STARTING {
            get {
                return ResourceManager.GetString("STARTING", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to Copying update settings....
        /// </summary>
        public static string UPDATE_SETTINGS {
            get {
                return ResourceManager.GetString("UPDATE_SETTINGS", resourceCulture);
            }
        }
    }
}
