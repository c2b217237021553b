/*
 * Collects temperature statistics and writes a text calibration report. Temperature keeps a static
 * map from source name to Averager. Its static constructor looks up the WMI thermal-zone class on
 * Windows, fetches the factory service and seeds the two camera entries. Each UpdateTemperatures
 * call then adds one reading per source. TS_CalibrationReport.CreateReport stores the caller's
 * section dictionaries and strings in fields. strReport renders them as '#'-framed sections
 * through AreaName and strInfo, and the result overwrites the file at the given path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Management;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using System.Windows.Forms;

namespace TS_Factory_Settings
{
    public class Temperature
    {
        /// <summary>
        /// Null except on Windows NT platforms, where the static constructor creates it;
        /// UpdateTemperatures uses that null to skip the WMI part.
        /// </summary>
        static ManagementClass s_ManagementClass;
        static IFactoryService s_FactoryService;
        public Averager Averager { get; } = new Averager();
        const string NamespacePath = @"\\.\ROOT\cimv2";
        const string ClassName = @"Win32_PerfFormattedData_Counters_ThermalZoneInformation";
        /// <summary>
        /// The two camera keys must exist before UpdateTemperatures runs, because it reads them
        /// through the indexer, which throws on a missing key; Reset and the static constructor
        /// make sure they do.
        /// </summary>
        public static Dictionary<string, Averager> Temperatures { get; set; } = new Dictionary<string, Averager>();


        public static void UpdateTemperatures()
        {
            // The factory value is divided by 10, so a raw 253 becomes 25.3. A reading of exactly
            // 0 is not averaged: it replaces the entry with a fresh Averager and discards the
            // statistics gathered so far.
            double ioTemperature = s_FactoryService[FactoryData.BoardTemp] / 10.0;
            if (ioTemperature != 0)
                Temperatures["CameraBoard"].Add(ioTemperature);
            else
                Temperatures["CameraBoard"] = new Averager();

            // Same rule as the board reading: nonzero values are accumulated, and zero starts the
            // entry over.
            double cameraTemperature = s_FactoryService[FactoryData.SensorTemp] / 10.0;
            if (cameraTemperature != 0)
                Temperatures["CameraSensor"].Add(cameraTemperature);
            else
                Temperatures["CameraSensor"] = new Averager();

            // Each thermal zone reported by WMI gets its own entry, created on first sight. WMI
            // exists only on Windows; elsewhere there are no thermal zones.
            if (s_ManagementClass == null)
                return;
            ManagementObjectCollection getInstances = s_ManagementClass.GetInstances();
            foreach (ManagementObject item in getInstances)
            {
                string name = item["Name"].ToString();
                if (!Temperatures.TryGetValue(name, out Averager averager))
                {
                    averager = new Averager();
                    Temperatures[name] = averager;
                }
                double CelciusTemperature = Convert.ToDouble(item["HighPrecisionTemperature"].ToString());
                // HighPrecisionTemperature is in tenths of kelvin; subtracting 2732 and dividing
                // by 10 gives Celsius, so 3032 becomes (3032 - 2732) / 10 = 30.0.
                CelciusTemperature = (CelciusTemperature - 2732) / 10;
                averager.Add(CelciusTemperature);
            }
        }
        /// <summary>
        /// Assigns a new map rather than clearing the old one, so a caller still holding the old
        /// dictionary keeps the old entries. Only the two camera keys are recreated; thermal zones
        /// reappear on the next update.
        /// </summary>
        public static void Reset()
        {
            Temperatures = new Dictionary<string, Averager>();
            Temperatures["CameraBoard"] = new Averager();
            Temperatures["CameraSensor"] = new Averager();
        }
        /// <summary>
        /// Runs once before the first use of Temperature, and Reset comes last so the camera keys
        /// exist before any update. The service is cast with as, so a registry entry of another
        /// type leaves s_FactoryService null.
        /// </summary>
        static Temperature()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                s_ManagementClass = new ManagementClass($@"{NamespacePath}:{ClassName}");
            s_FactoryService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Factory] as IFactoryService;
            Reset();
        }
    }

    /// <summary>
    /// Fields carry the data from CreateReport to strReport, and the whole report is built as one
    /// string before a single file write.
    /// </summary>
    public class TS_CalibrationReport
    {
        public void CreateReport(  Dictionary<string, string> DProjectMainInformation,  Dictionary<string, string> DHardwareInformation, Dictionary<string, string> DSoftwareInformation,   Dictionary<string, string> DLicenses, Dictionary<string, string> DFinalCheck, Dictionary<string, string> DGlobalOffsets,    Dictionary<string, string> DEncoderOffsets,
                                       Dictionary<string, string> DCompFactors,   Dictionary<string, string> DAOI, Dictionary<string, string> DCamInfo1,  Dictionary<string, string> DCamInfo2, Dictionary<string, string> DCamInfo3, string testData, string ProjectComments, string SaveLoc)
        {

            // ClearData empties whatever dictionaries the fields hold at that moment, which after
            // an earlier call are that caller's objects. The assignments below then take the new
            // dictionaries by reference, not as copies.
            ClearData();
            ProjectMainInformation = DProjectMainInformation;
            HardwareInformation = DHardwareInformation;
            SoftwareInformation = DSoftwareInformation;
            Licenses = DLicenses;
            FinalCheck = DFinalCheck;
            GlobalOffsets = DGlobalOffsets;
            EncoderOffsets = DEncoderOffsets;
            CompFactors = DCompFactors;
            AOI = DAOI;
            CamInfo1 = DCamInfo1;
            CamInfo2 = DCamInfo2;
            // CamInfo2 and CamInfo3 may be null; ClearData and strReport both check for that, and
            // strReport then leaves out those camera blocks.
            CamInfo3 = DCamInfo3;
            Comments = ProjectComments;
            TestData = testData;

            string strTempReport = strReport();

            // Overwrites any existing file at SaveLoc; I/O exceptions reach the caller.
            File.WriteAllText(SaveLoc, strTempReport);
        }

        private  Dictionary<string, string> ProjectMainInformation = new Dictionary<string, string>();
        private Dictionary<string, string> HardwareInformation = new Dictionary<string, string>();
        private Dictionary<string, string> SoftwareInformation = new Dictionary<string, string>();
        private Dictionary<string, string> Licenses = new Dictionary<string, string>();
        private Dictionary<string, string> FinalCheck = new Dictionary<string, string>();
        private Dictionary<string, string> GlobalOffsets = new Dictionary<string, string>();
        private Dictionary<string, string> EncoderOffsets = new Dictionary<string, string>();
        private Dictionary<string, string> CompFactors = new Dictionary<string, string>();
        private Dictionary<string, string> AOI = new Dictionary<string, string>();
        private Dictionary<string, string> CamInfo1 = new Dictionary<string, string>();
        private Dictionary<string, string> CamInfo2 = new Dictionary<string, string>();
        private Dictionary<string, string> CamInfo3 = new Dictionary<string, string>();

        private string Comments= "";
        private string TestData = "";
        /// <summary>
        /// Used both as the prefix of every item line and as the border character of the section
        /// banners.
        /// </summary>
        private string SeparationChar = "#";

        /// <summary>
        /// TestData is not reset here, because CreateReport assigns it right after this call.
        /// </summary>
        void ClearData()
        {
            ProjectMainInformation.Clear();
            HardwareInformation.Clear();
            SoftwareInformation.Clear();
            Licenses.Clear();
            FinalCheck.Clear();
            GlobalOffsets.Clear();
            EncoderOffsets.Clear();
            CompFactors.Clear();
            AOI.Clear();
            CamInfo1.Clear();
            CamInfo2?.Clear();
            CamInfo3?.Clear();
            Comments = "";
        }
        /// <summary>
        /// Produces one line per pair, "# key value" plus a newline, in the dictionary's
        /// enumeration order; an empty dictionary yields an empty string. For a pair Serial/123 the
        /// line is "# Serial 123".
        /// </summary>
        string strInfo(Dictionary<string, string> DInfo)
        {
            string strResult = "";
            string strAux = "";
            List<string> ValuesList = new List<string>();

            foreach (var item in DInfo)
            {
                strAux = item.Key + " " + item.Value;
                ValuesList.Add(strAux);
            }

            for (int i = 0; i < ValuesList.Count(); i++)
            {
                strAux = ValuesList[i];
                strResult += SeparationChar + " " + strAux + "\n";
            }
            return strResult;
        }
        /// <summary>
        /// Builds a three-line banner. The first and third lines are 100 separator characters. The
        /// middle line is the separator, a tab and the name, padded with spaces so that a closing
        /// separator lands at string index 94. For "AOI" the middle piece starts at length 6, gets
        /// 88 spaces and then the '#'. Names longer than 91 characters get no padding and no
        /// closing '#'. No trailing newline is added; callers supply it.
        /// </summary>
        string AreaName(string Name)
        {
            string strResult = "";
            string strTemp1 = "";
            string strTemp2 = "";
            int LengthTotal = 100;
            for (int i = 0; i < LengthTotal; i++)
                strTemp1 += SeparationChar;
            strResult += strTemp1;

            strTemp2 = "\n" + SeparationChar + "\t" + Name;
            int Length = strTemp2.Length;
            for (int i = Length; i < (LengthTotal-5); i++)
            {
                if (i == LengthTotal - 6)
                    strTemp2 += SeparationChar;
                else
                    strTemp2 += " ";
            }
            strResult += strTemp2;
            strResult += "\n" + strTemp1;
            return strResult;
        }

        /// <summary>
        /// Sections always appear in this fixed order. An empty dictionary still gets its banner
        /// followed by blank lines. Camera 1 is always listed, while Cameras 2 and 3 appear only
        /// when their dictionaries are non-null. Test Data appears only when it has non-whitespace
        /// content, and the comments section always comes last.
        /// </summary>
        string strReport()
        {
            string strResult = "";

            strResult += AreaName("Project main information");
            strResult += "\n" + strInfo(ProjectMainInformation) + "\n";

            strResult += AreaName("Hardware information");
            strResult += "\n" + strInfo(HardwareInformation) + "\n";

            strResult += AreaName("Software information");
            strResult += "\n" + strInfo(SoftwareInformation) + "\n";

            strResult += AreaName("Licenses");
            strResult += "\n" + strInfo(Licenses) + "\n";

            strResult += AreaName("Final check");
            strResult += "\n" + strInfo(FinalCheck) + "\n";

            strResult += AreaName("Global offsets");
            strResult += "\n" + strInfo(GlobalOffsets) + "\n";

            strResult += AreaName("Encoder offsets");
            strResult += "\n" + strInfo(EncoderOffsets) + "\n";

            strResult += AreaName("Compensation factors");
            strResult += "\n" + strInfo(CompFactors) + "\n";

            strResult += AreaName("AOI");
            strResult += "\n" + strInfo(AOI) + "\n";

            strResult += AreaName("Camera calibration");
            strResult += "\n" + SeparationChar + "[Camera 1]\n" + strInfo(CamInfo1);
            if(CamInfo2!=null)
                strResult += "\n" + SeparationChar + "[Camera 2]\n" + strInfo(CamInfo2);
            if(CamInfo3!=null)
                strResult += "\n" + SeparationChar + "[Camera 3]\n" + strInfo(CamInfo3);

            if (!string.IsNullOrWhiteSpace(TestData))
            {
                strResult += AreaName("Test Data");
                strResult += "\n" + TestData + "\n";
            }

            strResult += "\n\n" + AreaName("Project comments");
            strResult += "\n" + Comments + "\n";

            return strResult;
        }
    }
}
