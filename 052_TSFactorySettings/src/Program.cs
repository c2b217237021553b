using System;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Packaging;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.Text;
using Microsoft.Win32;

using System.IO;

namespace TS_Factory_Settings
{
    public static class Methods_Software
    {
        /// <summary>
        /// Gets the version of a NVIDIA graphics card
        /// </summary>
        public static string GetNVIDIAVersion()
        {
            string Version = ""; //default value

            string EXE = TS_Strings.NVIDIA;
            // check for .exe
            if (File.Exists(EXE))
            {
                string Data = FileVersionInfo.GetVersionInfo(EXE).FileDescription;
                // FileDescription can be null, and Contains would then throw. This method has no
                // catch.
                if (Data.Contains("Version"))
                {
                    // The text after the first "Version" is taken as the version. For a
                    // description of "Driver Version 123.45" this gives "123.45".
                    string[] Splitter = Data.Split(new string[] { "Version" }, StringSplitOptions.RemoveEmptyEntries);
                    if (Splitter.Length > 1)
                        Version = Splitter[1].Trim();
                }
            }

            return Version;
        }

        /// <summary>
        /// Gets the APC version
        /// </summary>
        public static string GetAPCVersion()
        {
            return GetEXEVersion(TS_Strings.APC);
        }

        public static string GetVCRedisVersion()
        {
            // The version is read twice, once for the null check and once for the result.
            if (AuxiliaryFunctions.ThirdPartyUpdater.ReadRedistributableVersion() != null)
            {
                return AuxiliaryFunctions.ThirdPartyUpdater.ReadRedistributableVersion().ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reads the Version of an .exe file
        /// </summary>
        public static string GetEXEVersion(string EXEPath)
        {
            string Version = "";
            if (File.Exists(EXEPath))
            {
                Version = FileVersionInfo.GetVersionInfo(EXEPath).FileVersion;
                Version = Version.Replace(" ", "").Replace(",", ".");
            }
            return Version;
        }

        /// <summary>
        /// Checks if a network connection is available
        /// </summary>
        public static bool NetworkIsConnected()
        {
            try
            {
                // Any exception while querying the adapters is treated as no connection.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                else
                {
                    return true;
                }
            }
            catch
            {
                /* Do nothing */
            }

            return false;
        }

        /// <summary>
        /// Quotes a value as a PowerShell string literal
        /// </summary>
        private static string QuotePowerShellLiteral(string value)
        {
            // Doubles every single quote and the curly quote forms PowerShell also treats as
            // quotes, so a value like O'Brien becomes 'O''Brien' and stays one literal. An empty
            // or null value gives ''.
            return "'" + Regex.Replace(value ?? "", "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        /// <summary>
        /// Builds the PowerShell arguments for running a command
        /// </summary>
        private static string ToEncodedCommand(string command)
        {
            // PowerShell expects -EncodedCommand as Base64 of UTF-16LE bytes, which is what
            // Encoding.Unicode gives. Passing the script this way avoids quoting it again on the
            // command line.
            return "-EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
        }

        /// <summary>
        /// Renames the PC with the given name and sets its description
        /// </summary>
        public static void RenamePC(string computerName)
        {
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = @"C:\Windows\SysWOW64\WindowsPowerShell\v1.0\powershell.exe";
                // "runas" only takes effect with UseShellExecute = true, which is set below.
                // Rename-Computer needs elevation.
                startInfo.Verb = "runas";
                // The name goes in as a quoted literal, so spaces or semicolons in it cannot start
                // a second command.
                startInfo.Arguments = ToEncodedCommand("Rename-Computer -NewName " + QuotePowerShellLiteral(computerName) + " -Force");
                startInfo.UseShellExecute = true;

                var process = new Process { EnableRaisingEvents = true, StartInfo = startInfo };
                process.Start();
                process.WaitForExit();

                // The description is set only after the rename exits with 0. A refused UAC prompt
                // throws, which lands in the catch, so the description stays unchanged then.
                if (process.ExitCode == 0)
                    ChangeComputerDescription(computerName);
            }
            catch
            {
                Methods_WinHandle.msgBoxExclamation("PC was not renamed or an error has occurred during the renaming processd!");
            }
        }

        /// <summary>
        /// Returns early on null or empty and otherwise does nothing.
        /// </summary>
        public static void ChangeComputerDescription_New(string desc)
        {
            if (String.IsNullOrEmpty(desc))
                return;
        }

        /// <summary>
        /// Changes the computer description according to its screen
        /// </summary>
        public static void ChangeComputerDescription(string desc)
        {

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = @"C:\Windows\SysWOW64\WindowsPowerShell\v1.0\powershell.exe";
            // Start-Sleep keeps the window open for 15 seconds so the echoed description can be
            // read. WaitForExit therefore blocks the caller for at least that long.
            startInfo.Arguments = ToEncodedCommand("$PC = Get-WmiObject -class Win32_OperatingSystem; $PC.Description = " + QuotePowerShellLiteral(desc) + "; $PC.Put();  echo $PC.Description; Start-Sleep -s 15");
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = @"C:\Windows\SysWOW64\WindowsPowerShell\v1.0";
            startInfo.Verb = "runas";
            // CreateNoWindow has no effect with UseShellExecute = true, so the PowerShell window
            // is still shown.
            startInfo.CreateNoWindow = true;

            Process process = new Process { EnableRaisingEvents = true, StartInfo = startInfo };
            process.Start();
            process.WaitForExit();

        }

        /// <summary>
        /// Opens time server settings
        /// </summary>
        public static bool ChangeDateTime()
        {
            try
            {
                if (MessageBox.Show("Synchronize time automatically with time server?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Only the Yes path reports its result through a message box. The No path
                    // returns true as soon as the control panel applet starts.
                    return SyncDateTime(true);
                }
                else
                {
                    Process.Start("timedate.cpl");
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resyncs the DateTime automatically with the NTP server
        /// </summary>
        public static bool SyncDateTime(bool showMessage)
        {
            bool Success = false;
            try
            {
                ServiceController Controller = new ServiceController("w32time");
                // w32tm /resync fails while the time service is stopped, so it is started first.
                // Start returns before the service reaches Running.
                if (Controller.Status != ServiceControllerStatus.Running)
                    Controller.Start();

                Process proc = new Process
                {
                    StartInfo = { FileName = "w32tm", Arguments = "/resync", WindowStyle = ProcessWindowStyle.Hidden }
                };
                proc.Start();
                proc.WaitForExit();
                // Success means only that w32tm was started and exited. Its exit code is not
                // checked, so a failed resync still counts as success.
                Success = true;
            }
            catch
            {
                Success = false;
            }
            if (showMessage)
            {
                if (Success)
                    Methods_WinHandle.msgBoxSuccesfully("Windows time was successfully synchronized!");
                else
                    Methods_WinHandle.msgBoxExclamation("Windows time was not synchronized!");
            }
            return Success;
        }

        /// <summary>
        /// Gets the name and version and UBR (Update Build Revision) of a Windows OS
        /// </summary>
        /// <returns>Full name and version string of the OS.</returns>
        public static string GetWindowsVersion()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // UBR, CurrentBuild or ProductName missing gives a NullReferenceException. DisplayVersion
            // does not exist on older Windows builds and is then left empty. Example result:
            // "Windows 10 Pro Version 22H2 (OS Build 19045.1234)".
            string UBR = rk.GetValue("UBR").ToString();
            string CurrentBuild = rk.GetValue("CurrentBuild").ToString();
            string ProductName = rk.GetValue("ProductName").ToString();
            string DisplayVersion = Convert.ToString(rk.GetValue("DisplayVersion"));
            return ProductName + " Version " + DisplayVersion + " (OS Build " + CurrentBuild + "." + UBR + ")";
        }

        /// <summary>
        /// Reads the TeamViewer Id
        /// </summary>
        public static String GetTeamViewerId(string LogFile)
        {
            string searchforLine = "CMainWindow::ShouldShowDynamicPassword";
            var extractedTeamViewerID = "";
            if (File.Exists(LogFile))
            {
                try
                {
                    // FileShare.ReadWrite lets the log be read while the writing process still has
                    // it open.
                    using (var fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(fs, Encoding.UTF8))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Contains(searchforLine))
                            {
                                string[] splittedLine = line.Split('=');

                                for (int i = 0; i < splittedLine.Length; i++)
                                {
                                    if (splittedLine[i].Contains("id"))
                                    {
                                        // This assumes the text after "id" has its own '='
                                        // segment. If "id" is in the last segment, i + 1 is out of
                                        // range, and the catch then reports "Close TeamViewer
                                        // first!" as the cause.
                                        extractedTeamViewerID = Methods_Additional.ExtractNumbersFromString(splittedLine[i + 1]);
                                        // The first ID with more than 5 digits is returned.
                                        // GetNewTeamViewerID instead keeps the last one found in
                                        // the file.
                                        if (extractedTeamViewerID.Length > 5) //the smallest ID can only be higher than 5 digits
                                            return extractedTeamViewerID;
                                    }
                                }

                            }

                        }

                    }
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("Close TeamViewer first!");
                    return "";
                }
            }
            return "";  // if you have not returned anything yet, return ""
        }

        public static string GetIDSVersion()
        {
            string Version = GetEXEVersion(TS_Strings.PathIDSEXE);
            // Any version containing "4.90" is shown with "4.90.5" in front and the raw file
            // version in brackets.
            if(Version.Contains("4.90"))
                Version = "4.90.5 (" + Version + ")";
            return Version;
        }

        public static string GetTubeScanVersion()
        {
            if (File.Exists(TS_Strings.TS_EXE))
            {
                return FileVersionInfo.GetVersionInfo(TS_Strings.TS_EXE).FileVersion.Replace(" ", "").Replace(",", ".");
            }
            else
            {
                return "-";
            }
        }

        public static string GetMatrixVisionVersion()
        {
            if (File.Exists(TS_Strings.MatrixVision_Exe))
                return FileVersionInfo.GetVersionInfo(TS_Strings.MatrixVision_Exe).FileVersion.Replace(" ", "").Replace(",", ".");
            else
                return "-";
        }

        /// <summary>
        /// Reads the TeamViewer Id
        /// </summary>
        public static String GetNewTeamViewerID(string LogFile)
        {
            string searchforLine = "DyngateID: ";
            var extractedTeamViewerID = "";
            List<string> AllLinesContainingTVIP = new List<string>();
            if (File.Exists(LogFile))
            {
                using (var fs = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains(searchforLine))
                        {
                            // Splitting on ':' assumes the ID sits in the segment right after
                            // "DyngateID". A timestamp with colons earlier in the line only adds
                            // segments before it.
                            string[] splittedLine = line.Split(':');

                            for (int i = 0; i < splittedLine.Length; i++)
                            {
                                if (splittedLine[i].Contains("DyngateID"))
                                {
                                    extractedTeamViewerID = Methods_Additional.ExtractNumbersFromString(splittedLine[i + 1]);
                                    if (extractedTeamViewerID.Length > 5) //the smallest ID can only be higher than 5 digits
                                        AllLinesContainingTVIP.Add(extractedTeamViewerID);
                                }
                            }
                        }
                    }
                    if (AllLinesContainingTVIP.Count() > 0)
                    {
                        //take the last one
                        return AllLinesContainingTVIP[AllLinesContainingTVIP.Count - 1].Trim();
                    }
                }
            }

            return ""; //default

        }

        /// <summary>
        /// Gets the .NET version
        /// </summary>
        public static string GetFrameworkVersion()
        {
            const string InvalidVersion = "-";

            // The 32-bit view is opened on purpose. The path is the same in both views for the v4
            // Full key.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    // The cast assumes Release is stored as a DWORD. Any other registry type
                    // throws InvalidCastException.
                    int Release = (int)ndpKey.GetValue("Release");
                    // The thresholds must stay in descending order, because the first match wins.
                    // A Release of 461814 returns "4.7.2".
                    if (Release >= 528040)
                        return "4.8 or later";
                    if (Release >= 461808)
                        return "4.7.2";
                    if (Release >= 461308)
                        return "4.7.1";
                    if (Release >= 460798)
                        return "4.7";
                    if (Release >= 394802)
                        return "4.6.2";
                    if (Release >= 394254)
                        return "4.6.1";
                    if (Release >= 393295)
                        return "4.6";
                    if (Release >= 379893)
                        return "4.5.2";
                    if (Release >= 378675) //On versions of the Windows operating system other than Windows 8.1, Windows Server 2012 R2, and Windows 10, a Release value of 378675 indicates that the .NET Framework 4.5.1 is installed. On Windows 8.1, Windows Server 2012 R2, and Windows 10, you must check for a Release value of 378758 instead. See the minimum-version section for a description of why you need to check for two different values.
                        return "4.5.1";
                    if (378389 <= Release) //378389
                        return "4.5";
                    // This code should never execute. A non-null release key should mean
                    // that 4.5 or later is installed.
                    return InvalidVersion;
                }
                else //ndpKey is null or GetValue is null
                {
                    return InvalidVersion;
                }
            }
        }
    }
    public static class Methods_TubeScan
    {
        public static bool UnzipRENLATIXConfig(string zipFile)
        {
            try
            {
                string Path = AuxiliaryFunctions.IO.Directories.PathConfig;
                if (Directory.Exists(Path))
                {
                    // The folder is replaced only when it has fewer than 5 files. A fuller folder
                    // is kept, and the method returns false.
                    if (Directory.GetFiles(Path).Length < 5 && File.Exists(zipFile))
                    {
                        // Deleting and recreating the folder clears leftovers, because
                        // ExtractToDirectory throws if any file it would write already exists.
                        Directory.Delete(Path, true);
                        Directory.CreateDirectory(Path);

                        // The zip is checked before the folder is deleted. A missing zip keeps
                        // the config folder and returns false.
                        if (File.Exists(zipFile))
                        {
                            ZipFile.ExtractToDirectory(zipFile, Path);
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Creates a list of all files in a zip pacakge
        /// </summary>
        /// <param name="zp"> Input of type ZipPakacge to iterate over the files inside it</param>
        /// <returns></returns>
        public static List<string> zip_GetFiles(ZipPackage zp)
        {
            List<string> sFileList = new List<string>();
            try
            {
                // This reads private members of ZipPackage through reflection. It depends on the
                // framework's internal field and property names and throws if they are missing.
                object _zipArchive = zp.GetType().GetField("_zipArchive", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(zp);
                sFileList = (from DictionaryEntry de in
                                 (_zipArchive.GetType().GetProperty("ZipFileInfoDictionary", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(_zipArchive, null) as Hashtable)
                             select de.Key.ToString()).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return sFileList;
        }

        /// <summary>
        /// PackagePart.Uri (relative path) 
        /// If you wish to get the absolute path you need to apply the replace logic at the end
        /// if (!path.IsEmpty)
        ///     pathString = System.IO.Path.Combine(path, pathString.Replace('/', '\\'));
        /// </summary>
        public static List<string> GetFileListFromZipFile(FileInfo zipFileName)
        {
            List<string> sFileList = new List<string>();
            try
            {
                //There is a known issue (MSFT#876552), while iterating the PackagePart returned by PackagePart.GetParts
                //after performing some operation by that it corrupts the next item in the collection.
                //This is particularly happening in .NET 3.5, so as a workaround first we have to get the file list
                //and then process the list to do further processing.
                sFileList = zip_GetFiles(Package.Open(zipFileName.FullName, FileMode.Open, FileAccess.Read, FileShare.Read) as ZipPackage);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return sFileList;
        }

        public static void CompareRENLATIXConfig()
        {
            string ProdPath = Path.Combine(frmMainForm.ProductionShare, "Installation");
            if (Directory.Exists(ProdPath))
            {
                FileInfo OriginalConfigZIP = new FileInfo(Path.Combine(ProdPath, "RENLATIXConfig.zip"));
                DirectoryInfo CurrentCalibrationFilesOnRENLATIX = new DirectoryInfo(AuxiliaryFunctions.IO.Directories.PathConfig);

                List<FileInfo> CurrentRENLATIXFiles = new List<FileInfo>();
                List<FileInfo> OriginalRENLATIXFiles = new List<FileInfo>();

                // GetFiles throws if the config folder does not exist. Only the top level is
                // listed, which matches how UnzipRENLATIXConfig extracts the zip.
                foreach (var item in CurrentCalibrationFilesOnRENLATIX.GetFiles())
                {
                    CurrentRENLATIXFiles.Add(item);
                }

                if (File.Exists(OriginalConfigZIP.FullName))
                {
                    var RENLATIXCalibrationFiles = GetFileListFromZipFile(OriginalConfigZIP);
                    foreach (var item in RENLATIXCalibrationFiles)
                    {
                        // The entries are relative zip paths. These FileInfo objects do not point
                        // to real files and are meant only for comparing names.
                        FileInfo info = new FileInfo(item);
                        OriginalRENLATIXFiles.Add(info);
                    }
                }

                frmCheckRENLATIXConfig frmCheckRenlaTixConfig = new frmCheckRENLATIXConfig();
                frmCheckRenlaTixConfig.FillLists(CurrentRENLATIXFiles, OriginalRENLATIXFiles);
                frmCheckRenlaTixConfig.ShowDialog();
            }
        }
        public static void CleanLogFiles()
        {
            foreach (var item in Directory.GetFiles(@"c:\nycamlog", "*", SearchOption.AllDirectories))
            {


                // Files that another process holds open are skipped, so the logs in active use
                // stay.
                if (!Methods_WinHandle.IsInUse(item))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch
                    {

                    }
                }

            }
            foreach (var item in Directory.GetDirectories(@"c:\nycamlog"))
            {
                try
                {
                    // Non-recursive delete: only folders that are already empty are removed.
                    // Folders still holding in-use files throw, and that error is ignored.
                    Directory.Delete(item, false);
                }
                catch
                {

                }
            }
        }

        public static Dictionary<string, string> GetPDF_Images(List<string> SerialNumbers)
        {
            Dictionary<string, string> DistortionImages = new Dictionary<string, string>();



            var path = Base_Data.PathRENLATIXConfig;

            if (Directory.Exists(path))
            {

                var files = Directory.GetFiles(path);
                if (files is object)
                {
                    for (int i = 0, loopTo = files.Count() - 1; i <= loopTo; i++)
                    {
                        if (files[i].ToLower().Contains("bmp") && files[i].ToLower().Contains("distortion"))
                        {
                            // check here if file exists for one of the Serialnumbers
                            for (int Sno = 0, loopTo1 = SerialNumbers.Count - 1; Sno <= loopTo1; Sno++)
                            {
                                if (files[i].ToLower().Contains(SerialNumbers[Sno].ToLower()))
                                {
                                    if (files[i].Length > SerialNumbers[Sno].Length)
                                    {
                                        // check if the end of the file name is equal the the serialnumber
                                        if (files[i].Substring(files[i].Length - (SerialNumbers[Sno].Length + 4)) == SerialNumbers[Sno] + ".bmp")
                                        {
                                            //use a new dictionary with serialnumbers as keys and filepath as entries
                                            try
                                            {
                                                // If two files match the same serial, the first one
                                                // wins. Add throws on the duplicate key, and that is
                                                // ignored.
                                                DistortionImages.Add(SerialNumbers[Sno], files[i]);
                                            }
                                            catch
                                            {

                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }
                }

                // Every serial ends up with a key, with "" meaning no image, so callers can index
                // without checking. If the folder is missing, the dictionary comes back empty
                // instead.
                for (int i = 0; i < SerialNumbers.Count; i++)
                {
                    if (!DistortionImages.ContainsKey(SerialNumbers[i]))
                    {
                        DistortionImages.Add(SerialNumbers[i], "");
                    }
                }



            }



            return DistortionImages;
        }
    }

    /// <summary>
    /// Contains functions for windows handling (for example windows explorer)
    /// </summary>
    public static class Methods_WinHandle
    {
        [System.Runtime.InteropServices.DllImport("Shell32.dll")]
        private static extern int SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, RecycleFlag dwFlags);

        private enum RecycleFlag : int
        {
            /// <summary>
            /// SHERB_NOPROGRESSUI has the same value 0x1 as SHERB_NOCONFIRMATION, so both names
            /// stand for the same flag.
            /// </summary>
            SHERB_NOCONFIRMATION = 0x00000001,
            SHERB_NOPROGRESSUI = 0x00000001,
            SHERB_NOSOUND = 0x00000004,
        }


        public static bool IsInUse(string file)
        {
            try
            {
                // Opening with FileShare.None fails if any other handle is open. A missing file
                // also counts as in use.
                using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                // The file is unavailable because it is:
                // still being written to
                // or being processed by another thread
                // or does not exist (has already been processed)
                return true;
            }
        }




        /// <summary>
        /// Returns true if a process is running
        /// </summary>
        public static bool ProcessIsRunning(string Name)
        {
            Process[] ProcList;
            ProcList = Process.GetProcesses();

            foreach (Process Proc in ProcList)
            {
                // This is a case-insensitive substring match, so "cam" also matches
                // "renlatix_service".
                if (Proc.ProcessName.ToLower().Contains(Name.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether a file is opened in an application or not
        /// </summary>
        public static bool IsFileLocked(string FileLoc)
        {
            FileInfo file = new FileInfo(FileLoc);
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch
            {
                //the file is unavailable because it is:
                //it is still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Opens a file in Windows
        /// </summary>
        public static void OpenFileInWindows(string file, string arg, bool asAdmin)
        {
            if (System.IO.File.Exists(file))
            {
                try
                {
                    Process process = new Process();
                    process.StartInfo.FileName = file;
                    process.StartInfo.Arguments = arg;

                    if (asAdmin == true)
                    {
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.Verb = "runas";
                    }
                    process.Start();
                }
                catch
                {
                    msgBoxExclamation("File: " + file + " was not found!");
                }
            }
        }


        public static void StartExe(string EXE_Path, bool asAdmin)
        {
            Process exe = new Process();
            exe.StartInfo.FileName = EXE_Path;
            exe.StartInfo.UseShellExecute = true;
            if (asAdmin == true)
                exe.StartInfo.Verb = "runas";
            exe.Start();
        }

        public static int GetOnlyNumbers(string input)
        {
            // Every non-digit is removed, so "-12a3" becomes 123. Convert throws FormatException
            // when no digits are left and OverflowException above Int32.MaxValue.
            return Convert.ToInt32(Regex.Replace(input, "[^\\d]", ""));
        }

        /// <summary>
        /// Removes all digits and minus signs from a string.
        /// </summary>
        /// <param name="input">string to format</param>
        public static string RemoveNumbersInString(string input)
        {
            return Regex.Replace(input, @"[\d-]", string.Empty);
        }

        /// <summary>
        /// Opens a message box with an exclamation and an ok button that has the title of the running executable
        /// </summary>
        /// <param name="Text">text to show in the messagebox</param>
        public static void msgBoxExclamation(string Text)
        {
            MessageBox.Show(Text, AppDomain.CurrentDomain.FriendlyName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);

        }

        /// <summary>
        /// Opens a message box with an information and an ok button that has the title of the running executable
        /// </summary>
        /// <param name="Text">text to show in the messagebox</param>
        public static void msgBoxSuccesfully(string Text)
        {
            MessageBox.Show(Text, AppDomain.CurrentDomain.FriendlyName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);

        }

        public static Control FindControlAtCursor(System.Windows.Forms.Form form)
        {
            Point pos = Cursor.Position;
            // The form bounds are in screen coordinates, which is why Cursor.Position is compared
            // before converting to client coordinates.
            if (form.Bounds.Contains(pos))
                return FindControlAtPoint(form, form.PointToClient(pos));
            return null;
        }

        public static Control FindControlAtPoint(Control container, Point pos)
        {
            Control found;

            foreach (Control child in container.Controls)
            {
                if (child.Visible)
                {
                    if (child.Bounds.Contains(pos))
                    {
                        // The point is moved into the child's coordinates. The deepest visible
                        // control under the point wins, and among siblings the first one in the
                        // Controls collection is taken.
                        found = FindControlAtPoint(child, new Point(pos.X - child.Left, pos.Y - child.Top));
                        if (found == null)
                            return child;
                        else
                            return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all the controls on a form
        /// </summary>
        /// <param name="frm">Form to get the controls on</param>
        /// <returns></returns>
        public static List<Control> AllControlsOnAForm(Form frm)
        {
            List<Control> ListOFControls = new List<Control>();

            foreach (Control ctrl in frm.Controls)
            {
                ListOFControls.Add(ctrl);
                // check for child controls. Like tabControl, GroupBox or any other container.
                if (ctrl.Controls.Count > 0)
                {
                    //if you have control, find each containner type control
                    EnumerateAllControlsInAContainerControl(ctrl, ListOFControls);
                }
            }

            return ListOFControls;
        }

        /// <summary>
        /// Gets all the controls on a control
        /// </summary>
        /// <param name="ParentControl">Control to get the controls on</param>
        public static List<Control> AllControlsOnControl(Control ParentControl)
        {
            List<Control> ListOFControls = new List<Control>();

            foreach (Control ctrl in ParentControl.Controls)
            {
                ListOFControls.Add(ctrl);
                // check for child controls. Like tabControl, GroupBox or any other container.
                if (ctrl.Controls.Count > 0)
                {
                    //if you have control, find each containner type control
                    EnumerateAllControlsInAContainerControl(ctrl, ListOFControls);
                }
            }

            return ListOFControls;
        }

        /// <summary>
        /// Helps gettings all the controls on a form
        /// </summary>
        /// <param name="oContainer"></param>
        /// <param name="oCollection"></param>
        private static void EnumerateAllControlsInAContainerControl(Control oContainer, List<Control> oCollection)
        {
            foreach (Control ctrl in oContainer.Controls)
            {
                oCollection.Add(ctrl);
                if (ctrl.Controls.Count > 0)
                {
                    EnumerateAllControlsInAContainerControl(ctrl, oCollection);
                }
            }
        }

        /// <summary>
        /// Finds a control on a given form
        /// </summary>
        /// <param name="ControlName">the name of the respective control</param>
        /// <param name="frm">the form to search in</param>
        public static Control GetControlByName(string ControlName, Form frm)
        {
            List<Control> controls = AllControlsOnAForm(frm);
            for(int i=0;i<controls.Count;i++)
            {
                Control item = controls[i];
                if (item.Name == ControlName)
                    return item;
            }

            return null; //return default value
        }

        public static bool DeleteDir(string dir)
        {
            if (Directory.Exists(dir))
            {
                if (MessageBox.Show("Delete Directory " + dir, "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Returns true both after deleting and when the folder did not exist. It
                    // returns false only when the user declines.
                    Directory.Delete(dir, true);
                }
                else
                    return false;
            }
            return true;
        }

        //create a msgbox with input prompt that allows input
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            System.Windows.Forms.Form form = new System.Windows.Forms.Form();
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Button buttonOk = new System.Windows.Forms.Button();
            System.Windows.Forms.Button buttonCancel = new System.Windows.Forms.Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new System.Windows.Forms.Control[] { label, textBox, buttonOk, buttonCancel });
            // After AutoSize has measured the label, the dialog is widened to fit the prompt, but
            // is never narrower than 300.
            form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            // The text is written back even on Cancel, so callers must check the DialogResult.
            value = textBox.Text;
            return dialogResult;
        }
    }
    public class Article
    {
        public string Artikelnummer { get; set; }
        public string Bezeichnung { get; set; }
    }
    public class Attachment
    {
        public AttachmentType Type { get; set; }
        public string Name { get; set; }
        public string Article { get; set; }
        public bool NeedToBeTested { get; set; }
        public AttachmentInfo Info { get; set; }
    }
}
