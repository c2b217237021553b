using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using GalveRen;
using JalbeNix.ServiceRegistry;

namespace TS_Factory_Settings
{
    static class Program
    {
        /// <summary>
        /// The private key licences are signed with (LicenseFactory.FindPrivateKeyFile: a
        /// tsKey.private on a removable drive or in Z:\Lizenzen that matches the licensing public
        /// key); default when none was found.
        /// </summary>
        public static RSAParameters PrivateKey;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SettingsService.Register();
            new NullStorageService().Register();
            new NullSerialNumberService();
            new NullStatusMessageService();
            new HardwareSettings().Register();
            new DistortionOffsetSettings().Register();
            new StrobeIlluminationSettings().Register();
            new ScanModeInspectionSettings().Register();
            new ExtensionSettings().Register();
            new GarroVanSettings().Register();
            ServiceExtensions.Services.Initialize();

            LicenseFactory.FindPrivateKeyFile(out PrivateKey);

            Application.Run(new frmMainForm());
        }

        /// <summary>
        /// Creates the Windows shortcut dir\name.lnk to target (WScript.Shell).
        /// </summary>
        public static void CreateShortcut(string name, string dir, string target)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(Path.Combine(dir, name + ".lnk"));
            shortcut.TargetPath = target;
            shortcut.WorkingDirectory = Path.GetDirectoryName(target);
            shortcut.Save();
        }
    }
}
