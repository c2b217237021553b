/*
 * Finds the installation directory of a remote support tool. It checks, in order: the TubeScan
 * quick support file, the TeamViewer quick support file, and the InstallationDirectory value under
 * the TeamViewer key in HKLM. It returns null when none gives a result or when an exception
 * occurs.
 */
using System;
using AuxiliaryFunctions.IO;
using Microsoft.Win32;
using System.IO;

namespace TubeSystem
{
    public static class nqTeamViewer
    {
        public class Parameters
        {
            public string InstallationDirectory;
        }
        public static nqTeamViewer.Parameters GetParameters()
        {
            // The file checks come first, so a local quick support executable is used even when
            // the registry also has an installation entry.
            if (File.Exists(Files.TubeScanQuickSupport))
            {
                return
                    new nqTeamViewer.Parameters() {
                        InstallationDirectory = Path.GetDirectoryName(Files.TubeScanQuickSupport)
                    };
            }
            if (File.Exists(Files.TeamViewerQuickSupport))
            {
                return
                    new nqTeamViewer.Parameters() {
                        InstallationDirectory = Path.GetDirectoryName(Files.TeamViewerQuickSupport)
                    };
            }
            try
            {
                // On a 64-bit OS the key is read from Wow6432Node, the 32-bit registry view.
                string strSubKey = (Environment.Is64BitOperatingSystem == true ? "SOFTWARE\\Wow6432Node\\TeamViewer" : "SOFTWARE\\TeamViewer");
                RegistryKey rkTeamViewerKey = Registry.LocalMachine.OpenSubKey(strSubKey);
                if (rkTeamViewerKey == null)
                    return null;
                object objDirectory = rkTeamViewerKey.GetValue("InstallationDirectory");
                if (objDirectory != null)
                    return
                        new nqTeamViewer.Parameters() {
                            InstallationDirectory = objDirectory as string
                        };
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
