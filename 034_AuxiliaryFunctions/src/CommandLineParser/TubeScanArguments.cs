/*
 * Declares the command-line switches as public string constants, each tagged with a help
 * Description. Some constants are plain names; others are regular-expression patterns whose
 * capture groups carry sub-values. GetDescription looks up help text by reflection. It first
 * matches a field name exactly, and otherwise picks the longest field name that the input starts
 * with. Other code passes these constants as keys to look up parsed arguments, as UseSimArg does
 * with UseSim.
 */
using System.ComponentModel;
using System.Reflection;

namespace AuxiliaryFunctions.CommandLineParser
{
    public static class TubeScanArguments
    {
        #region Debug
        /// <summary>
        /// The constants here are a mix of nameof values, which equal their field names, and
        /// lowercase literals such as configpath and path, whose text differs from the field name
        /// that GetDescription searches by.
        /// </summary>
        [Description("Includes the traversing camera in simulation mode.")]
        public const string TcGuiSimulation = nameof(TcGuiSimulation);
        [Description("Allows usage of real traversing camera in stripe camera simulation mode.")]
        public const string ForceUseRealTraversingCameraDuringSimulation = nameof(ForceUseRealTraversingCameraDuringSimulation);
        [Description("Use given config directory. The subargument is the config path to use.")]
        public const string ConfigPath = "configpath";
        [Description("Defines a new base path for TubeScan folders other than 'C:\\'.")]
        public const string Path = "path";
        /// <summary>
        /// This is a pattern, not a plain name. It matches a lowercase usesim, then a non-blank
        /// token and two digit runs, all separated by any number of spaces. That gives three
        /// capture groups, and the two digit groups may be empty because \d* also matches nothing.
        /// </summary>
        [Description("Start TubeScan as simulator with film. <film_file.raw> <start speed in m/min> <film width in pixel>")]
        public const string UseSim = "usesim *(\\S+) *(\\d*) *(\\d*)";
        [Description("Allows to specify another license code number in simulation, different from the cpu id.")]
        public const string SimSer = "simser";
        [Description("Start as QLink Rewinder.")]
        public const string QLinkRewinder = nameof(QLinkRewinder);
        [Description("Save zone editor debug image files.")]
        public const string SaveZoneEditingDebugImageFiles = nameof(SaveZoneEditingDebugImageFiles);
        [Description("Use the given extension directory. The subargument is the extension path to use.")]
        public const string ExtensionDir = nameof(ExtensionDir);
        /// <summary>
        /// CommandPort and TelnetPort put the port after a colon with no space, so CommandPort:5000
        /// captures 5000.
        /// </summary>
        [Description("Start TubeScan as command server with the given port.")]
        public const string CommandPort = @"CommandPort:(\d+)";
        [Description("Start TubeScan as vt100 telnet server with the given port.")]
        public const string TelnetPort = @"TelnetPort:(\d+)";
        [Description("Repair windows performance counters. (Admin rights required)")]
        public const string FixPerformanceCounters = nameof(FixPerformanceCounters);
        [Description("Install performance counters. (Admin rights required)")]
        public const string InstallPerformanceCounters = nameof(InstallPerformanceCounters);
        [Description("Suppress installation of performance counters")]
        public const string SuppressPerformanceCounters = nameof(SuppressPerformanceCounters);
        [Description("Show topmost windows in debug mode also as topmost.")]
        public const string Topmost = nameof(Topmost);
        [Description("Avoid to minimize rollmap, defect quue and feature result windows.")]
        public const string NoAutoHide = nameof(NoAutoHide);
        [Description("Act, as if system was calibrated, but using uncalibrated image data, e.g. for pdf validation.")]
        public const string NoDistortion = nameof(NoDistortion);
        [Description("Start without splash screen")]
        public const string NoSplash = nameof(NoSplash);
        [Description("Used internally to reload TubeScan with different configuration.")]
        public const string SuppressSingleInstanceCheck = nameof(SuppressSingleInstanceCheck);
        [Description("Create SettingsOverview.xml in RENLATIXConfig directory.")]
        public const string WriteSettingsCSV = nameof(WriteSettingsCSV);
        /// <summary>
        /// These three editor switches use literal texts that differ from their field names.
        /// </summary>
        [Description("Starts the QLink editor in the background.")]
        public const string QLinkEditorStartInvisible = "StartInvisible";
        [Description("Starts the QLink editor in full screen.")]
        public const string QLinkEditorStartFullScreen = "StartFullScreen";
        [Description("Use metric unit of length in QLink editor.")]
        public const string QLinkEditorMetric = "Metric";
        /// <summary>
        /// NoMIL captures everything after the colon as one group, so a path containing spaces or
        /// further colons stays whole.
        /// </summary>
        [Description("Load given CSV (; separated) as barcode/ocr results)")]
        public const string NoMIL = "NoMIL:(.+)";
        [Description("Log invokes into UI thread")]
        public const string LogUIInvokes = nameof(LogUIInvokes);
        #endregion        
        [Description("Show command line help and quit.")]
        public const string Help = nameof(Help);
        [Description("Print version info and quit")]
        public const string Version = nameof(Version);
        [Description("Updates settings without user interaction")]
        public const string QuietUpdate = nameof(QuietUpdate);

