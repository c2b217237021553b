using System;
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
    }
}
