/*
 * Gathers file names, extensions, dialog filter strings and fixed paths, plus two helpers that
 * turn arbitrary text into a usable file name or path. MakeSafeFileName swaps each character the
 * platform forbids in file names, or any caller-listed character, for a replacement and cuts the
 * result to MAXFILENAMELENGTH. MakeSafePath splits a path on the directory separator, cleans every
 * segment with MakeSafeFileName and joins them again. Most names are public static fields rather
 * than constants, so other code can reassign them at run time, and the traverse camera names are
 * properties that build a fresh timestamped name on each read.
 */
using System;
using System.IO;

namespace AuxiliaryFunctions.IO
{
  public static class Files
  {
    /// <summary>
    /// Applies to a single name; in MakeSafePath each segment is cut separately, so a whole path
    /// can be longer.
    /// </summary>
    public const Int32 MAXFILENAMELENGTH = 80;
    /// <summary>
    /// Read once when the class is first used, holding the characters the current platform forbids
    /// in file names.
    /// </summary>
    private static char[] invalidChars = Path.GetInvalidFileNameChars();
    /// <summary>
    /// Starts with a bar so it can be appended after another description|pattern pair in a file
    /// dialog filter.
    /// </summary>
    public const String DefaultAllFilesFilter = "|All files (*.*)|*.*";
    public const String DefaultWorkflowXmlOrderPartFileExtension = ".item";
    public const String DefaultWorkflowXmlOrderPartFileErrorExtension = ".error";
    public const String DefaultWorkflowXmlOrderPartFileFilter = "Item XML files (*.item)|*.item";
    public const String DefaultWorkflowBinaryPartFileExtension = ".wbp";
    public const String DefaultWorkflowBinaryPartFileFilter = "Workflow binary files (*.wbp)|*.wbp";

    public const String DefaultRollmapFileName = "rollmap";
    public const String DefaultRollmapBinaryExtension = ".tbp";
    public const String DefaultRollmapIndexExtension = ".tdi";
    public const String DefaultRollmapDefectExtension = ".tdf";
    public const String DefaultRollmapDefectFile = DefaultRollmapFileName + DefaultRollmapDefectExtension;

    /// <summary>
    /// Keeps the length of the input, one output character per input character. For example, "a:b"
    /// on Windows becomes "a_b", because ':' is among the invalid characters, and a 100-character
    /// name is cut to its first 80 characters.
    /// </summary>
    public static string MakeSafeFileName(string input, char[] toReplace = null, char replacement = '_')
    {
      Int32 resultLength = 0;
      char[] result = new char[input.Length];
      bool unsafeUsed = false;
      foreach (var ch in input)
      {
        if (Array.IndexOf(invalidChars, ch) == -1 && (toReplace == null || Array.IndexOf(toReplace, ch) == -1))
          result[resultLength] = ch;
        else
        {
          result[resultLength] = replacement;
          unsafeUsed = true;
        }
        resultLength++;
      }
      // resultLength grows once per input character, so this is reached only for an empty input.
      if (resultLength == 0)
        return String.Empty;
      // If nothing was replaced, the original string is returned, or a prefix of it when it is
      // longer than the limit.
      if (!unsafeUsed)
        return input.Length <= MAXFILENAMELENGTH ? input : input.Substring(0, MAXFILENAMELENGTH);
      return new string(result, 0, Math.Min(resultLength, MAXFILENAMELENGTH));
    }

    /// <summary>
    /// A null, empty or whitespace-only input gives an empty string rather than an exception.
    /// </summary>
    public static string MakeSafePath(string input, char[] toReplace = null, char replacement = '_')
    {
      if (string.IsNullOrWhiteSpace(input))
        return string.Empty;
      string[] directories = input.Split(Path.DirectorySeparatorChar);
      for (int i = 0; i < directories.Length; i++)
      {
        // A first segment such as "C:" is split at the volume separator, its part before the colon
        // is cleaned, and the colon and a separator are added back, giving "C:\" so that
        // Path.Combine treats it as the root.
        if (i == 0 && directories[0].Contains(Path.VolumeSeparatorChar.ToString()))
          directories[0] = MakeSafeFileName(directories[0].Split(Path.VolumeSeparatorChar)[0]) + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
        else
          directories[i] = MakeSafeFileName(directories[i]);
      }
      // Empty segments, such as those from doubled separators, are skipped by Path.Combine, so
      // the leading ones of a rooted or network path are put back in front.
      int leading = 0;
      // For "\\server\share" the split gives "", "", "server", "share", so leading becomes 2 and
      // the result is "\\" + "server\share". The bound stops one short of the last segment, so an
      // input made only of separators still leaves a segment for Path.Combine.
      while (leading < directories.Length - 1 && directories[leading].Length == 0)
        leading++;
      return new string(Path.DirectorySeparatorChar, leading) + Path.Combine(directories);
    }