        #region License Management

        [Description("Overwrite given key file with new keys")]
        public const string CreateKeys = nameof(CreateKeys);
        [Description("Migrate old license form OldLicenseDir using the given LicenseIDs, the given (private) KeyFile and the LicenseFile")]
        public const string MigrateLicense = nameof(MigrateLicense);
        [Description("Create or update given license file")]
        public const string CreateLicense = nameof(CreateLicense);
        [Description("Lists either all available licenses or with given license file the ones currently licensed")]
        public const string ListLicenses = nameof(ListLicenses);

        [Description("Directory to read old license files from")]
        public const string OldLicenseDir = nameof(OldLicenseDir);
        [Description("Comma separated list of camera serialnumbers or CpuIDs to use as license id")]
        public const string LicenseIDs = nameof(LicenseIDs);
        [Description("Key file to use")]
        public const string KeyFile = nameof(KeyFile);
        [Description("License file to use")]
        public const string LicenseFile = nameof(LicenseFile);

        [Description("Customer to create license for")]
        public const string Customer = nameof(Customer);
        [Description("TubeScan version used during production to create license for")]
        public const string ProductionVersion = nameof(ProductionVersion);
        [Description("Project to create license for")]
        public const string Project = nameof(Project);
        [Description("System serialnumber to create license for")]
        public const string SerialNumber = nameof(SerialNumber);
        [Description("Comma separated list of licenses to be removed: RemoveLicenses <License>,<License>,...")]
        public const string RemoveLicenses = nameof(RemoveLicenses);
        [Description("Comma separated list of unlimited licenses to be added: AddLicenses <License>,<License>,...")]
        public const string AddLicenses = nameof(AddLicenses);
        /// <summary>
        /// AddLimitedLicense captures the license token, a one- or two-digit day, a one- or
        /// two-digit month and a four-digit year as separate groups. The digits are not
        /// range-checked by the pattern, so a month of 13 still matches.
        /// </summary>
        [Description("Add license valid until dd.mm.yyyy: AddLimitedLicense <License> <date>")]
        public const string AddLimitedLicense = @"AddLimitedLicense\s+(\S+)\s+(\d{1,2})\.(\d{1,2})\.(\d\d\d\d)";
        [Description("Issuer of Licenes")]
        public const string Issuer = nameof(Issuer);
        /// <summary>
        /// ProlongationLimit needs at least one whitespace character before the day count, which
        /// may contain digits only.
        /// </summary>
        [Description("Limited Licenes can only be prolonged up to <days>")]
        public const string ProlongationLimit = @"ProlongationLimit\s+(\d+)";

        #endregion

        /// <summary>
        /// Returns a field name and its Description for a switch given by field name, not by
        /// constant value. An exact field-name match wins; otherwise the longest field name that is
        /// a prefix of name is used, so KeyFile2 resolves to KeyFile. When nothing matches, the
        /// result is an empty pair. name must not be null, because the prefix pass calls StartsWith
        /// on it.
        /// </summary>
        internal static (string Name, string Description) GetDescription(string name)
        {
            // GetFields with no flags returns the public static constants of this class. The ==
            // comparison is ordinal and case-sensitive, so help does not match Help.
            foreach (var temp in typeof(TubeScanArguments).GetFields())
            {
                if(temp.Name == name)
                {
                    var tempAttribute = temp.GetCustomAttribute<DescriptionAttribute>();
                    if (tempAttribute != null)
                        return (name, tempAttribute.Description);
                    // An exact match that has no Description ends the search with an empty pair
                    // instead of falling back to a prefix match.
                    return (string.Empty,string.Empty);
                }
            }

            // longestMatch stays 0 when no field name is a prefix of name, and the check after the
            // loop uses that as the not-found marker.
            int longestMatch = 0;
            string longestName = string.Empty;
            foreach (var temp in typeof(TubeScanArguments).GetFields())
            {
                // The strict greater-than keeps the first field found among prefixes of equal
                // length. StartsWith(string) compares using the current culture and stays
                // case-sensitive.
                if (name.StartsWith(temp.Name) && temp.Name.Length > longestMatch)
                {
                    longestMatch = temp.Name.Length;
                    longestName = temp.Name;
                }
            }
            if (longestMatch > 0)
            {
                // GetField with the stored name returns the field chosen in the loop; if it has no
                // Description, execution falls through to the empty pair.
                var tempAttribute = typeof(TubeScanArguments).GetField(longestName).GetCustomAttribute<DescriptionAttribute>();
                if(tempAttribute != null)
                    return (longestName,tempAttribute.Description);
            }

            return (string.Empty, string.Empty);
        }

    }
}
