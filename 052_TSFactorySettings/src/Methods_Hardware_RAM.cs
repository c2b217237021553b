/*
 * Reports RAM through Methods_Hardware.PC_RAM, taking the total size from ComputerInfo and
 * per-module data from the WMI class Win32_PhysicalMemory. GetFullRAMInformation writes one
 * "Key=Value; ..." line per module. GetRamList parses those lines back into short descriptions,
 * and GetRAMManufacturerFromID turns listed codes into names. GetAdvancedRAMInformation runs its
 * own query and appends a module summary to GetTotalRAMSize. Sizes are bytes divided by 1024³ and
 * rounded to whole GB.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace TS_Factory_Settings
{
    public static partial class Methods_Hardware
    {
        public static class PC_RAM
        {
            public static string GetTotalRAMSize()
            {
                string mSize = "-";
                try
                {
                    ComputerInfo CI = new ComputerInfo();
                    // TotalPhysicalMemory is in bytes: 17179869184 gives "16 GB". Any exception
                    // leaves "-".
                    mSize = Convert.ToInt32(Math.Round(Convert.ToDouble(CI.TotalPhysicalMemory) / (1024 * 1024) / 1024)).ToString() + " GB";
                }
                catch { }
                return mSize;
            }
            public static string GetAdvancedRAMInformation()
            {
                string mSize = GetTotalRAMSize();

                string mSpeed = "";
                string mCapacity = "";

                int mCounter_RAM_Modules = 0;

                ConnectionOptions oConn = new ConnectionOptions();               
                oConn.Impersonation = ImpersonationLevel.Impersonate;

                // The scope is connected before the searcher uses it; a failed connection throws
                // to the caller, since nothing here catches it.
                ManagementScope oMs = new ManagementScope(@"\root\CIMV2", oConn);
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                oMs.Connect();
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                foreach (ManagementObject WmiObject in oSearcher.Get())
                {
                    foreach (PropertyData PropItem in WmiObject.Properties)
                    {
                        // Contains matches any property name holding the text, and each module
                        // overwrites the earlier values, so the summary shows the last module's
                        // speed and capacity.
                        if (PropItem.Name.Contains("Speed") && PropItem.Value != null)
                            mSpeed = PropItem.Value.ToString() + " MHz";
                        if (PropItem.Name.Contains("Capacity"))
                            mCapacity = PropItem.Value.ToString();
                    }
                    mCounter_RAM_Modules++;
                    // Capacity becomes whole GB only after all of a module's properties are read:
                    // 8589934592 becomes "8".
                    double t_res = Convert.ToDouble(mCapacity) / (1024.0 * 1024.0) / 1024.0; t_res = Math.Round(t_res); mCapacity = t_res.ToString();                    
                }
                // Two 8 GB modules at 3200 give "16 GB(2x 8 3200 MHz)"; with no modules the result
                // is "16 GB(0x  )".
                mSize += "(" + mCounter_RAM_Modules.ToString() + "x " + mCapacity + " " + mSpeed + ")";
                return mSize;
            }
            public static List<string> GetRamList()
            {
                List<string> sList = new List<string>();

                List<string> AdvRAMList = GetFullRAMInformation();

                string mKey = "";
                string mValue = "";
                string[] mVals;
                // These are declared outside the loop, so a line that lacks a key keeps the value
                // from the line before.
                string Capacity = "";
                string Manufacturer = "";
                string ConfiguredClockSpeed = "";
                string ConfiguredVoltage = "";
                string PartNumber = "";
                foreach (string line in AdvRAMList)
                {
                    mVals = line.Split(new char[] { ';' });
                    for (int i = 0; i < mVals.Length; i++)
                    {
                        try
                        {
                            // The empty piece after the final ';' has no '=', so _val[1] throws
                            // and the catch skips it; keys are trimmed to drop the space that
                            // follows each ';'.
                            string[] _val = mVals[i].Split(new char[] { '=' });
                            mKey = _val[0];
                            mValue = _val[1];

                            if (mKey.Trim().Contains("Capacity"))
                                Capacity = mValue.Trim();
                            if (mKey.Trim().Contains("Manufacturer"))
                                Manufacturer = mValue.Trim();
                            if (mKey.Trim().Contains("ConfiguredClockSpeed"))
                                ConfiguredClockSpeed = mValue.Trim();
                            if (mKey.Trim().Contains("ConfiguredVoltage"))
                                ConfiguredVoltage = mValue.Trim();
                            if (mKey.Trim().Contains("PartNumber"))
                                PartNumber = mValue.Trim();
                        }
                        catch { }
                    }
                    // Example: "Micron Technology X 8GB 3200MHz 1.2V".
                    sList.Add(Manufacturer + " " + PartNumber + " " + Capacity + " " + ConfiguredClockSpeed + " " + ConfiguredVoltage);
                }
                return sList;
            }

            public static string GetRAMManufacturerFromID(string ID)
            {
                string res = "";
                // The match is exact and case-sensitive, several codes map to one name, and an
                // unlisted ID is returned unchanged.
                switch (ID)
                {
                    case "2C00":
                    case "802C":
                        res = "Micron Technology";
                        break;
                    case "5105":
                    case "8551":
                        res = "Qimonda AG";
                        break;
                    case "80AD":
                    case "AD00":
                        res = "Hynix Semiconductor";
                        break;
                    case "80CE":
                    case "CE00":
                        res = "Samsung Electronics";
                        break;
                    case "04CD":
                        res = "G.SKILL";
                        break;
                    default:
                        res = ID;
                        break;
                }
                return res;

            }
            public static List<string> GetFullRAMInformation()
            {
                List<string> sList = new List<string>();

                // These are declared outside the module loop, so a property that is missing or
                // fails on one module keeps the previous module's value.
                string _Capacity = "";
                string _Manufacturer = "";
                string _ConfiguredClockSpeed = "";
                string _ConfiguredVoltage = "";
                string _MaxVoltage = "";
                string _DeviceLocator = "";
                string _PartNumber = "";
                string _Speed = "";
                string _BankLabel = "";
                string _MinVoltage = "";

                double t_res = 0;
                ConnectionOptions oConn = new ConnectionOptions();
                oConn.Impersonation = ImpersonationLevel.Impersonate;
                ManagementScope oMs = new ManagementScope(@"\root\CIMV2", oConn);
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
                oMs.Connect();
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                foreach (ManagementObject WmiObject in oSearcher.Get())
                {
                    foreach (PropertyData PropItem in WmiObject.Properties)
                    {
                        // The try around each property means a null Value or an unparsable number
                        // skips only that property.
                        try
                        {
                            switch (PropItem.Name.ToString())
                            {
                                case "Capacity":
                                    // 8589934592 bytes gives "8GB".
                                    t_res = Convert.ToDouble(PropItem.Value.ToString()) / (1024.0 * 1024.0) / 1024.0;
                                    t_res = Math.Round(t_res);
                                    _Capacity = t_res.ToString() + "GB";
                                    break;
                                case "Manufacturer":
                                    _Manufacturer = GetRAMManufacturerFromID(PropItem.Value.ToString()); 
                                    break;
                                case "ConfiguredClockSpeed":
                                    _ConfiguredClockSpeed = PropItem.Value.ToString() + "MHz";
                                    break;
                                case "ConfiguredVoltage":
                                    // The raw value is divided by 1000, so 1200 gives "1.2V";
                                    // ToString uses the current culture, so the decimal mark may
                                    // be a comma.
                                    t_res = Convert.ToDouble(PropItem.Value.ToString()) / 1000.0;
                                    _ConfiguredVoltage = t_res.ToString() + "V";
                                    break;
                                case "MaxVoltage":
                                    t_res = Convert.ToDouble(PropItem.Value.ToString()) / 1000.0;
                                    _MaxVoltage = t_res.ToString() + "V";
                                    break;
                                case "DeviceLocator":
                                    _DeviceLocator = PropItem.Value.ToString();
                                    break;
                                case "PartNumber":
                                    _PartNumber = PropItem.Value.ToString();
                                    break;
                                case "Speed":
                                    _Speed = PropItem.Value.ToString() + "MHz";
                                    break;
                                case "BankLabel":
                                    _BankLabel = PropItem.Value.ToString();
                                    break;
                                case "MinVoltage":
                                    t_res = Convert.ToDouble(PropItem.Value.ToString()) / 1000.0;
                                    _MinVoltage = t_res.ToString() + "V";
                                    break;
                            }
                        }
                        catch { }
                    }
                    // Pairs are joined by "; " and the line ends with ";". GetRamList splits on
                    // ';' and '=', so values must not contain either character.
                    sList.Add("DeviceLocator=" + _DeviceLocator + 
                              "; PartNumber=" + _PartNumber.Trim() + 
                              "; Manufacturer=" + _Manufacturer + 
                              "; Capacity=" + _Capacity + 
                              "; ConfiguredClockSpeed=" + _ConfiguredClockSpeed + 
                              "; ConfiguredVoltage=" + _ConfiguredVoltage + ";");
                }
                return sList;
            }
        }
    }
}
