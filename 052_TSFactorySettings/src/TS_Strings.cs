/*
 * Holds the fixed file paths, folder names, list texts and version strings of the tool as public
 * static fields, read through the type name without any instance. Most paths are literal absolute
 * locations. A few are built once at type initialization from the working directory, the user's
 * roaming application-data folder or Directories.PathProg, and do not change after that. The
 * arrays are plain text tables, and the ones declared with a size must keep that size equal to
 * their element count.
 */
using AuxiliaryFunctions.IO;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Windows;

namespace TS_Factory_Settings
{
    /// <summary>
    /// There is no instance state, since every member is static, and the empty constructor only
    /// lets an instance be created that adds nothing.
    /// </summary>
    internal class TS_Strings
    {
        /// <summary>
        /// Static initializers run once, on first use of the type, so this captures the working
        /// directory at that moment, and a later change of Environment.CurrentDirectory does not
        /// update it. The @ before Environment only marks a verbatim identifier and has no effect
        /// here.
        /// </summary>
        public static string XML_Strings = @Environment.CurrentDirectory + "\\ts_strings.txt";

        /// <summary>
        /// Built from Directories.PathProg when the type initializes, e.g. if PathProg were C:\Apps
        /// the value is C:\Apps\TubeScan\TubeScan.exe.
        /// </summary>
        public static string TS_EXE = Directories.PathProg + @"\TubeScan\TubeScan.exe";

        public TS_Strings()
        {
        }

        /// <summary>
        /// The settings files below share the C:\RENLATIXConfig folder, which FoldersToCleanup also
        /// lists.
        /// </summary>
        public static string INIT_File = @"C:\RENLATIXConfig\init.xml";

        public static string SystemSettings_File = @"C:\RENLATIXConfig\SystemSettings.xml";

        public static string HardwareSettings_File = @"C:\RENLATIXConfig\HardwareSettings.xml";

        public static string FPGA_File1 = @"C:\RENLATIXConfig\Core_HardwareSettings.xml";


        public static string DistortionOffsetSettingsXML = @"C:\RENLATIXConfig\DistortionOffsetSettings.xml";

        /// <summary>
        /// Installer folders sit under C:\RENLATIXInstalls, apart from the configuration folder;
        /// DELL_TOOL_Folder and TeamViewerEXE use the same root.
        /// </summary>
        public static string FPGAFolder = @"C:\RENLATIXInstalls\Third Party Software\Altera";

        /// <summary>
        /// Every backslash is written as four characters in a regular string, so the value holds
        /// doubled separators such as C:\\RENLATIXConfig\\ rather than the single ones used by the
        /// other paths.
        /// </summary>
        public static string ScanModeInspectionSettings =
            "" + "C:\\\\" + "RENLATIXConfig\\\\" + "ScanModeInspectionSettings.xml";

        /// <summary>
        /// Static fields initialize in textual order, so HardwareSettings_File is already set here.
        /// Its value is copied once, so reassigning HardwareSettings_File later leaves FPGA_File2
        /// unchanged.
        /// </summary>
        public static string FPGA_File2 = HardwareSettings_File;

        /// <summary>
        /// These are fixed absolute paths to third-party files at default install locations. None
        /// is built from environment variables, so an install in another folder or on another drive
        /// is not reached through them.
        /// </summary>
        public static string PathIDSEXE = @"C:\Program Files\IDS\uEye\USB driver package\drivers\uEye_usb_64.sys";

        public static string APC =
            @"C:\Program Files (x86)\APC\PowerChute Business Edition\agent\pbeagent.exe";

        public static string NVIDIA = @"C:\Windows\System32\nvapi64.dll";

        /// <summary>
        /// Both extensions include the leading dot, the same form Path.GetExtension returns.
        /// </summary>
        public static string LicenseFileType1 = ".lic";

        public static string LicenseFileType2 = ".li1";

        public static string MatrixVision_Exe =
            @"C:\Program Files\MATRIX VISION\mvIMPACT Acquire\bin\x64\wxPropView.exe";

        public static string DELL_TOOL_Folder = @"C:\RENLATIXInstalls\Third Party Software\DELL";

        public static string TeamViewerEXE = @"C:\RENLATIXInstalls\Teamviewer\TubeScanQS.exe";

        /// <summary>
        /// Both TeamViewer log paths are rooted in the current user's roaming application-data
        /// folder, resolved once at type initialization, and differ only in the file name.
        /// </summary>
        public static string TeamViewerLogFile =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
            @"\TeamViewer\TeamViewer12_Logfile.log";

        public static string TeamViewer15LogFile =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
            @"\TeamViewer\TeamViewer15_Logfile.log";

        public static string[] CamResolution = new string[3]
        {
            "2056,1088 (2.2Mpx)",
            "1024, 544 (0.553Mpx)",
            "2056,544 (1.2Mpx)"
        };

