/*
 * Reads the simulated-camera flag and directory from appSettings on every access; a missing or
 * non-boolean flag makes bool.Parse throw.
 */
using System.Configuration;

namespace JalbeNix.Vision.Settings
{
    public static class SimuCamSettings
    {
        public static bool IsEnabled => bool.Parse(ConfigurationManager.AppSettings["SimuCamEnabled"]);

        public static string Directory => ConfigurationManager.AppSettings["SimuCamDirectory"];
    }
}
