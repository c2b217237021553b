/*
 * Gathers a fixed set of device settings from several XML configuration files and finds bitmap
 * files that match given serial numbers. Each setting is a TubeScanParameter that records, per
 * installed software version, which file and which element name hold it, and which of three lookup
 * strategies finds it. The constructor builds every parameter, stores it in its own field and
 * appends it to AllTubeScanParameters, but it reads nothing. A caller later runs ReadParameter on
 * a parameter with the installed version, which fills PropertyValue, PropertyKey, LineNumber and
 * FileLocation. GetPDF_Images works on its own and maps each serial number to a distortion bitmap
 * path or to an empty string.
 */
using AuxiliaryFunctions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Holds one public field per known setting, plus a list of the same objects in construction
    /// order, so callers can use a setting by name or read them all in a loop.
    /// </summary>
    public class MethodsTubeScan
    {
        public TubeScanParameter FPGAVersion;
        public TubeScanParameter BlackLevel;
        public TubeScanParameter TubeScanResolution;
        public TubeScanParameter TubeScanCameraCount;
        public TubeScanParameter FlashDurationNormal;
        public TubeScanParameter SubsamplingHorizontal;
        public TubeScanParameter SubsamplingVertical;
        public TubeScanParameter AoiStartOffset;
        public TubeScanParameter AoiExpansionSize;
        public TubeScanParameter EncoderOffsetNormal;
        public TubeScanParameter EncoderOffsetReflective;
        public TubeScanParameter EncoderOffsetReflectiveBright;
        public TubeScanParameter HeightCompensationFactorNormal;
        public TubeScanParameter HeightCompensationFactorReflective;
        public TubeScanParameter HeightCompensationFactorReflectiveBright;
        public TubeScanParameter GlobalStripeOffsetNormal;
        public TubeScanParameter GlobalStripeOffsetReflectiveBright;
        public TubeScanParameter GlobalStripeOffsetReflective;
        public TubeScanParameter TubeScanSNCam1;
        public TubeScanParameter TubeScanSNCam2;
        public TubeScanParameter TubeScanSNCam3;
        public TubeScanParameter TubeScanStripeOffsetCam1;
        public TubeScanParameter TubeScanStripeOffsetCam2;
        public TubeScanParameter TubeScanStripeOffsetCam3;
        public TubeScanParameter TubeScanPaddingLeftCam1;
        public TubeScanParameter TubeScanPaddingLeftCam2;
        public TubeScanParameter TubeScanPaddingLeftCam3;
        public TubeScanParameter StripeWidthNumberOfUsedPixels1;
        public TubeScanParameter StripeWidthNumberOfUsedPixels2;
        public TubeScanParameter StripeWidthNumberOfUsedPixels3;
        /// <summary>
        /// Filled by the constructor with the same instances as the named fields, so a value read
        /// through the list is also visible through the field.
        /// </summary>
        public List<TubeScanParameter> AllTubeScanParameters = new List<TubeScanParameter>();

        /// <summary>
        /// Picks the lookup strategy in ReadParameter: simple reads the first element with the key
        /// name, second reads inside a keyed block, third reads the n-th repeated element; none
        /// makes ReadParameter read nothing.
        /// </summary>
        public enum EReadWriteMethod { none, simple, second, third }

        /// <summary>
        /// Describes where one setting lives and holds the result of the last read; the arrays are
        /// indexed by installed version, and the result properties are overwritten by each read.
        /// </summary>
        public class TubeScanParameter
        {
            /// <summary>
            /// Element names indexed by version: index 0 for V70 and older, 1 for V71, 2 for V72, 3
            /// for V73; a shorter array falls back to its last entry.
            /// </summary>
            public string[] xmlPropertyNames { get; set; }
            /// <summary>
            /// File paths indexed like xmlPropertyNames, with the same fallback to the last entry;
            /// the two arrays are resolved independently, so their lengths may differ.
            /// </summary>
            public string[] xmlFileLocations { get; set; }
            /// <summary>
            /// Used only by the second strategy: the name of the block elements to search, e.g.
            /// "ScanModeInspectionSettings".
            /// </summary>
            public string advancedMethodMainNode { get; set; }
            /// <summary>
            /// Used only by the second strategy: the child element whose "value" attribute selects
            /// the block, e.g. "Key".
            /// </summary>
            public string advancedMethodKey { get; set; }
            /// <summary>
            /// For the second strategy it is the attribute text that selects a block, e.g.
            /// "NORMAL". For the third strategy it must parse as an integer and gives the 1-based
            /// position of the wanted element.
            /// </summary>
            public string advancedMethodValue { get; set; }
            public int thirdMethodNumber { get; set; }
            public string PropertyKey { get; set; }
            /// <summary>
            /// Result of the last read: the selected attribute text, or an empty string when the
            /// read failed.
            /// </summary>
            public string PropertyValue { get; set; }
            /// <summary>
            /// Line in the XML file of the element that was read, taken from the line info kept by
            /// the load; 0 means the read failed.
            /// </summary>
            public int LineNumber { get; set; }
            public string FileLocation { get; set; }
            public string ClassName { get; set; }
            /// <summary>
            /// Set by ReadParameter before the file and key are resolved, so both lookups use the
            /// version of the current read.
            /// </summary>
            public Base_Data.EInstalledTubeScanVersion TSVersion;
            public EReadWriteMethod RW_Method;

            /// <summary>
            /// Resolves the element name for TSVersion. Example: with names {"CameraResolution_mm",
            /// "StripeCameraResolutionMM"} and V73, n becomes 1, the test n &gt;= 3 fails and index
            /// 1 is used. A version that no case names yields an empty string.
            /// </summary>
            private string GetPropertyXMLKey()
            {
                string ret = "";
                // n becomes the last valid index, so each case can fall back to the final entry
                // when the array has no slot for its version.
                int n = xmlPropertyNames.Length;
                if (n > 0) n--;
                switch (TSVersion)
                {
                    case Base_Data.EInstalledTubeScanVersion.V70:
                    case Base_Data.EInstalledTubeScanVersion.VOlder:
                        ret = xmlPropertyNames[0];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V71:
                        if (n >= 1) ret = xmlPropertyNames[1];
                        else ret = xmlPropertyNames[n];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V72:
                        if (n >= 2) ret = xmlPropertyNames[2];
                        else ret = xmlPropertyNames[n];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V73:
                        if (n >= 3) ret = xmlPropertyNames[3];
                        else ret = xmlPropertyNames[n];
                        break;
                }
                return ret;
            }
            /// <summary>
            /// Resolves the file path for TSVersion with the same index rules as GetPropertyXMLKey.
            /// Example: BlackLevel has three paths, so V72 gets index 2 directly, V73 falls back to
            /// index 2 as well, and V71 gets index 1, the same path as index 0.
            /// </summary>
            private string GetPropertyXMLFile()
            {
                string ret = "";
                int n = xmlFileLocations.Length;
                if (n > 0) n--;
                switch (TSVersion)
                {
                    case Base_Data.EInstalledTubeScanVersion.V70:
                    case Base_Data.EInstalledTubeScanVersion.VOlder:
                        ret = xmlFileLocations[0];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V71:
                        if (n >= 1) ret = xmlFileLocations[1];
                        else ret = xmlFileLocations[n];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V72:
                        if (n >= 2) ret = xmlFileLocations[2];
                        else ret = xmlFileLocations[n];
                        break;
                    case Base_Data.EInstalledTubeScanVersion.V73:
                        if (n >= 3) ret = xmlFileLocations[3];
                        else ret = xmlFileLocations[n];
                        break;
                }
                return ret;
            }

            /// <summary>
            /// Reads the "value" attribute of the first element named xKey anywhere in the
            /// document, at any depth.
            /// </summary>
            private void ReadFromXML_Simple(string xFile, string xKey)
            {
                try
                {
                    // SetLineInfo is needed so the element can later be cast to IXmlLineInfo for a
                    // real line number; without it the line number is 0.
                    XDocument doc = XDocument.Load(xFile, LoadOptions.SetLineInfo);
                    if(doc != null)
                    {
                        // If no element has this name, elm is null and the next line throws, so
                        // the catch block records the failure.
                        XElement elm = doc.Descendants(xKey).FirstOrDefault();
                        // A missing "value" attribute also throws here, so a missing file, bad
                        // XML, a missing element and a missing attribute all end in the same
                        // failure result.
                        PropertyValue = elm.Attribute("value").Value;
                        PropertyKey = xKey;
                        LineNumber = (elm as IXmlLineInfo).LineNumber;
                        FileLocation = xFile;
                    }
                }
                catch
                {
                    PropertyValue = "";
                    PropertyKey = xKey;
                    LineNumber = 0;
                    FileLocation = xFile;
                }
            }
            /// <summary>
            /// Reads a setting from inside a keyed block. Example: with main node
            /// "ScanModeInspectionSettings", key "Key" and value "REFLECTIVE", it finds the
            /// ScanModeInspectionSettings child Key whose value attribute is "REFLECTIVE". It then
            /// takes the first element named xKey under that Key's parent.
            /// </summary>
            private void ReadFromXML_Secod(String xFile, String xKey)
            {
                try
                {
                    XDocument doc = XDocument.Load(xFile, LoadOptions.SetLineInfo);
                    if (doc != null)
                    {
                        // Lists every Key-named child of every main-node element in document
                        // order; only the first whose value matches is used.
                        IEnumerable<XElement> lMainNode = doc.Descendants(advancedMethodMainNode).Elements(advancedMethodKey);
                        foreach (XElement key in lMainNode)
                        {
                            // The comparison is exact and case-sensitive. A Key element without a
                            // "value" attribute throws, and that ends the whole read in the catch
                            // block.
                            if(key.Attribute("value").Value.ToString() == advancedMethodValue)
                            {
                                // Searches all descendants of the matched Key's parent, the Key
                                // element included, so the setting may be a sibling of the Key or
                                // nested deeper in the same block.
                                foreach (XElement elm in key.Parent.Descendants())
                                {
                                    if(elm.Name.ToString() == xKey)
                                    {
                                        // Takes the first attribute of the element whatever its
                                        // name, unlike the other strategies, which ask for
                                        // "value".
                                        PropertyValue = elm.FirstAttribute.Value.ToString();
                                        PropertyKey = xKey;
                                        LineNumber = (elm as IXmlLineInfo).LineNumber;
                                        FileLocation = xFile;
                                        break;
                                    }
                                }
                                // Stops after the first matching block. If no block or element
                                // matches, no exception occurs and the result properties keep
                                // whatever they held before this call.
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    PropertyValue = "";
                    PropertyKey = xKey;
                    LineNumber = 0;
                    FileLocation = xFile;
                }
            }
            /// <summary>
            /// Reads the n-th element named xKey that is a direct child of an element of the same
            /// name, counting across the whole document. Example: for
            /// &lt;StripeOffsets&gt;&lt;StripeOffsets value="a"/&gt;&lt;StripeOffsets
            /// value="b"/&gt;&lt;/StripeOffsets&gt; with advancedMethodValue "2", it returns "b"
            /// and that element's line.
            /// </summary>
            private void ReadFromXML_Third(String xFile, String xKey)
            {
                try
                {
                    XDocument doc = XDocument.Load(xFile, LoadOptions.SetLineInfo);
                    if (doc != null)
                    {
                        // A value that is not an integer throws here and ends in the catch block.
                        // A number of 0 or less never matches, so the result properties stay as
                        // they were.
                        int number = Convert.ToInt32(advancedMethodValue);
                        int ctr = 0;
                        // Descendants also returns the inner same-named elements. They have no
                        // same-named children, so they add nothing to the count.
                        IEnumerable<XElement> lMainNode = doc.Descendants(xKey);
                        foreach (XElement key in lMainNode)
                        {
                            foreach (XElement elm in key.Elements())
                            {
                                // Children with any other name are skipped and do not count toward
                                // the position.
                                if(elm.Name == xKey)
                                {
                                    ctr++;
                                    // ctr runs on across containers, so position n can fall in a
                                    // later container than the first.
                                    if(ctr == number)
                                    {
                                        PropertyValue = elm.Attribute("value").Value;
                                        PropertyKey = xKey;
                                        LineNumber = (elm as IXmlLineInfo).LineNumber;
                                        FileLocation = xFile;
                                        break;
                                    }
                                }
                            }
                            // The inner break leaves only the child loop; this check also ends the
                            // outer loop once the wanted element is found.
                            if (ctr == number) break;
                        }
                    }
                }
                catch
                {
                    // Also reached when the matched element has no "value" attribute.
                    PropertyValue = "";
                    PropertyKey = xKey;
                    LineNumber = 0;
                    FileLocation = xFile;
                }
            }

            /// <summary>
            /// Entry point for one setting: it stores the version, resolves the file and element
            /// name for that version, then runs the strategy in RW_Method. Example: for
            /// TubeScanSNCam1 with V71 it reads the first same-named child of "CameraSerialNumbers"
            /// in Base_Data.PathHardwareSettingsFile.
            /// </summary>
            public void ReadParameter(Base_Data.EInstalledTubeScanVersion V)
            {
                TSVersion = V;
                // The version must be assigned first, because both resolvers switch on TSVersion
                // rather than on the argument.
                string strFile = GetPropertyXMLFile();
                string strKey = GetPropertyXMLKey();
                // With RW_Method none no read happens, and the result properties keep their
                // previous contents.
                switch (RW_Method)
                {
                    case EReadWriteMethod.simple:
                        ReadFromXML_Simple(strFile, strKey);
                        break;
                    case EReadWriteMethod.second:
                        ReadFromXML_Secod(strFile, strKey);
                        break;
                    case EReadWriteMethod.third:
                        ReadFromXML_Third(strFile, strKey);
                        break;
                }
            }
        }

        public class ProjectControlNames
        {
            public List<string> OldNames;
            public string NewName;
            public Type ControlType;
        }

        /// <summary>
        /// Builds each setting with its per-version files and names and its strategy, assigns it to
        /// its field and appends it to AllTubeScanParameters; no file is opened here.
        /// </summary>
        public MethodsTubeScan()
        {
            // The three stripe-width settings differ only in advancedMethodValue, the 1-based
            // position read by the third strategy, which selects the first, second or third entry.
            TubeScanParameter iStripeWidthNumberOfUsedPixels1 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "StripeWidthNumberOfUsedPixelsArray", "StripeWidthNumberOfUsedPixels" },
                advancedMethodValue = "1",
                ClassName = "StripeWidthNumberOfUsedPixels1",
                RW_Method = EReadWriteMethod.third
            };
            StripeWidthNumberOfUsedPixels1 = iStripeWidthNumberOfUsedPixels1;
            AllTubeScanParameters.Add(StripeWidthNumberOfUsedPixels1);

            TubeScanParameter iStripeWidthNumberOfUsedPixels2 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "StripeWidthNumberOfUsedPixelsArray", "StripeWidthNumberOfUsedPixels" },
                advancedMethodValue = "2",
                ClassName = "StripeWidthNumberOfUsedPixels2",
                RW_Method = EReadWriteMethod.third
            };
            StripeWidthNumberOfUsedPixels2 = iStripeWidthNumberOfUsedPixels2;
            AllTubeScanParameters.Add(StripeWidthNumberOfUsedPixels2);

            TubeScanParameter iStripeWidthNumberOfUsedPixels3 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "StripeWidthNumberOfUsedPixelsArray", "StripeWidthNumberOfUsedPixels" },
                advancedMethodValue = "3",
                ClassName = "StripeWidthNumberOfUsedPixels3",
                RW_Method = EReadWriteMethod.third
            };
            StripeWidthNumberOfUsedPixels3 = iStripeWidthNumberOfUsedPixels3;
            AllTubeScanParameters.Add(StripeWidthNumberOfUsedPixels3);

            // The left-padding settings use one element name for every version, while from V71 on
            // the file switches to StripeCameraSettings.xml in the config folder.
            TubeScanParameter iTubeScanPaddingLeftCam1 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "LeftPaddings" },
                advancedMethodValue = "1",
                ClassName = "TubeScanPaddingLeftCam1",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanPaddingLeftCam1 = iTubeScanPaddingLeftCam1;
            AllTubeScanParameters.Add(TubeScanPaddingLeftCam1);
            TubeScanParameter iTubeScanPaddingLeftCam2 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "LeftPaddings" },
                advancedMethodValue = "2",
                ClassName = "TubeScanPaddingLeftCam2",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanPaddingLeftCam2 = iTubeScanPaddingLeftCam2;
            AllTubeScanParameters.Add(TubeScanPaddingLeftCam2);
            TubeScanParameter iTubeScanPaddingLeftCam3 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "LeftPaddings" },
                advancedMethodValue = "3",
                ClassName = "TubeScanPaddingLeftCam3",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanPaddingLeftCam3 = iTubeScanPaddingLeftCam3;
            AllTubeScanParameters.Add(TubeScanPaddingLeftCam3);

            // With one file and one name, every version reads the same place, and only the
            // position 1, 2 or 3 differs.
            TubeScanParameter iTubeScanStripeOffsetCam1 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile },
                xmlPropertyNames = new string[] { "StripeOffsets" },
                advancedMethodValue = "1",
                ClassName = "TubeScanStripeOffsetCam1",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanStripeOffsetCam1 = iTubeScanStripeOffsetCam1;
            AllTubeScanParameters.Add(TubeScanStripeOffsetCam1);
            TubeScanParameter iTubeScanStripeOffsetCam2 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile },
                xmlPropertyNames = new string[] { "StripeOffsets" },
                advancedMethodValue = "2",
                ClassName = "TubeScanStripeOffsetCam2",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanStripeOffsetCam2 = iTubeScanStripeOffsetCam2;
            AllTubeScanParameters.Add(TubeScanStripeOffsetCam2);
            TubeScanParameter iTubeScanStripeOffsetCam3 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile },
                xmlPropertyNames = new string[] { "StripeOffsets" },
                advancedMethodValue = "3",
                ClassName = "TubeScanStripeOffsetCam3",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanStripeOffsetCam3 = iTubeScanStripeOffsetCam3;
            AllTubeScanParameters.Add(TubeScanStripeOffsetCam3);

            // From V71 on, serial numbers are read from the hardware settings file under a
            // different element name, still by position.
            TubeScanParameter iTubeScanSNCam1 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "CameraSerialNumberOfCameraIDMinus1", "CameraSerialNumbers" },
                advancedMethodValue = "1",
                ClassName = "TubeScanSNCam1",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanSNCam1 = iTubeScanSNCam1;
            AllTubeScanParameters.Add(TubeScanSNCam1);
            TubeScanParameter iTubeScanSNCam2 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "CameraSerialNumberOfCameraIDMinus1", "CameraSerialNumbers" },
                advancedMethodValue = "2",
                ClassName = "TubeScanSNCam2",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanSNCam2 = iTubeScanSNCam2;
            AllTubeScanParameters.Add(TubeScanSNCam2);
            TubeScanParameter iTubeScanSNCam3 = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "CameraSerialNumberOfCameraIDMinus1", "CameraSerialNumbers" },
                advancedMethodValue = "3",
                ClassName = "TubeScanSNCam3",
                RW_Method = EReadWriteMethod.third
            };
            TubeScanSNCam3 = iTubeScanSNCam3;
            AllTubeScanParameters.Add(TubeScanSNCam3);

            // The second strategy picks the block whose Key value is "NORMAL"; the Reflective and
            // ReflectiveBright variants below change only that selector.
            TubeScanParameter iGlobalStripeOffsetNormal = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "GlobalStripeOffset" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "NORMAL",
                ClassName = "GlobalStripeOffsetNormal",
                RW_Method = EReadWriteMethod.second
            };
            GlobalStripeOffsetNormal = iGlobalStripeOffsetNormal;
            AllTubeScanParameters.Add(GlobalStripeOffsetNormal);

            TubeScanParameter iGlobalStripeOffsetReflective = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "GlobalStripeOffset" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE",
                ClassName = "GlobalStripeOffsetReflective",
                RW_Method = EReadWriteMethod.second
            };
            GlobalStripeOffsetReflective = iGlobalStripeOffsetReflective;
            AllTubeScanParameters.Add(GlobalStripeOffsetReflective);

            TubeScanParameter iGlobalStripeOffsetReflectiveBright = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "GlobalStripeOffset" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE_BRIGHTFIELD",
                ClassName = "GlobalStripeOffsetReflectiveBright",
                RW_Method = EReadWriteMethod.second
            };
            GlobalStripeOffsetReflectiveBright = iGlobalStripeOffsetReflectiveBright;
            AllTubeScanParameters.Add(GlobalStripeOffsetReflectiveBright);

            // Same block selection as the stripe offsets, reading HeightCompensationFactor from
            // the NORMAL, REFLECTIVE and REFLECTIVE_BRIGHTFIELD blocks in turn.
            TubeScanParameter iHeightCompensationFactorNormal = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "HeightCompensationFactor" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "NORMAL",
                ClassName = "HeightCompensationFactorNormal",
                RW_Method = EReadWriteMethod.second
            };
            HeightCompensationFactorNormal = iHeightCompensationFactorNormal;
            AllTubeScanParameters.Add(HeightCompensationFactorNormal);

            TubeScanParameter iHeightCompensationFactorReflective = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "HeightCompensationFactor" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE",
                ClassName = "HeightCompensationFactorReflective",
                RW_Method = EReadWriteMethod.second
            };
            HeightCompensationFactorReflective = iHeightCompensationFactorReflective;
            AllTubeScanParameters.Add(HeightCompensationFactorReflective);

            TubeScanParameter iHeightCompensationFactorReflectiveBright = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "HeightCompensationFactor" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE_BRIGHTFIELD",
                ClassName = "HeightCompensationFactorReflectiveBright",
                RW_Method = EReadWriteMethod.second
            };
            HeightCompensationFactorReflectiveBright = iHeightCompensationFactorReflectiveBright;
            AllTubeScanParameters.Add(HeightCompensationFactorReflectiveBright);

            // Same block selection again, reading EncoderStripeCorrection for each of the three
            // modes.
            TubeScanParameter iEncoderOffsetNormal = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "EncoderStripeCorrection" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "NORMAL",
                ClassName = "EncoderOffsetNormal",
                RW_Method = EReadWriteMethod.second
            };
            EncoderOffsetNormal = iEncoderOffsetNormal;
            AllTubeScanParameters.Add(EncoderOffsetNormal);

            TubeScanParameter iEncoderOffsetReflective = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "EncoderStripeCorrection" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE",
                ClassName = "EncoderOffsetReflective",
                RW_Method = EReadWriteMethod.second
            };
            EncoderOffsetReflective = iEncoderOffsetReflective;
            AllTubeScanParameters.Add(EncoderOffsetReflective);

            TubeScanParameter iEncoderOffsetReflectiveBright = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathScanModeInspectionSettingsFile },
                xmlPropertyNames = new string[] { "EncoderStripeCorrection" },
                advancedMethodMainNode = "ScanModeInspectionSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "REFLECTIVE_BRIGHTFIELD",
                ClassName = "EncoderOffsetReflectiveBright",
                RW_Method = EReadWriteMethod.second
            };
            EncoderOffsetReflectiveBright = iEncoderOffsetReflectiveBright;
            AllTubeScanParameters.Add(EncoderOffsetReflectiveBright);

            // Simple strategy: the first SubsamplingVertical element anywhere in
            // InspectionSettings.xml, the same file for every version.
            TubeScanParameter iSubsamplingVertical = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Path.Combine(Base_Data.PathRENLATIXConfig, "InspectionSettings.xml") },
                xmlPropertyNames = new string[] { "SubsamplingVertical" },
                ClassName = "SubsamplingVertical",
                RW_Method = EReadWriteMethod.simple
            };
            SubsamplingVertical = iSubsamplingVertical;
            AllTubeScanParameters.Add(SubsamplingVertical);

            TubeScanParameter iSubsamplingHorizontal = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Path.Combine(Base_Data.PathRENLATIXConfig, "InspectionSettings.xml") },
                xmlPropertyNames = new string[] { "SubsamplingHorizontal" },
                ClassName = "SubsamplingHorizontal",
                RW_Method = EReadWriteMethod.simple
            };
            SubsamplingHorizontal = iSubsamplingHorizontal;
            AllTubeScanParameters.Add(SubsamplingHorizontal);

            // The single element name serves every version, while the file changes from V71 on
            // because the file array has two entries.
            TubeScanParameter iFPGAVersion = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Path.Combine(Base_Data.PathRENLATIXConfig, "Core_HardwareSettings.xml"), Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "ControllerVersion" },
                ClassName = "FPGAVersion",
                RW_Method = EReadWriteMethod.simple
            };
            FPGAVersion = iFPGAVersion;
            AllTubeScanParameters.Add(FPGAVersion);
            // Both the file and the element name change from V71 on, so the resolution is read
            // from the hardware settings file as StripeCameraResolutionMM.
            TubeScanParameter iTubeScanResolution = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "CameraResolution_mm", "StripeCameraResolutionMM" },
                ClassName = "TubeScanResolution",
                RW_Method = EReadWriteMethod.simple
            };
            TubeScanResolution = iTubeScanResolution;
            AllTubeScanParameters.Add(TubeScanResolution);

            TubeScanParameter iTubeScanCameraCount = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathInitFile, Base_Data.PathHardwareSettingsFile },
                xmlPropertyNames = new string[] { "NumberOfCamerasExpected", "ExpectedCameraCount" },
                ClassName = "TubeScanCameraCount",
                RW_Method = EReadWriteMethod.simple
            };
            TubeScanCameraCount = iTubeScanCameraCount;
            AllTubeScanParameters.Add(TubeScanCameraCount);

            // The file array repeats the system settings path for V71, so V70, older and V71 all
            // read the same file, and only V72 and V73 use CameraSettings.xml.
            TubeScanParameter iBlackLevel = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathSystemSettingsFile, Base_Data.PathSystemSettingsFile, Path.Combine(Base_Data.PathRENLATIXConfig, "CameraSettings.xml") },
                xmlPropertyNames = new string[] { "BlackLevelOffset" },
                ClassName = "BlackLevel",
                RW_Method = EReadWriteMethod.simple
            };
            BlackLevel = iBlackLevel;
            AllTubeScanParameters.Add(BlackLevel);

            // Second strategy against IlluminationSettings.xml, selecting the block whose Key
            // value is "DEFAULT".
            TubeScanParameter iFlashDurationNormal = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Path.Combine(Base_Data.PathRENLATIXConfig, "IlluminationSettings.xml") },
                xmlPropertyNames = new string[] { "WhiteLightFlashDuration_us" },
                advancedMethodMainNode = "IlluminationSettings",
                advancedMethodKey = "Key",
                advancedMethodValue = "DEFAULT",
                ClassName = "FlashDurationNormal",
                RW_Method = EReadWriteMethod.second
            };
            FlashDurationNormal = iFlashDurationNormal;
            AllTubeScanParameters.Add(FlashDurationNormal);

            // V70 and older read the system settings file; V71 and later read
            // StripeCameraSettings.xml in the config folder. AoiExpansionSize below follows the
            // same pattern.
            TubeScanParameter iAoiStartOffset = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathSystemSettingsFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "AoiStartOffset" },
                ClassName = "AoiStartOffset",
                RW_Method = EReadWriteMethod.simple
            };
            AoiStartOffset = iAoiStartOffset;
            AllTubeScanParameters.Add(AoiStartOffset);

            TubeScanParameter iAoiExpansionSize = new TubeScanParameter
            {
                xmlFileLocations = new string[] { Base_Data.PathSystemSettingsFile, Path.Combine(Base_Data.PathRENLATIXConfig, "StripeCameraSettings.xml") },
                xmlPropertyNames = new string[] { "AoiExpansionSize" },
                ClassName = "AoiExpansionSize",
                RW_Method = EReadWriteMethod.simple
            };
            AoiExpansionSize = iAoiExpansionSize;
            AllTubeScanParameters.Add(AoiExpansionSize);
        }

        /// <summary>
        /// Maps each serial number to a bitmap path in the config folder, or to an empty string
        /// when no file matches. When the folder does not exist, the dictionary comes back with no
        /// keys at all.
        /// </summary>
        public Dictionary<string, string> GetPDF_Images(List<string> SerialNumbers)
        {
            Dictionary<string, string> dicImages = new Dictionary<string, string>();
            string strPath = Base_Data.PathRENLATIXConfig;
            if (Directory.Exists(strPath))
            {
                string[] strAllFiles = Directory.GetFiles(strPath);
                if (strAllFiles != null)
                {
                    for (int i = 0; i < strAllFiles.Count(); i++)
                    {
                        // The file name filters ignore case, so any path containing "bmp" and
                        // "distortion" is a candidate.
                        if (strAllFiles[i].ToLower().Contains("bmp") && strAllFiles[i].ToLower().Contains("distortion"))
                        {
                            for (int j = 0; j < SerialNumbers.Count; j++)
                            {
                                // The contains test ignores case, but the suffix test below does
                                // not, so the serial's exact case must appear at the end of the
                                // name.
                                if (strAllFiles[i].ToLower().Contains(SerialNumbers[j].ToLower()) && strAllFiles[i].Length > SerialNumbers[j].Length)
                                {
                                    // Example: for serial "AB12" and path ending
                                    // "Distortion_AB12.bmp", the last 4 + 4 = 8 characters are
                                    // "AB12.bmp", which equals the serial plus ".bmp", so the path
                                    // is taken.
                                    if (strAllFiles[i].Substring(strAllFiles[i].Length - (SerialNumbers[j].Length+4)) == SerialNumbers[j]+".bmp")
                                    {
                                        // Add throws when the key already exists; ignoring that
                                        // keeps the first matching file in GetFiles order, and a
                                        // serial listed twice does not stop the loop.
                                        try { dicImages.Add(SerialNumbers[j], strAllFiles[i]); }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
                // Gives every serial number an entry, so callers can index the result by any
                // serial they passed without a missing-key error.
                for (int i = 0; i < SerialNumbers.Count; i++)
                {
                    if (!dicImages.ContainsKey(SerialNumbers[i]))
                        dicImages.Add(SerialNumbers[i], "");
                }
            }
            return dicImages;
        }

        public List<ProjectControlNames> LProjectConverter()
        {
            List<ProjectControlNames> l = new List<ProjectControlNames>();
            return l;
        }

        public bool ConvertOldProjectToCurrentVersion(string ProjectFile)
        {
            if (!File.Exists(ProjectFile))
                return false;
            try
            {
                XDocument doc = XDocument.Load(ProjectFile);
                foreach (XElement main in doc.Elements())
                {

                }
            }
            catch { }
            return false;
        }
    }
}
