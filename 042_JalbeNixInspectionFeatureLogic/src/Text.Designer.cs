namespace JalbeNix.InspectionFeatureLogic
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Text {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Text() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JalbeNix.InspectionFeatureLogic.Text", typeof(Text).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string CSV_ALIAS {
            get {
                return ResourceManager.GetString("CSV_ALIAS", resourceCulture);
            }
        }

        public static string CSV_ALL_ZONES_EQUAL {
            get {
                return ResourceManager.GetString("CSV_ALL_ZONES_EQUAL", resourceCulture);
            }
        }
        
        public static string CSV_DATA_COLUMN {
            get {
                return ResourceManager.GetString("CSV_DATA_COLUMN", resourceCulture);
            }
        }

        public static string CSV_ESCAPE {
            get {
                return ResourceManager.GetString("CSV_ESCAPE", resourceCulture);
            }
        }
        
        public static string CSV_FILE {
            get {
                return ResourceManager.GetString("CSV_FILE", resourceCulture);
            }
        }

        public static string CSV_IGNORE_CODE {
            get {
                return ResourceManager.GetString("CSV_IGNORE_CODE", resourceCulture);
            }
        }

        public static string CSV_LOAD {
            get {
                return ResourceManager.GetString("CSV_LOAD", resourceCulture);
            }
        }
        
        public static string CSV_OUTPUT_DIR {
            get {
                return ResourceManager.GetString("CSV_OUTPUT_DIR", resourceCulture);
            }
        }
        
        public static string CSV_SEPARATOR {
            get {
                return ResourceManager.GetString("CSV_SEPARATOR", resourceCulture);
            }
        }
    }
}
