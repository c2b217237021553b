namespace TubeResources {
    using System;
    
    
    /// <summary>
    ///  Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Von der StronglyTypedResourceBuilder-Klasse
    // über ein Tool, z. B. ResGen oder Visual Studio, automatisch generiert.
    // Zum Hinzufügen oder Entfernen eines Members bearbeiten Sie die .ResX-Datei und
    // führen dann ResGen mit der Option /str erneut aus.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UserMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UserMessages() {
        }
        
        /// <summary>
        ///  Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built once, on first access, and reused afterwards. There is no
                // lock here. Two threads arriving together may each build a manager, and the later
                // assignment wins. Both instances read the same embedded resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name joins the namespace and file name. It must match the embedded
                    // .resources name in this assembly exactly. If it does not, the first string
                    // lookup throws MissingManifestResourceException rather than returning null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TubeResources.UserMessages", typeof(UserMessages).Assembly);
                    resourceMan = temp;
                }
                // Every property below goes through this getter, so the first text lookup of any
                // kind pays the cost of creating the manager.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///  Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Null means no override. Lookups then use the calling thread's CurrentUICulture.
                return resourceCulture;
            }
            set {
                // This is a static override that affects every thread. Setting it pins all texts
                // to one culture. Setting it back to null makes lookups follow each thread's UI
                // culture again.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die ALPHABET ähnelt.
        /// </summary>
        public static string ALPHABET {
            get {
                // Each getter passes its key as a literal that must match the resource name
                // character for character. Renaming the property is harmless, but changing the
                // literal breaks the lookup. If the key is missing in the chosen culture, the
                // manager falls back to the neutral resources. If the key is missing there too,
                // GetString returns null instead of throwing, so callers may receive null.
                return ResourceManager.GetString("ALPHABET", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die °ähnelt.
        /// </summary>
        public static string ANGLE {
            get {
                // This text is a unit sign meant to follow a number. Callers add the value
                // themselves.
                return ResourceManager.GetString("ANGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Image Archiver Error occurred!
        ///Appropriate logging information has been created.
        ///$x $y $c $m ähnelt.
        /// </summary>
        public static string ARCHIVER_ERROR_OCCURED {
            get {
                // The text carries the tokens $x $y $c $m, which are not format placeholders.
                // Callers must substitute them; string.Format leaves them unchanged. Translations
                // must keep the same tokens or the substitution silently stops working.
                return ResourceManager.GetString("ARCHIVER_ERROR_OCCURED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die The disk space for archiving images is running low! ähnelt.
        /// </summary>
        public static string ARCHIVER_GETTING_FULL_WARNING {
            get {
                // This is the local archive warning. NAS_GETTING_FULL_WARNING is the network-drive
                // counterpart, so callers pick one by target.
                return ResourceManager.GetString("ARCHIVER_GETTING_FULL_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Image Archiver disk space too small to archive images! ähnelt.
        /// </summary>
        public static string ARCHIVER_SPACE_TOO_SMALL {
            get {
                return ResourceManager.GetString("ARCHIVER_SPACE_TOO_SMALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die As default ähnelt.
        /// </summary>
        public static string AS_DEFAULT {
            get {
                return ResourceManager.GetString("AS_DEFAULT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to edit current camera lanes? ähnelt.
        /// </summary>
        public static string ASK_FOR_SETTING_LANES {
            get {
                // This is phrased as a yes/no question, so it is meant for a confirmation dialog
                // rather than a status line.
                return ResourceManager.GetString("ASK_FOR_SETTING_LANES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Automatrix ähnelt.
        /// </summary>
        public static string AUTOMATRIX {
            get {
                return ResourceManager.GetString("AUTOMATRIX", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Averaging count is wrong! ähnelt.
        /// </summary>
        public static string AVERAGING_COUNT {
            get {
                // This is an error about the averaging count. It sits alongside AVERAGING_DONE,
                // AVERAGING_STOPPED and AVERAGING_RESET_REQUIRED, which report averaging states.
                return ResourceManager.GetString("AVERAGING_COUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Averaging done ähnelt.
        /// </summary>
        public static string AVERAGING_DONE {
            get {
                return ResourceManager.GetString("AVERAGING_DONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Averaging reset required ähnelt.
        /// </summary>
        public static string AVERAGING_RESET_REQUIRED {
            get {
                return ResourceManager.GetString("AVERAGING_RESET_REQUIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Averaging stopped ähnelt.
        /// </summary>
        public static string AVERAGING_STOPPED {
            get {
                return ResourceManager.GetString("AVERAGING_STOPPED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Auto Detect tilted codes ähnelt.
        /// </summary>
        public static string BARCODE_AUTO_DETECT_TILTED_CODES {
            get {
                return ResourceManager.GetString("BARCODE_AUTO_DETECT_TILTED_CODES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Auto Detect Type ähnelt.
        /// </summary>
        public static string BARCODE_AUTO_DETECT_TYPE {
            get {
                return ResourceManager.GetString("BARCODE_AUTO_DETECT_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Content ähnelt.
        /// </summary>
        public static string BARCODE_CONTENT {
            get {
                return ResourceManager.GetString("BARCODE_CONTENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Detection speed ähnelt.
        /// </summary>
        public static string BARCODE_DETECTION_SPEED {
            get {
                return ResourceManager.GetString("BARCODE_DETECTION_SPEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Enable grading ähnelt.
        /// </summary>
        public static string BARCODE_ENABLE_GRADING {
            get {
                return ResourceManager.GetString("BARCODE_ENABLE_GRADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Bad grading ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_BAD_GRADING {
            get {
                // The BARCODE_FLAGS_* texts label individual barcode result flags. BARCODE_FLAGS
                // is the heading shown above them.
                return ResourceManager.GetString("BARCODE_FLAGS_BAD_GRADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Encoding error ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_ENCODING_ERROR {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS_ENCODING_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Grading failed ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_GRADING_FAILED {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS_GRADING_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die No scan lines ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_NO_SCAN_LINES {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS_NO_SCAN_LINES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die No decode result ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_NORESULT {
            get {
                // Despite the key NORESULT, the text reads "No decode result".
                return ResourceManager.GetString("BARCODE_FLAGS_NORESULT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Quiet zone ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_QUIETZONE {
            get {
                // This is the flag label. BARCODE_QUIET_ZONE is a separate key for the setting,
                // with different capitalisation.
                return ResourceManager.GetString("BARCODE_FLAGS_QUIETZONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unknown encoding ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_UNKNOWN_ENCODING {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS_UNKNOWN_ENCODING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unknown error correction ähnelt.
        /// </summary>
        public static string BARCODE_FLAGS_UNKNOWN_ERROR_CORRECTION {
            get {
                return ResourceManager.GetString("BARCODE_FLAGS_UNKNOWN_ERROR_CORRECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Grade ähnelt.
        /// </summary>
        public static string BARCODE_GRADE {
            get {
                return ResourceManager.GetString("BARCODE_GRADE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Quiet Zone ähnelt.
        /// </summary>
        public static string BARCODE_QUIET_ZONE {
            get {
                return ResourceManager.GetString("BARCODE_QUIET_ZONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Barcode ähnelt.
        /// </summary>
        public static string BARCODE_RESULTS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("BARCODE_RESULTS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Static code ähnelt.
        /// </summary>
        public static string BARCODE_STATIC_CODE {
            get {
                return ResourceManager.GetString("BARCODE_STATIC_CODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Barcode Type ähnelt.
        /// </summary>
        public static string BARCODE_TYPE {
            get {
                return ResourceManager.GetString("BARCODE_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Barcode Zone Settings ähnelt.
        /// </summary>
        public static string BARCODE_ZONE_SETTINGS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("BARCODE_ZONE_SETTINGS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Blink interval ähnelt.
        /// </summary>
        public static string BLINK_INTERVAL {
            get {
                return ResourceManager.GetString("BLINK_INTERVAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Blue ähnelt.
        /// </summary>
        public static string BLUE {
            get {
                return ResourceManager.GetString("BLUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Border distance ähnelt.
        /// </summary>
        public static string BORDER_DISTANCE_MM {
            get {
                // The key ends in _MM but the text carries no unit, so callers append the unit if
                // it should be shown.
                return ResourceManager.GetString("BORDER_DISTANCE_MM", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Both fine and coarse monitoring are disabled. ähnelt.
        /// </summary>
        public static string BOTH_FINE_COARSE_DISABLED {
            get {
                return ResourceManager.GetString("BOTH_FINE_COARSE_DISABLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Borders to narrow! ähnelt.
        /// </summary>
        public static string BOUNDARIES_TOO_NARROW {
            get {
                // The key says BOUNDARIES but the text says "Borders". Look it up by the key.
                return ResourceManager.GetString("BOUNDARIES_TOO_NARROW", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Boundary detection ähnelt.
        /// </summary>
        public static string BOUNDARY_DETECTION {
            get {
                return ResourceManager.GetString("BOUNDARY_DETECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Camera is not started ähnelt.
        /// </summary>
        public static string CAMERA_IS_NOT_STARTED {
            get {
                return ResourceManager.GetString("CAMERA_IS_NOT_STARTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Camera not available ähnelt.
        /// </summary>
        public static string CAMERA_NOT_INITIALIZED {
            get {
                // The key says NOT_INITIALIZED but the text reads "Camera not available".
                // CAMERA_NOT_INITIALIZED_SHORT holds the shorter "Not initialized" for narrow
                // places.
                return ResourceManager.GetString("CAMERA_NOT_INITIALIZED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Not initialized ähnelt.
        /// </summary>
        public static string CAMERA_NOT_INITIALIZED_SHORT {
            get {
                return ResourceManager.GetString("CAMERA_NOT_INITIALIZED_SHORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Camera paused ähnelt.
        /// </summary>
        public static string CAMERA_PAUSED {
            get {
                return ResourceManager.GetString("CAMERA_PAUSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Camera ready ähnelt.
        /// </summary>
        public static string CAMERA_READY {
            get {
                return ResourceManager.GetString("CAMERA_READY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die CS returned error ähnelt.
        /// </summary>
        public static string CAMERA_RETURNED_ERROR_CODE {
            get {
                // The text reads "CS returned error" with no code in it. Any error code is
                // appended by the caller.
                return ResourceManager.GetString("CAMERA_RETURNED_ERROR_CODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Cannot take reference image ähnelt.
        /// </summary>
        public static string CANNOT_TAKE_REFERENCE_IMAGE {
            get {
                return ResourceManager.GetString("CANNOT_TAKE_REFERENCE_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die High ähnelt.
        /// </summary>
        public static string CAT_HIGH {
            get {
                // The CAT_* texts form a five-step scale, from very low to very high. Callers that
                // map levels to these keys must cover all five.
                return ResourceManager.GetString("CAT_HIGH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Low ähnelt.
        /// </summary>
        public static string CAT_LOW {
            get {
                return ResourceManager.GetString("CAT_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Medium ähnelt.
        /// </summary>
        public static string CAT_MEDIUM {
            get {
                return ResourceManager.GetString("CAT_MEDIUM", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Very high ähnelt.
        /// </summary>
        public static string CAT_VERY_HIGH {
            get {
                return ResourceManager.GetString("CAT_VERY_HIGH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Very low ähnelt.
        /// </summary>
        public static string CAT_VERY_LOW {
            get {
                return ResourceManager.GetString("CAT_VERY_LOW", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die  (Clear label: no averaging) ähnelt.
        /// </summary>
        public static string CLEAR_LABEL_NO_AVERAGING {
            get {
                // This text starts with a space and is in parentheses, so it is meant to be
                // appended to another label. NO_AVERAGING_CLEAR_LABEL holds the same wording for
                // standalone use.
                return ResourceManager.GetString("CLEAR_LABEL_NO_AVERAGING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Color Channel ähnelt.
        /// </summary>
        public static string COLOR_CHANNEL {
            get {
                return ResourceManager.GetString("COLOR_CHANNEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you really want to manage and delete the jobs without jobchange? ähnelt.
        /// </summary>
        public static string CONFIRM_JOB_MANAGEMENT_WITHOUT_JOBCHANGE {
            get {
                return ResourceManager.GetString("CONFIRM_JOB_MANAGEMENT_WITHOUT_JOBCHANGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Copying failed! ähnelt.
        /// </summary>
        public static string COPYING_FAILED {
            get {
                return ResourceManager.GetString("COPYING_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Could not save zones ähnelt.
        /// </summary>
        public static string COULDNT_SAVE_ZONES {
            get {
                return ResourceManager.GetString("COULDNT_SAVE_ZONES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Counting... ähnelt.
        /// </summary>
        public static string COUNTING {
            get {
                return ResourceManager.GetString("COUNTING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Count measurement as defect ähnelt.
        /// </summary>
        public static string COUNTMEASUREMENTASDEFECT {
            get {
                return ResourceManager.GetString("COUNTMEASUREMENTASDEFECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die 10% ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_10_PERC {
            get {
                // The CSV_RESULT_ENTRY_* percentage texts are display labels only. The ratio they
                // stand for is decided by the caller, not parsed from this text.
                return ResourceManager.GetString("CSV_RESULT_ENTRY_10_PERC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die 20% ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_20_PERC {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_20_PERC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die 25% ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_25_PERC {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_25_PERC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die 33% ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_33_PERC {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_33_PERC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die 50% ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_50_PERC {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_50_PERC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Every repeat ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_ALL {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_ALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defects only ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_DEFECTS_ONLY {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_DEFECTS_ONLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Disabled ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_DISABLED {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_DISABLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Select Frequency ähnelt.
        /// </summary>
        public static string CSV_RESULT_ENTRY_FREQUENCY {
            get {
                return ResourceManager.GetString("CSV_RESULT_ENTRY_FREQUENCY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Custom ähnelt.
        /// </summary>
        public static string CUSTOM {
            get {
                return ResourceManager.GetString("CUSTOM", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Engraver ähnelt.
        /// </summary>
        public static string CYLINDER {
            get {
                // The key says CYLINDER but the text reads "Engraver".
                return ResourceManager.GetString("CYLINDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die dark on bright ähnelt.
        /// </summary>
        public static string DARK_ON_BRIGHT {
            get {
                return ResourceManager.GetString("DARK_ON_BRIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Default ähnelt.
        /// </summary>
        public static string DEFAULT_JOB {
            get {
                // The key says DEFAULT_JOB but the text is just "Default".
                return ResourceManager.GetString("DEFAULT_JOB", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defect History ähnelt.
        /// </summary>
        public static string DEFECT_HISTORY {
            get {
                return ResourceManager.GetString("DEFECT_HISTORY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defect Size ähnelt.
        /// </summary>
        public static string DEFECT_SIZE_PDF_REPORT {
            get {
                // This and DEFECT_SIZE_TUBESCANCOUNTER differ only in capitalisation. Each belongs
                // to its own screen.
                return ResourceManager.GetString("DEFECT_SIZE_PDF_REPORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defect size ähnelt.
        /// </summary>
        public static string DEFECT_SIZE_TUBESCANCOUNTER {
            get {
                return ResourceManager.GetString("DEFECT_SIZE_TUBESCANCOUNTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Advanced defect control ähnelt.
        /// </summary>
        public static string DEFECTCONTROL_ADVANCED {
            get {
                return ResourceManager.GetString("DEFECTCONTROL_ADVANCED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Die Defect shall be injected  but could not be read from the file. ähnelt.
        /// </summary>
        public static string DEFECTFILE_READ_DEFECT_FAILED {
            get {
                // The text contains two spaces between "injected" and "but". That gap is where
                // callers may insert a defect identifier.
                return ResourceManager.GetString("DEFECTFILE_READ_DEFECT_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defective labels ähnelt.
        /// </summary>
        public static string DEFECTIVE_LABELS {
            get {
                return ResourceManager.GetString("DEFECTIVE_LABELS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defective length ähnelt.
        /// </summary>
        public static string DEFECTIVE_LENGTH {
            get {
                return ResourceManager.GetString("DEFECTIVE_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defective repeats ähnelt.
        /// </summary>
        public static string DEFECTIVE_REPEATS {
            get {
                return ResourceManager.GetString("DEFECTIVE_REPEATS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Defects ähnelt.
        /// </summary>
        public static string DEFECTS {
            get {
                return ResourceManager.GetString("DEFECTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string DELTAE_FLAGS {
            get {
                return ResourceManager.GetString("DELTAE_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Tolerance ähnelt.
        /// </summary>
        public static string DELTAE_FLAGS_TOLERANCE {
            get {
                return ResourceManager.GetString("DELTAE_FLAGS_TOLERANCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Delta E tolerance (ΔE\*ab) ähnelt.
        /// </summary>
        public static string DELTAE_INSPECTION_TOLERANCE {
            get {
                // The text contains "ΔE\*ab" with a backslash before the asterisk. It is returned
                // exactly as stored.
                return ResourceManager.GetString("DELTAE_INSPECTION_TOLERANCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Delta E ähnelt.
        /// </summary>
        public static string DELTAE_RESULTS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("DELTAE_RESULTS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Distance monitoring  fine and coarse ähnelt.
        /// </summary>
        public static string DISTANCE_MONITORING {
            get {
                // The text has a double space between "monitoring" and "fine".
                return ResourceManager.GetString("DISTANCE_MONITORING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do not show again ähnelt.
        /// </summary>
        public static string DO_NOT_SHOW_AGAIN {
            get {
                return ResourceManager.GetString("DO_NOT_SHOW_AGAIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to delete the job? ähnelt.
        /// </summary>
        public static string DO_YOU_WANT_TO_DELETE_THE_JOB {
            get {
                return ResourceManager.GetString("DO_YOU_WANT_TO_DELETE_THE_JOB", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to delete the report? ähnelt.
        /// </summary>
        public static string DO_YOU_WANT_TO_DELETE_THE_REPORT {
            get {
                return ResourceManager.GetString("DO_YOU_WANT_TO_DELETE_THE_REPORT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Doughter roll width ähnelt.
        /// </summary>
        public static string DOUGHTER_ROLL_WIDTH {
            get {
                // The key and the text both use the spelling "Doughter". Callers must use this key
                // spelling as it stands.
                return ResourceManager.GetString("DOUGHTER_ROLL_WIDTH", resourceCulture);
            }
        }

        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Edit ähnelt.
        /// </summary>
        public static string EDIT {
            get {
                return ResourceManager.GetString("EDIT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Evaluation logic ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die CSV ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_CSV {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_CSV", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Autodetect ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_DECODING {
            get {
                // The key says DECODING but the text reads "Autodetect".
                return ResourceManager.GetString("EVALUATION_LOGIC_DECODING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Decrement ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_DECREMENT {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_DECREMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Decrement String ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_DECREMENT_STRING {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_DECREMENT_STRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Increment ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_INCREMENT {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_INCREMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Increment String ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_INCREMENT_STRING {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_INCREMENT_STRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Static ähnelt.
        /// </summary>
        public static string EVALUATION_LOGIC_STATIC {
            get {
                return ResourceManager.GetString("EVALUATION_LOGIC_STATIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Filter ähnelt.
        /// </summary>
        public static string FILTER {
            get {
                return ResourceManager.GetString("FILTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Font ähnelt.
        /// </summary>
        public static string FONT {
            get {
                return ResourceManager.GetString("FONT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Font size ähnelt.
        /// </summary>
        public static string FONT_SIZE {
            get {
                return ResourceManager.GetString("FONT_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die gallery ähnelt.
        /// </summary>
        public static string GALLERY {
            get {
                return ResourceManager.GetString("GALLERY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Good labels ähnelt.
        /// </summary>
        public static string GOOD_LABELS {
            get {
                return ResourceManager.GetString("GOOD_LABELS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Good length ähnelt.
        /// </summary>
        public static string GOOD_LENGTH {
            get {
                return ResourceManager.GetString("GOOD_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Good repeats ähnelt.
        /// </summary>
        public static string GOOD_REPEATS {
            get {
                return ResourceManager.GetString("GOOD_REPEATS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Grading acceptance level ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die A ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL_A {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL_A", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die B ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL_B {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL_B", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die C ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL_C {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL_C", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die D ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL_D {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL_D", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die fail ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_LEVEL_F {
            get {
                // The acceptance levels run A, B, C, D and then F, whose text is "fail" rather
                // than a letter.
                return ResourceManager.GetString("GRADING_ACCEPTANCE_LEVEL_F", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die No grading ähnelt.
        /// </summary>
        public static string GRADING_ACCEPTANCE_NOGRADING {
            get {
                return ResourceManager.GetString("GRADING_ACCEPTANCE_NOGRADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Green ähnelt.
        /// </summary>
        public static string GREEN {
            get {
                return ResourceManager.GetString("GREEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die HDD ähnelt.
        /// </summary>
        public static string HDD {
            get {
                return ResourceManager.GetString("HDD", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Height ähnelt.
        /// </summary>
        public static string HEIGHT {
            get {
                return ResourceManager.GetString("HEIGHT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Horizontal ähnelt.
        /// </summary>
        public static string HORIZONTAL {
            get {
                return ResourceManager.GetString("HORIZONTAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die NOT CORRECT - CODE ACCESS DENIED ähnelt.
        /// </summary>
        public static string INCORRECT_CODE_ACCESS_DENIED {
            get {
                return ResourceManager.GetString("INCORRECT_CODE_ACCESS_DENIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Initializing Camera ähnelt.
        /// </summary>
        public static string INITIALIZING_CAMERA {
            get {
                return ResourceManager.GetString("INITIALIZING_CAMERA", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Inspect every repeat ähnelt.
        /// </summary>
        public static string INSPECTEVERYXTHREPEAT {
            get {
                return ResourceManager.GetString("INSPECTEVERYXTHREPEAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Inspection ähnelt.
        /// </summary>
        public static string INSPECTION {
            get {
                return ResourceManager.GetString("INSPECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Inspection settings ähnelt.
        /// </summary>
        public static string INSPECTION_SETTINGS {
            get {
                return ResourceManager.GetString("INSPECTION_SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Job %%%job_name%%% could not be deleted completely. ähnelt.
        /// </summary>
        public static string JOB_DELETE_FAILED {
            get {
                // The token %%%job_name%%% must be replaced by the caller with a plain string
                // substitution. Every translation must keep the token exactly as written.
                return ResourceManager.GetString("JOB_DELETE_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Job load in progress ähnelt.
        /// </summary>
        public static string JOB_LOAD_IN_PROGRESS {
            get {
                return ResourceManager.GetString("JOB_LOAD_IN_PROGRESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Job %%%job_name%%% is loading. Please wait... ähnelt.
        /// </summary>
        public static string JOB_LOAD_TITLE {
            get {
                // This text contains the %%%job_name%%% token, which the caller must replace.
                return ResourceManager.GetString("JOB_LOAD_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Job %%%old_job_name%%% could not be renamed to %%%new_job_name%%%. ähnelt.
        /// </summary>
        public static string JOB_RENAME_FAILED {
            get {
                // This text contains two tokens, %%%old_job_name%%% and %%%new_job_name%%%. They
                // must be substituted separately, and translations may place them in either order.
                return ResourceManager.GetString("JOB_RENAME_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Knife ähnelt.
        /// </summary>
        public static string KNIFE {
            get {
                return ResourceManager.GetString("KNIFE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Lane detection ähnelt.
        /// </summary>
        public static string LANE_DETECTION {
            get {
                return ResourceManager.GetString("LANE_DETECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Lane settings ähnelt.
        /// </summary>
        public static string LANE_SETTINGS {
            get {
                return ResourceManager.GetString("LANE_SETTINGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Number of lanes ähnelt.
        /// </summary>
        public static string LANES {
            get {
                return ResourceManager.GetString("LANES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Live image ähnelt.
        /// </summary>
        public static string LIVE_IMAGE {
            get {
                return ResourceManager.GetString("LIVE_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Averaging ähnelt.
        /// </summary>
        public static string LIVE_OVERLAY_AVERAGING {
            get {
                return ResourceManager.GetString("LIVE_OVERLAY_AVERAGING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Features ähnelt.
        /// </summary>
        public static string LIVE_OVERLAY_FEATURES {
            get {
                return ResourceManager.GetString("LIVE_OVERLAY_FEATURES", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Reference ähnelt.
        /// </summary>
        public static string LIVE_OVERLAY_REFERENCE {
            get {
                return ResourceManager.GetString("LIVE_OVERLAY_REFERENCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine is stopped ähnelt.
        /// </summary>
        public static string MACHINE_IS_STOPPED {
            get {
                return ResourceManager.GetString("MACHINE_IS_STOPPED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Edge check failed ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_EDGE {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_EDGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Measurement incomplete ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_INCOMPLETE {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_INCOMPLETE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Partner edge check failed ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_PARTNER_EDGE {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_PARTNER_EDGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die  Registration failed ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_REGISTRATION {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_REGISTRATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Registration on bad position ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_REGISTRATION_BAD {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_REGISTRATION_BAD", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Out of tolerance ähnelt.
        /// </summary>
        public static string MEASUREMENT_FLAGS_TOLERANCE {
            get {
                return ResourceManager.GetString("MEASUREMENT_FLAGS_TOLERANCE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Width measurement ähnelt.
        /// </summary>
        public static string MEASUREMENT_RESULTS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("MEASUREMENT_RESULTS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die To give better recommenations for the setting of min and max values the app has to run about 10-30 minutes. After this timespan the recommendations will be calculated as soon as you hover over the input fields. ähnelt.
        /// </summary>
        public static string MIN_MAX_CREATED {
            get {
                // The 10 to 30 minutes in this text are wording only. Nothing here enforces that
                // time span.
                return ResourceManager.GetString("MIN_MAX_CREATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die It can take up to 30 minutes until you see the effect of your changes in the recommended min and max values. ähnelt.
        /// </summary>
        public static string MIN_MAX_NOT_CREATED {
            get {
                return ResourceManager.GetString("MIN_MAX_NOT_CREATED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Could not resolve target path for MoveRollNextLevel! ähnelt.
        /// </summary>
        public static string MOVE_ROLL_NEXT_LEVEL_PATH_NOT_RESOLVED {
            get {
                return ResourceManager.GetString("MOVE_ROLL_NEXT_LEVEL_PATH_NOT_RESOLVED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die The disk space for archiving images on the network drive is running low! ähnelt.
        /// </summary>
        public static string NAS_GETTING_FULL_WARNING {
            get {
                return ResourceManager.GetString("NAS_GETTING_FULL_WARNING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Net labels ähnelt.
        /// </summary>
        public static string NET_LABELS {
            get {
                return ResourceManager.GetString("NET_LABELS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Net length ähnelt.
        /// </summary>
        public static string NET_LENGTH {
            get {
                return ResourceManager.GetString("NET_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Net repeats ähnelt.
        /// </summary>
        public static string NET_RAPPORTS {
            get {
                // The key says RAPPORTS but the text reads "Net repeats".
                return ResourceManager.GetString("NET_RAPPORTS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Clear label: no averaging ähnelt.
        /// </summary>
        public static string NO_AVERAGING_CLEAR_LABEL {
            get {
                return ResourceManager.GetString("NO_AVERAGING_CLEAR_LABEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die MACHINE STOPPED: JOB IS DELETED ähnelt.
        /// </summary>
        public static string NO_JOB_NO_PRODUCTION {
            get {
                // The key says NO_JOB_NO_PRODUCTION but the text reads "MACHINE STOPPED: JOB IS
                // DELETED".
                return ResourceManager.GetString("NO_JOB_NO_PRODUCTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die NO ORDER ähnelt.
        /// </summary>
        public static string NO_ORDER {
            get {
                return ResourceManager.GetString("NO_ORDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die No reference image captured! ähnelt.
        /// </summary>
        public static string NO_REFERENCE_IMAGE {
            get {
                return ResourceManager.GetString("NO_REFERENCE_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die No valid license was found in your system! ähnelt.
        /// </summary>
        public static string NO_VALID_LICENSE_FOUND {
            get {
                return ResourceManager.GetString("NO_VALID_LICENSE_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Application not closed properly ähnelt.
        /// </summary>
        public static string NOTCLOSEDPROPERLY {
            get {
                return ResourceManager.GetString("NOTCLOSEDPROPERLY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Nothing to inspect. ähnelt.
        /// </summary>
        public static string NOTHING_TO_INSPECT {
            get {
                return ResourceManager.GetString("NOTHING_TO_INSPECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Number recognition ähnelt.
        /// </summary>
        public static string NUMBER_RECOGNITION {
            get {
                return ResourceManager.GetString("NUMBER_RECOGNITION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Auto detect font size ähnelt.
        /// </summary>
        public static string NUMBER_RECOGNITION_AUTO_DETECT_FONTSIZE {
            get {
                return ResourceManager.GetString("NUMBER_RECOGNITION_AUTO_DETECT_FONTSIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die OCR ähnelt.
        /// </summary>
        public static string NUMBER_RECOGNITION_RESULTS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("NUMBER_RECOGNITION_RESULTS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Static string ähnelt.
        /// </summary>
        public static string NUMBER_RECOGNITION_STATIC_DATA {
            get {
                return ResourceManager.GetString("NUMBER_RECOGNITION_STATIC_DATA", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die OCR Zone Settings ähnelt.
        /// </summary>
        public static string NUMBER_RECOGNITION_ZONE_SETTINGS_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("NUMBER_RECOGNITION_ZONE_SETTINGS_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string OCR_FLAGS {
            get {
                return ResourceManager.GetString("OCR_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Conversion error ähnelt.
        /// </summary>
        public static string OCR_FLAGS_CONVERSION {
            get {
                return ResourceManager.GetString("OCR_FLAGS_CONVERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Evaluation error ähnelt.
        /// </summary>
        public static string OCR_FLAGS_EVALUATION {
            get {
                return ResourceManager.GetString("OCR_FLAGS_EVALUATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Not found ähnelt.
        /// </summary>
        public static string OCR_FLAGS_NOT_FOUND {
            get {
                return ResourceManager.GetString("OCR_FLAGS_NOT_FOUND", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Timeout ähnelt.
        /// </summary>
        public static string OCR_FLAGS_TIMEOUT {
            get {
                return ResourceManager.GetString("OCR_FLAGS_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unknown result ähnelt.
        /// </summary>
        public static string OCR_FLAGS_UNKNOWN {
            get {
                return ResourceManager.GetString("OCR_FLAGS_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die OCR Used ähnelt.
        /// </summary>
        public static string OCR_USED_CHARACTERS {
            get {
                // The key ends in CHARACTERS but the text is "OCR Used".
                return ResourceManager.GetString("OCR_USED_CHARACTERS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Operator ähnelt.
        /// </summary>
        public static string OPERATOR {
            get {
                return ResourceManager.GetString("OPERATOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Order ähnelt.
        /// </summary>
        public static string ORDER {
            get {
                return ResourceManager.GetString("ORDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Order has been changed during production! ähnelt.
        /// </summary>
        public static string ORDER_CHANGE_DURING_PRODUCTION {
            get {
                return ResourceManager.GetString("ORDER_CHANGE_DURING_PRODUCTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Order has not been changed! ähnelt.
        /// </summary>
        public static string ORDER_CHANGE_NO_SUCCESS {
            get {
                return ResourceManager.GetString("ORDER_CHANGE_NO_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Out of gallery ähnelt.
        /// </summary>
        public static string OUT_OF_GALLERY {
            get {
                return ResourceManager.GetString("OUT_OF_GALLERY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Overwrite job?
        ///
        ///Do you want to overwrite job &apos;%%%name%%%&apos;? ähnelt.
        /// </summary>
        public static string OVERWRITE_JOB {
            get {
                // The text spans several lines and contains the %%%name%%% token inside quotes.
                // The &apos; in the summary above stands for an apostrophe in the stored text.
                return ResourceManager.GetString("OVERWRITE_JOB", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die WARNING: Pharma defect found. Waiting for machine stop. ähnelt.
        /// </summary>
        public static string PHARMA_DEFECT_FOUND_WAITING_FOR_STOP {
            get {
                return ResourceManager.GetString("PHARMA_DEFECT_FOUND_WAITING_FOR_STOP", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Process failed to start. ähnelt.
        /// </summary>
        public static string PROCESS_FAILED_TO_START {
            get {
                return ResourceManager.GetString("PROCESS_FAILED_TO_START", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Processing area size ähnelt.
        /// </summary>
        public static string PROCESSING_AREA_SIZE_MM {
            get {
                return ResourceManager.GetString("PROCESSING_AREA_SIZE_MM", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Production ähnelt.
        /// </summary>
        public static string PRODUCTION {
            get {
                return ResourceManager.GetString("PRODUCTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Production of roll ähnelt.
        /// </summary>
        public static string PRODUCTION_OF_ROLL {
            get {
                return ResourceManager.GetString("PRODUCTION_OF_ROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die QLINK defect: ähnelt.
        /// </summary>
        public static string QLINK_DEFECT {
            get {
                return ResourceManager.GetString("QLINK_DEFECT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die QLINK offline. Production switched to scan only. ähnelt.
        /// </summary>
        public static string QLINK_OFFLINE_PRODUCTION_ON {
            get {
                // The text names QLINK in capitals, while SYSTEM_RUNNING_NO_SYNC writes "Q-Link".
                return ResourceManager.GetString("QLINK_OFFLINE_PRODUCTION_ON", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die QLINK waste: ähnelt.
        /// </summary>
        public static string QLINK_WASTE {
            get {
                return ResourceManager.GetString("QLINK_WASTE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to disable sync mode ? ähnelt.
        /// </summary>
        public static string QUERY_DISABLE_SYNC {
            get {
                return ResourceManager.GetString("QUERY_DISABLE_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to preserve the already produced rolls? ähnelt.
        /// </summary>
        public static string QUESTION_PRESERVE_OLD_ROLLS {
            get {
                return ResourceManager.GetString("QUESTION_PRESERVE_OLD_ROLLS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Read timeout (ms) ähnelt.
        /// </summary>
        public static string READ_TIMEOUT_MS {
            get {
                return ResourceManager.GetString("READ_TIMEOUT_MS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you really want to cancel fastcut ähnelt.
        /// </summary>
        public static string REALLY_CANCEL_FASTCUT {
            get {
                return ResourceManager.GetString("REALLY_CANCEL_FASTCUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you really want to start fastcut? ähnelt.
        /// </summary>
        public static string REALLY_CONFIRM_FASTCUT {
            get {
                return ResourceManager.GetString("REALLY_CONFIRM_FASTCUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Red ähnelt.
        /// </summary>
        public static string RED {
            get {
                return ResourceManager.GetString("RED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Reference image ähnelt.
        /// </summary>
        public static string REFERENCE_IMAGE {
            get {
                return ResourceManager.GetString("REFERENCE_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Reference image acquisition pending ... ähnelt.
        /// </summary>
        public static string REFERENCE_IMAGE_ACQUISITION_PENDING {
            get {
                return ResourceManager.GetString("REFERENCE_IMAGE_ACQUISITION_PENDING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Registration not bright enough ähnelt.
        /// </summary>
        public static string REGISTRATION_NOT_BRIGHT_ENOUGH {
            get {
                return ResourceManager.GetString("REGISTRATION_NOT_BRIGHT_ENOUGH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Repeat ähnelt.
        /// </summary>
        public static string REPEAT {
            get {
                return ResourceManager.GetString("REPEAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Repeat length ähnelt.
        /// </summary>
        public static string REPEAT_LENGTH {
            get {
                return ResourceManager.GetString("REPEAT_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Repeats on cylinder ähnelt.
        /// </summary>
        public static string REPEATS_ON_CYLINDER {
            get {
                return ResourceManager.GetString("REPEATS_ON_CYLINDER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Number of repeats to skip after resuming ähnelt.
        /// </summary>
        public static string REPEATSTOSKIPAFTERESUME {
            get {
                return ResourceManager.GetString("REPEATSTOSKIPAFTERESUME", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Report %%%job_name%%% could not be deleted completely. ähnelt.
        /// </summary>
        public static string REPORT_DELETE_FAILED {
            get {
                // The text reuses the %%%job_name%%% token even though it names a report.
                return ResourceManager.GetString("REPORT_DELETE_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Restart TubeScan ähnelt.
        /// </summary>
        public static string RESTART_TUBESCAN {
            get {
                return ResourceManager.GetString("RESTART_TUBESCAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Colors used in result string ähnelt.
        /// </summary>
        public static string RESULT_STRING_COLOR {
            get {
                return ResourceManager.GetString("RESULT_STRING_COLOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Mother roll ähnelt.
        /// </summary>
        public static string ROLL {
            get {
                // The key is ROLL but the text reads "Mother roll".
                return ResourceManager.GetString("ROLL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Do you want to delete the following roll from the current queue? ähnelt.
        /// </summary>
        public static string ROLL_DELETE_FROM_QUEUE {
            get {
                return ResourceManager.GetString("ROLL_DELETE_FROM_QUEUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Rolls can only be reset in state scan or waiting. ähnelt.
        /// </summary>
        public static string ROLL_RESET_FORBIDDEN {
            get {
                // The text names the states "scan" and "waiting". ROLL_STATE_PRODUCTION shows as
                // "Scan", and no ROLL_STATE_* text reads "waiting".
                return ResourceManager.GetString("ROLL_RESET_FORBIDDEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Re-synchronized ähnelt.
        /// </summary>
        public static string ROLL_RESYNC {
            get {
                return ResourceManager.GetString("ROLL_RESYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Archived ähnelt.
        /// </summary>
        public static string ROLL_STATE_ARCHIVED {
            get {
                return ResourceManager.GetString("ROLL_STATE_ARCHIVED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Backed up ähnelt.
        /// </summary>
        public static string ROLL_STATE_BACKEDUP {
            get {
                return ResourceManager.GetString("ROLL_STATE_BACKEDUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Deleted ähnelt.
        /// </summary>
        public static string ROLL_STATE_DELETED {
            get {
                return ResourceManager.GetString("ROLL_STATE_DELETED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Finished ähnelt.
        /// </summary>
        public static string ROLL_STATE_FINISHED {
            get {
                return ResourceManager.GetString("ROLL_STATE_FINISHED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die None ähnelt.
        /// </summary>
        public static string ROLL_STATE_NONE {
            get {
                return ResourceManager.GetString("ROLL_STATE_NONE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Pending ähnelt.
        /// </summary>
        public static string ROLL_STATE_PENDING {
            get {
                return ResourceManager.GetString("ROLL_STATE_PENDING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Scan ähnelt.
        /// </summary>
        public static string ROLL_STATE_PRODUCTION {
            get {
                // The key says PRODUCTION but the text shows "Scan".
                return ResourceManager.GetString("ROLL_STATE_PRODUCTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Sealed ähnelt.
        /// </summary>
        public static string ROLL_STATE_SEALED {
            get {
                return ResourceManager.GetString("ROLL_STATE_SEALED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Skipped ähnelt.
        /// </summary>
        public static string ROLL_STATE_SKIPPED {
            get {
                return ResourceManager.GetString("ROLL_STATE_SKIPPED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Untitled ähnelt.
        /// </summary>
        public static string ROLL_UNTITLED {
            get {
                return ResourceManager.GetString("ROLL_UNTITLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Please enter the new name of the mother roll first. ähnelt.
        /// </summary>
        public static string ROLL_WARN_ENTER_NAME_FIRST {
            get {
                return ResourceManager.GetString("ROLL_WARN_ENTER_NAME_FIRST", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Please enter a valid title first. Mother roll title cannot be equal to &apos;untitled&apos; ähnelt.
        /// </summary>
        public static string ROLL_WARN_UNTITLED {
            get {
                // The quoted word must match the text that ROLL_UNTITLED returns for the same
                // culture, or the warning contradicts what the user sees.
                return ResourceManager.GetString("ROLL_WARN_UNTITLED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Rotation ähnelt.
        /// </summary>
        public static string ROTATION {
            get {
                return ResourceManager.GetString("ROTATION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Please save your job before changing the scan mode! ähnelt.
        /// </summary>
        public static string SAVE_BEFORE_SCAN_MODE {
            get {
                return ResourceManager.GetString("SAVE_BEFORE_SCAN_MODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Save job ähnelt.
        /// </summary>
        public static string SAVE_JOB {
            get {
                return ResourceManager.GetString("SAVE_JOB", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Saving... ähnelt.
        /// </summary>
        public static string SAVING {
            get {
                return ResourceManager.GetString("SAVING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Warning: incompatible settings or inspection parameters. Not saved! ähnelt.
        /// </summary>
        public static string SETTINGS_CURRENT_INCOMPATIBLE {
            get {
                return ResourceManager.GetString("SETTINGS_CURRENT_INCOMPATIBLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Warning: incompatible settings or inspection parameters ähnelt.
        /// </summary>
        public static string SETTINGS_LOADED_INCOMPATIBLE {
            get {
                return ResourceManager.GetString("SETTINGS_LOADED_INCOMPATIBLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Settings have been backed up to %%%path%%%. ähnelt.
        /// </summary>
        public static string SETTINGS_UPDATE_BACKUP {
            get {
                // The %%%path%%% token must be replaced by the caller.
                return ResourceManager.GetString("SETTINGS_UPDATE_BACKUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Settings have been corrupted. ähnelt.
        /// </summary>
        public static string SETTINGS_UPDATE_CORRUPTED {
            get {
                return ResourceManager.GetString("SETTINGS_UPDATE_CORRUPTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Updating the settings has failed. ähnelt.
        /// </summary>
        public static string SETTINGS_UPDATE_FAILED {
            get {
                return ResourceManager.GetString("SETTINGS_UPDATE_FAILED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Settings have been updated successfully. ähnelt.
        /// </summary>
        public static string SETTINGS_UPDATE_SUCCESS {
            get {
                return ResourceManager.GetString("SETTINGS_UPDATE_SUCCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Settings update from version %%%versionFrom%%% to %%%versionTo%%%. ähnelt.
        /// </summary>
        public static string SETTINGS_UPDATE_VERSION {
            get {
                // This text contains the tokens %%%versionFrom%%% and %%%versionTo%%%. They are
                // case-sensitive and must be replaced by the caller.
                return ResourceManager.GetString("SETTINGS_UPDATE_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Critical ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS_CRITICAL {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS_CRITICAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Major ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS_MAJOR {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS_MAJOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Minor ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS_MINOR {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS_MINOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die QLINK ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS_QLINK {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS_QLINK", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Written to file ähnelt.
        /// </summary>
        public static string SHARED_INSPECTION_FLAGS_WRITTEN {
            get {
                return ResourceManager.GetString("SHARED_INSPECTION_FLAGS_WRITTEN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Show angle ähnelt.
        /// </summary>
        public static string SHOW_ANGLE {
            get {
                return ResourceManager.GetString("SHOW_ANGLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Show detection result ähnelt.
        /// </summary>
        public static string SHOW_DETECTION_RESULT {
            get {
                return ResourceManager.GetString("SHOW_DETECTION_RESULT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Show processing time ähnelt.
        /// </summary>
        public static string SHOW_PROCESSING_TIME {
            get {
                return ResourceManager.GetString("SHOW_PROCESSING_TIME", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Signal Output ähnelt.
        /// </summary>
        public static string SIGNAL_OUTPUT {
            get {
                return ResourceManager.GetString("SIGNAL_OUTPUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Single image ähnelt.
        /// </summary>
        public static string SINGLE_IMAGE {
            get {
                return ResourceManager.GetString("SINGLE_IMAGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Snapshot recording error! ähnelt.
        /// </summary>
        public static string SNAPSHOT_RECORDING_ERROR {
            get {
                return ResourceManager.GetString("SNAPSHOT_RECORDING_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine speed (ft/min) ähnelt.
        /// </summary>
        public static string SPEED_FT_MIN {
            get {
                // This and SPEED_M_MIN carry their unit inside the text, so the caller chooses the
                // key to match the unit system.
                return ResourceManager.GetString("SPEED_FT_MIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine speed (m/min) ähnelt.
        /// </summary>
        public static string SPEED_M_MIN {
            get {
                return ResourceManager.GetString("SPEED_M_MIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Stall detection error ähnelt.
        /// </summary>
        public static string STALL_DETECTION_ERROR {
            get {
                return ResourceManager.GetString("STALL_DETECTION_ERROR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Step size (mm) ähnelt.
        /// </summary>
        public static string STEP_SIZE {
            get {
                return ResourceManager.GetString("STEP_SIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Caution. Stripe height too large. ähnelt.
        /// </summary>
        public static string STRIPE_HEIGHT_TOO_LARGE {
            get {
                return ResourceManager.GetString("STRIPE_HEIGHT_TOO_LARGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die System running but Q-Link offline ähnelt.
        /// </summary>
        public static string SYSTEM_RUNNING_NO_SYNC {
            get {
                return ResourceManager.GetString("SYSTEM_RUNNING_NO_SYNC", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die System running ähnelt.
        /// </summary>
        public static string SYSTEM_RUNNING_SYNC_OK {
            get {
                return ResourceManager.GetString("SYSTEM_RUNNING_SYNC_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die System stopped ähnelt.
        /// </summary>
        public static string SYSTEM_STOPPED {
            get {
                return ResourceManager.GetString("SYSTEM_STOPPED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Take the reference image first ähnelt.
        /// </summary>
        public static string TAKE_REFERENCE_IMAGE_FIRST {
            get {
                return ResourceManager.GetString("TAKE_REFERENCE_IMAGE_FIRST", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Target distance too long! ähnelt.
        /// </summary>
        public static string TARGETDISTANCE_TOO_LONG {
            get {
                return ResourceManager.GetString("TARGETDISTANCE_TOO_LONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die System time invalid! ähnelt.
        /// </summary>
        public static string THE_SYSTEM_TIME_IS_INVALID {
            get {
                return ResourceManager.GetString("THE_SYSTEM_TIME_IS_INVALID", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Threshold ähnelt.
        /// </summary>
        public static string THRESHOLD {
            get {
                return ResourceManager.GetString("THRESHOLD", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Tilted ähnelt.
        /// </summary>
        public static string TILTED {
            get {
                return ResourceManager.GetString("TILTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine too fast for averaging. ähnelt.
        /// </summary>
        public static string TOO_FAST_FOR_AVERAGING {
            get {
                return ResourceManager.GetString("TOO_FAST_FOR_AVERAGING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine too slow for inspection! ähnelt.
        /// </summary>
        public static string TOO_SLOW_FOR_INSPECTION {
            get {
                return ResourceManager.GetString("TOO_SLOW_FOR_INSPECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Top detection ähnelt.
        /// </summary>
        public static string TOP_DETECTION {
            get {
                return ResourceManager.GetString("TOP_DETECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Labels total ähnelt.
        /// </summary>
        public static string TOTAL_LABELS {
            get {
                return ResourceManager.GetString("TOTAL_LABELS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Length total ähnelt.
        /// </summary>
        public static string TOTAL_LENGTH {
            get {
                return ResourceManager.GetString("TOTAL_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Repeats total ähnelt.
        /// </summary>
        public static string TOTAL_REPEATS {
            get {
                return ResourceManager.GetString("TOTAL_REPEATS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Cannot check settings while traverse calibration is in progress! ähnelt.
        /// </summary>
        public static string TRAVERSE_CALIBRATION_IN_PROGRESS {
            get {
                return ResourceManager.GetString("TRAVERSE_CALIBRATION_IN_PROGRESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Traverse calibration ähnelt.
        /// </summary>
        public static string TRAVERSE_CALIBRATION_TITLE {
            get {
                return ResourceManager.GetString("TRAVERSE_CALIBRATION_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Trim knife ähnelt.
        /// </summary>
        public static string TRIM_KNIFE {
            get {
                return ResourceManager.GetString("TRIM_KNIFE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unable to load vdp database! ähnelt.
        /// </summary>
        public static string UNABLE_TO_LOAD_VDP_DATABASE {
            get {
                return ResourceManager.GetString("UNABLE_TO_LOAD_VDP_DATABASE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unable to save VDP database! ähnelt.
        /// </summary>
        public static string UNABLE_TO_SAVE_VDP_DATABASE {
            get {
                return ResourceManager.GetString("UNABLE_TO_SAVE_VDP_DATABASE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Machine stopped: Unkown trim knife off ähnelt.
        /// </summary>
        public static string UNKNOWN_TRIM_KNIFE_OFF {
            get {
                // The text contains the spelling "Unkown" as stored.
                return ResourceManager.GetString("UNKNOWN_TRIM_KNIFE_OFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Floppy disk drive ähnelt.
        /// </summary>
        public static string USB_FDD {
            get {
                // The key says USB_FDD and the text reads "Floppy disk drive".
                return ResourceManager.GetString("USB_FDD", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Hard disk drive ähnelt.
        /// </summary>
        public static string USB_HDD {
            get {
                return ResourceManager.GetString("USB_HDD", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Unknown ähnelt.
        /// </summary>
        public static string USB_UNKNOWNTYPE {
            get {
                return ResourceManager.GetString("USB_UNKNOWNTYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Vertical ähnelt.
        /// </summary>
        public static string VERTICAL {
            get {
                return ResourceManager.GetString("VERTICAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Flags ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Color ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_COLOR {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_COLOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Large defect ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_LARGE {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_LARGE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Matrix ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_MATRIX {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_MATRIX", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Medium defect ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_MEDIUM {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_MEDIUM", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Primary ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_PRIMARY {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_PRIMARY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Recurring ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_RECURRING {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_RECURRING", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Registration ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_REGISTER {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_REGISTER", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Secondary ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_SECONDARY {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_SECONDARY", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Small defect ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_SMALL {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_SMALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Splash ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_SPLASH {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_SPLASH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Streak ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_STREAK {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_STREAK", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Structure ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_STRUCTURE {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_STRUCTURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Text ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_TEXT {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_TEXT", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Texture ähnelt.
        /// </summary>
        public static string VISUAL_INSPECTION_FLAGS_TEXTURE {
            get {
                return ResourceManager.GetString("VISUAL_INSPECTION_FLAGS_TEXTURE", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Web detection ähnelt.
        /// </summary>
        public static string WEB_DETECTION {
            get {
                return ResourceManager.GetString("WEB_DETECTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Width ähnelt.
        /// </summary>
        public static string WIDTH {
            get {
                return ResourceManager.GetString("WIDTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Sucht eine lokalisierte Zeichenfolge, die Error! More than one camera found ähnelt.
        /// </summary>
        public static string WRONG_NUMBER_OF_CAMERAS {
            get {
                // The key says WRONG_NUMBER but the text speaks only of more than one camera. It
                // does not cover the case where no camera is found.
                return ResourceManager.GetString("WRONG_NUMBER_OF_CAMERAS", resourceCulture);
            }
        }
    }
}