        /// <summary>
        /// TubeScanTypes holds short codes and TubeScanType the matching display labels at the same
        /// positions, e.g. index 0 is CM and Coin and index 10 is APP_CNC in both. Reordering one
        /// list without the other breaks that alignment.
        /// </summary>
        public static string[] TubeScanTypes = new string[11]
        {
            "CM", "MA", "TE_LT1", "TE_LT2", "TE_GT", "TB_LL", "TB_IL1", "TB_IL2", "TB_Multi",
            "TB_Multi_Cluster", "APP_CNC"
        };

        /// <summary>
        /// Labels contain the XML character reference &amp;#x22;, a double quote used as an inch
        /// sign. The plain string holds those six characters literally, and only an XML reader
        /// turns them into the quote.
        /// </summary>
        public static string[] TubeScanType = new string[11]
        {
            "Coin", "Matrix", "Tube End Less than .687&#x22;", "Tube End Greater than .687&#x22;",
            "Tube End All", "Tube Body OD Less Than 1.5&#x22;", "Tube Body (Single Insp) 2.0&#x22;",
            "Tube Body (Double Insp) 2.0&#x22;", "Tube Multi Insp", "Tube Multi Insp Cluster", "APP_CNC"
        };

        /// <summary>
        /// Seventeen widths run from 0.80 to 4.50 in the same &amp;#x22; form. The steps are
        /// uneven: 0.20 up to 1.20, then 0.05 to 1.25, and 0.25 after that.
        /// </summary>
        public static string[] TubeScanWidth = new string[17]
        {
            "0.80&#x22;", "1.00&#x22;", "1.20&#x22;", "1.25&#x22;", "1.50&#x22;", "1.75&#x22;", "2.00&#x22;",
            "2.25&#x22;", "2.50&#x22;", "2.75&#x22;", "3.00&#x22;", "3.25&#x22;", "3.50&#x22;", "3.75&#x22;",
            "4.00&#x22;", "4.25&#x22;", "4.50&#x22;"
        };

        /// <summary>
        /// These are the two unit suffixes: the inch mark as the same XML character reference, and
        /// mm.
        /// </summary>
        public static string[] TubeScanExtention = new string[2] { "&#x22;", "mm" };

        public static string[] CamLenses = new string[5] { "Diopter 0", "Diopter 1", "Diopter 2", "Diopter 3", "Diopter 4" };

        /// <summary>
        /// These are the two root folders: the log folder and the configuration folder that holds
        /// the settings files above.
        /// </summary>
        public static string[] FoldersToCleanup = new string[2] { @"C:\RENLATIXLogs", @"C:\RENLATIXConfig" };

        /// <summary>
        /// The array is declared with an explicit size, so C# requires exactly that many
        /// initializer elements, and adding or removing an entry without changing 77 stops
        /// compilation. The same rule holds for Components and the other sized arrays. The run from
        /// EVContrastCompensation to BestFit ODBF RC Parameters matches the first entries of
        /// Components, except that Diameter Calc Verification here is DiameterCalcVerificationR2
        /// there.
        /// </summary>
        public static string[] Licenses = new string[77]
        {
            "Video Manager and RENLATIX_DMA.dll & A7A_CoreDriver",
            "FastCut",
            "ImageViewer",
            "DFMService",
            "OSCommService",
            "TubeScanService",
            "IDS.exe",
            "SpeedService",
            "2D Measurements",
            "Vision Algorithms",
            "UCD",
            "UPC",
            "Remote Support Software",
            "National Instruments DAQ Drivers",
            "LABVIEW",
            "ExpertisePackageFPGA",
            "CameraInformationTool",
            "MatrixVisionTool",
            "APC UPS Agent",
            "DELL Dynamic Tools",
            "MISC",
            "Database Backups Via Redgate tool",
            "InspectionResult",
            "= ADT",
            "NASFileTransferService",
            "QLink Cloud Upload Service",
            "ADTIntervention",
            "platformRuntime - XGBoost algorothm",
            "SeparatedFlight",
            "CentipedeBoard - nCounter2",
            "USB Dongle",
            "Q_Interfaces",
            "QPC.exe",
            "Task Bar App",
            "DatabaseAccessService",
            "BrilatoX Default Supervisor",
            "BrilatoX File Transfer Service",
            "BrilatoX Operator Interface",
            "Software TubeContracts.dll Version within PreProdReady.txt file",
            "Shift chart machine codes Dev list for CIT and CRM",
            "Shift chart collection start shift",
            "Spatial Model deployement",
            "ADT Loss rate check file",
            "Root pass thresholds",
            "Insp results check for fairness constraint sheet",
            "Back2back angle and RC threshold check for all channels",
            "GPU Timing Improvements",
            "TubeCoreService",
            "RadarServer",
            "ProdServerService",
            "PCDMISInterface",
            "BugDetectionService",
            "End View Contrast",
            "EVContrastCompensation",
            "TubeCore",
            "ADT related parameters- 1.0.20",
            "ADT related parameters- 1.0.21",
            "ShiftChartColln",
            "S3 Minimal Filter",
            "S4 Minimal Filter",
            "NormalizedRCLimits",
            "RENLATIXWaveAlign",
            "Siemens Platform Computer IT Security Requirements",
            "Siemens Remote PC BackUp",
            "Siemens Windows 10 Patching Requirements",
            "Siemens Platform computer Physical Security Requirements",
            "ProductTypeReporting",
            "Diameter Calc Verification",
            "New 4K July 2020 Board Ingestion",
            "OD Measurement Verification Reporting",
            "Selective Catching",
            "SWM_Debug_Logger",
            "LTE8Dust",
            "OverheadDisplayPositions",
            "HollowEnd",
            "BestFit ODBF RC Parameters",
            "SR addressing fix",
        };

