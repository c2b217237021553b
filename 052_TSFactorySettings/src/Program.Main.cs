using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.Services;
using Brilato.Core.Services.SerialNumbers;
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
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // TubeScan's command server port, given to TubeScan as to this tool: /CommandPort:N.
            Arguments.Instance.AddArgument(TubeScanArguments.CommandPort).EvaluateArguments(args);
            var commandPort = Arguments.Instance[TubeScanArguments.CommandPort];
            RegisterServices(commandPort.IsSet ? int.Parse(commandPort.Values[0]) : 0);

            LicenseFactory.FindPrivateKeyFile(out PrivateKey);

            Application.Run(new frmMainForm());
        }

        /// <summary>
        /// The services and settings the forms read, the settings loaded from the config folder.
        /// </summary>
        internal static void RegisterServices(int commandPort)
        {
            SettingsService.Register();
            new StorageService();
            new SerialNumberService();
            new FactoryService(commandPort);
            new NullStatusMessageService();
            new HardwareSettings().Register();
            new StripeCameraSettings().Register();
            new InspectionSettings().Register();
            new DistortionOffsetSettings().Register();
            new StrobeIlluminationSettings().Register();
            new ScanModeInspectionSettings().Register();
            new ExtensionSettings().Register();
            new GarroVanSettings().Register();
            ServiceExtensions.Services.Initialize();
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
