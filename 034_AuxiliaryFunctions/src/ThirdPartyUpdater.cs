using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace AuxiliaryFunctions
{
    /// <summary>
    /// Third-party software TubeScan needs on the PC.
    /// </summary>
    public static class ThirdPartyUpdater
    {
        private const string VC_RUNTIME_KEY = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";

        /// <summary>
        /// The installed Visual C++ redistributable (x64) as Major.Minor.Bld.Rbld from its
        /// registry key; null when it is not installed.
        /// </summary>
        public static Version ReadRedistributableVersion()
        {
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(VC_RUNTIME_KEY))
            {
                if (key == null || !(key.GetValue("Installed") is int installed) || installed != 1)
                    return null;
                return new Version((int)key.GetValue("Major"), (int)key.GetValue("Minor"), (int)key.GetValue("Bld"), (int)key.GetValue("Rbld"));
            }
        }

        /// <summary>
        /// Installs the Visual C++ redistributable shipped next to the program (vc_redist.x64.exe)
        /// when none is installed or the installed one is older than the shipped one; true when
        /// it was installed (the program should then be started again). Off Windows the runtime
        /// is not used, so nothing is installed.
        /// </summary>
        public static bool Update()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;
            var installer = Path.Combine(IO.Directories.PathAssembly, "vc_redist.x64.exe");
            if (!File.Exists(installer))
                return false;
            var shipped = new Version(FileVersionInfo.GetVersionInfo(installer).FileVersion);
            var installed = ReadRedistributableVersion();
            if (installed != null && installed >= shipped)
                return false;
            using (var process = Process.Start(installer, "/install /quiet /norestart"))
            {
                process.WaitForExit();
            }
            return true;
        }
    }
}