        /// <summary>
        /// Two entries carry newline escapes, one at the end of DB and Core_NullError Trap and one
        /// inside the ADT related text. An exact string match against them must include the newline
        /// character.
        /// </summary>
        public static string[] Components = new string[68]
        {
            "EVContrastCompensation",
            "TubeCore",
            "ADT related parameters- 1.0.20",
            "ADT related parameters- 1.0.21",
            "ShiftChartColln",
            "S3 Minimal Filter",
            "S4 Minimal Filter",
            "NormalizedRCLimits",
            "RENLATIXWaveAlign",
            "Siemens Platform Computer IT Security Requirements",
            "Siemens Remote PC BackUp",
            "Siemens Windows 10 Patching Requirements",
            "Siemens Platform computer Physical Security Requirements",
            "ProductTypeReporting",
            "DiameterCalcVerificationR2",
            "New 4K July 2020 Board Ingestion",
            "OD Measurement Verification Reporting",
            "Selective Catching",
            "SWM_Debug_Logger",
            "LTE8Dust",
            "OverheadDisplayPositions",
            "HollowEnd",
            "BestFit ODBF RC Parameters",
            "0.31.1 QM",
            "Pre-Prod Readiness Report_3.44.13",
            "ReleaseComponents_3.50.21",
            "TubeContracts_12.1.3",
            "TubeContracts_13.0.68",
            "System Event Improvements",
            "RENLATIX8 EIC version 3.0.1",
            "TubeContracts_13.1.5",
            "DB and Core_NullError Trap\n",
            "EVContCompenDB And Core",
            "ADT related\ndb and Core meta-parameters-3.50.24",
            "TubeScanLiveInfo",
            "Exposure_Time_IDS",
            "TubeContracts_13.1.6",
            "end view exposure",
            "ODBF_Final_Standardization",
            "ExpControlPlugin",
            "RitTempMon_1.2.2",
            "mv_deploy_version_4.0.18",
            "input resolution or geometry defect",
            "PGOffset",
            "NormalizeRCTransform",
            "NCounter1_MicrotubeRemoval",
            "Beta_Multi_Insp_Ph2.02",
            "Bounding_Boxes_ND",
            "Feature_Prims01",
            "Legend Initialization",
            "DataAnalysis_SQL_Statement_Improvements",
            "SeeyondPart2",
            "RENLATIXConfig1.zip",
            "TM_Prod",
            "StarClampRiskDefercon",
            "nCounter Noise Suppressed Program",
            "50Bpf FullWaves",
            "Software_3.52_.100040",
            "CMDBatchFileUpdate",
            "Stability",
            "coreSwitchChanFilter",
            "Software_3.52_.100048",
            "Improved End View Exposure",
            "betterThanYellow",
            "TM Stability Improvements",
            "genericSpatialModels",
            "selective Catching For CM",
            "TubeContracts_13.2.33"
        };

        /// <summary>
        /// Eight values go up in steps of 25.4 from 0.0, so index n holds n × 25.4, e.g. index 3 is
        /// 76.2 and index 7 is 177.8. They are stored as text, not numbers.
        /// </summary>
        public static string[] ExtensionRings = new string[8]
        {
            "0.0",
            "25.4",
            "50.8",
            "76.2",
            "101.6",
            "127.0",
            "152.4",
            "177.8"
        };

        /// <summary>
        /// Versions are kept as text. The first two, 3.52.100048 and 13.2.33, are the same numbers
        /// that appear in the last Software_ and TubeContracts_ entries of Components.
        /// </summary>
        public static string[] TS_LatestVersion = new string[14]
        {
            "3.52.100048",
            "13.2.33",
            "15.2.30",
            "5.2.15",
            "9.2.15",
            "7.2.18",
            "1.0.0",
            "1.2.0. ",
            "11.2.20",
            "0.2.3",
            "2.2.6",
            "0.2.8",
            "1.0.56",
            "0.0.20"
        };

        public static string[] CamModel = new string[2] { "IDS (3008 CE)", "Matrix Pixelplus CL-400" };
    }
}