    public static String TubeCalibrationIniFileName = "TubeCalibration.ini";
    public static String SimulationStreamFileNamePattern = "Simulation {0}.raw";
    public static String DefinitionUserSettingsFileName = "init.xml";
    public static Int32 DefinitionUserSettingsFileFormatCurrentVersion = 2;
    public static String TeamViewerExeFileName = "teamviewer.exe";
    public static String TeamViewerQuickSupport = @"C:\RENLATIXInstalls\TeamViewer\TeamViewerQS.exe";
    public static String TubeScanQuickSupportURL = @"https://customdesign.teamviewer.com/download/version_15x/YOUR_MODULE_ID_windows/TeamViewerQS.exe";
    public static String TubeScanQuickSupportGenerationURL = "https://get.teamviewer.com/YOUR_MODULE_ID";
    public static String TubeScanQuickSupport = @"C:\RENLATIXInstalls\TeamViewer\TubeScanQS.exe";
    public static String TeamViewerQuickSupportUpdate = @"C:\RENLATIXInstalls\TeamViewer\TeamViewerQSUpdate.exe";
    public static String TeamViewerQuickSupportOld = @"C:\RENLATIXInstalls\TeamViewer\TeamViewerQSOld.exe";
    public static String TeamViewerExeParams = string.Empty;
    public static String PDFValidationReportFileName = "CalibrationValidation_Report.json";
    /// <summary>
    /// Each read uses the current time, so two reads give different names; read it once and keep
    /// the value if the same name is needed twice.
    /// </summary>
    public static String TraverseCameraReferenceImageFileName
    {
      get { return string.Format("traverseRefImage_{0}.bmp", DateTime.Now.ToString(CasualDateTimeFormat)); }
    }
    public static String TraverseCameraLiveImageFileName
    {
      get { return string.Format("traverseLiveImage_{0}.bmp", DateTime.Now.ToString(CasualDateTimeFormat)); }
    }
    public static String TraverseCameraReferenceComputationFileName
    {
      get { return string.Format("traverseRefComputation_{0}.txt", DateTime.Now.ToString(CasualDateTimeFormat)); }
    }
    public static String TraverseCameraLiveComputationFileName
    {
      get { return string.Format("traverseLiveComputation_{0}.txt", DateTime.Now.ToString(CasualDateTimeFormat)); }
    }

    /// <summary>
    /// Copied once when the class is initialised. This works because
    /// SimulationStreamFileNamePattern is declared earlier in the class and static fields are set
    /// in the order they appear. Later changes to SimulationStreamFileNamePattern do not reach
    /// these two fields.
    /// </summary>
    public static String OutputSimulationStreamFileNamePattern = SimulationStreamFileNamePattern;
    public static String InputSimulationStreamFileNamePattern = SimulationStreamFileNamePattern;

    public static String CompanyLogoFileName = "CompanyLogo.jpg";
    public static String LogFileName = "TubeScan.log";
    public static String DefaultCameraIniFilenamePrefix = "ueye";
    public static String DefaultWhiteBalanceFilenamePrefix = "WhiteBalance";
    /// <summary>
    /// Includes milliseconds, so names generated within the same second still differ.
    /// </summary>
    public static String CasualDateTimeFormat = "yyyyMMdd_HHmmss.fff";

    public static String ReferenceFileName = "reference.bmp";
    public static String ReferenceImageSequenceFileName = "ReferenceImageSequence.bmp";
    public static String LiveFileName = "live.bmp";
    public static String DefectFileName = "defect.bmp";
    public static String MinCombinedFileName = "min.bmp";
    public static String MinRedFileName = "min_red.bmp";
    public static String MinGreenFileName = "min_green.bmp";
    public static String MinBlueFileName = "min_blue.bmp";
    public static String MaxCombinedFileName = "max.bmp";
    public static String MaxRedFileName = "max_red.bmp";
    public static String MaxGreenFileName = "max_green.bmp";
    public static String MaxBlueFileName = "max_blue.bmp";
    public static String LRInspectionZonesFileName = "inspection.bmp";
    public static String HRInspectionZonesFileName = "hr_inspection.bmp";
    public static String HRInspectionFeatureMapFileName = "hr_feature_map.bmp";
    public static String TraversingCameraSyncLedsOffImageFileName = "TraversingCameraSyncLedsOffImage.bmp";
    public static String TraversingCameraSyncLedsOnImageFileName = "TraversingCameraSyncLedsOnImage.bmp";
    /// <summary>
    /// Coarse inspection takes priority when both flags are set; when both are false the result is
    /// null, which callers must handle.
    /// </summary>
    public static String GetInspectionZonesFileName(bool GD_Production_RunCoarseInspection, bool GD_Production_RunFineInspection)
    {
      if (GD_Production_RunCoarseInspection)
        return LRInspectionZonesFileName;
      else if (GD_Production_RunFineInspection)
        return HRInspectionZonesFileName;
      return null;
    }

    public static String ConfigFileName = "TubeScanConfig.txt";

    public static String DebugLogFileName = "log.txt";
    /// <summary>
    /// Has the same value as DebugLogFileName, so the two logs share one file name unless one of
    /// them is reassigned.
    /// </summary>
    public static String ActivityLogFileName = "log.txt";
  }
}
