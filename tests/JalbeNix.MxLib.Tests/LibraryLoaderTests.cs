/*
 * Tests how JalbeNix.MxLib.dll behaves when LibraryService loads it from beside the test exe,
 * under different MIL_Path values and licence features. Each test makes the exe the entry
 * assembly, clears MIL_Path and sends all NLog output to an in-memory target. It may then put a
 * mil.dll copied from NLog.dll into a MIL_Path folder and register a licence signed with a per-run
 * RSA key. Results are read from the logged lines, formatted as level, message and exception type,
 * so the assertions depend on that layout. Dispose clears MIL_Path again and unregisters the
 * services.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Brilato.Licensing;
using JalbeNix.LibraryLoader;
using JalbeNix.ServiceRegistry;
using NLog;
using NLog.Config;
using NLog.Targets;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.MxLib.Tests
{
    /// <summary>
    /// JalbeNix.MxLib as the program loads it: LibraryService finds JalbeNix.MxLib.dll beside the
    /// program and calls Load on LibraryLoader.Instance. MIL here is the Matrox stand-in (no runtime).
    /// </summary>
    public class LibraryLoaderTests : IDisposable
    {
        private static readonly string s_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MxLib.Tests", Guid.NewGuid().ToString("N"))).FullName;
        private static readonly RSACryptoServiceProvider s_Key = new RSACryptoServiceProvider(1024);
        private static readonly string s_PublicKey = Path.Combine(s_Dir, "test.public");
        /// <summary>
        /// The exact path the log assertions compare against, in the folder of the running test
        /// exe.
        /// </summary>
        private static readonly string s_MxLib = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestProgram).Assembly.CodeBase).LocalPath), "JalbeNix.MxLib.dll");
        /// <summary>
        /// exception:format=Type puts only the exception type name in the third field. For example,
        /// "Warn|Error loading camera driver &lt;path&gt;|System.DllNotFoundException".
        /// </summary>
        private readonly MemoryTarget m_Log = new MemoryTarget { Layout = "${level}|${message}|${exception:format=Type}" };
        private LicenceService m_Licence;
        private LibraryService m_Service;

        static LibraryLoaderTests()
        {
            File.WriteAllText(s_PublicKey, s_Key.ToXmlString(false));
        }

        private class LicenceService : LicenseServiceImpl, IService
        {
            public LicenceService(string file) : base(file, LicenseFactory.ReadLicense(file, s_PublicKey), new[] { "sn1" })
            {
                this.Register();
            }

            public ServiceType ServiceType => ServiceType.License;
        }

        public LibraryLoaderTests()
        {
            TestProgram.StartAsEntryAssembly();
            // Environment variables are process-wide, so a value left by another test would change
            // what the loader finds. Clearing it makes "not installed" the default case.
            Environment.SetEnvironmentVariable("MIL_Path", null);
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(m_Log);
            // Replacing the configuration routes every level to this test's memory target, so
            // lines from earlier tests' targets do not mix in.
            LogManager.Configuration = config;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MIL_Path", null);
            m_Licence?.Unregister();
            m_Service?.Unregister();
        }

        /// <summary>
        /// A licence for serial number "sn1" with the given features, signed with the test's own key.
        /// </summary>
        private void RegisterLicence(Licenses feature)
        {
            string file = Path.Combine(s_Dir, Guid.NewGuid().ToString("N") + "_TubeScanLicense.txt");
            ILicenseCreation creation = LicenseFactory.CreateLicense(file, s_Key.ExportParameters(true));
            creation.LicenseIDs.Add("sn1");
            // DateTime.MaxValue keeps the feature from expiring while the test runs.
            creation.AddLicense(feature, DateTime.MaxValue, "test", "test");
            creation.Store();
            m_Licence = new LicenceService(file);
            Assert.True(m_Licence.IsValid);
        }

        /// <summary>
        /// MIL_Path pointing at a folder with a mil.dll (a copy of NLog.dll, for a file version).
        /// </summary>
        private static string InstallMil()
        {
            string dir = Directory.CreateDirectory(Path.Combine(s_Dir, Guid.NewGuid().ToString("N"))).FullName;
            string milDll = Path.Combine(dir, "mil.dll");
            // NLog.dll is copied because it is a real file carrying version information, which
            // InstalledDriverVersion reports.
            File.Copy(typeof(LogManager).Assembly.Location, milDll);
            // Set only after the copy, so the folder already holds mil.dll whenever the variable
            // is read.
            Environment.SetEnvironmentVariable("MIL_Path", dir);
            return milDll;
        }

        private void InitializeLibraryService()
        {
            m_Service = new LibraryService();
            m_Service.Initialize();
            Assert.True(m_Service.Initialized);
            // The trailing "|" matches an empty exception field, so the load line must have been
            // logged with no exception attached.
            Assert.Contains($"Info|Loading assembly {s_MxLib}|", m_Log.Logs);
        }

        [Fact]
        public void LibraryService_LoadsMxLibBesideTheProgram_AndLeavesMilAloneWhenMilIsNotInstalled()
        {
            RegisterLicence(Licenses.MilFull);

            InitializeLibraryService();
            m_Service.UnloadLibraries();

            // With MIL_Path unset, no warning is expected even though the licence grants MilFull.
            Assert.DoesNotContain(m_Log.Logs, l => l.StartsWith("Warn|"));
        }

        [Fact]
        public void LibraryService_WithMilInstalledAndLicensed_LogsTheMissingMilRuntimeAndSkipsMxLib()
        {
            InstallMil();
            RegisterLicence(Licenses.MilLite);

            InitializeLibraryService();
            m_Service.UnloadLibraries();

            // With MIL_Path set and a MIL licence, the library is expected to fail with
            // DllNotFoundException. That failure is logged as a warning, while Initialize above
            // still reports the service initialized.
            Assert.Contains($"Warn|Error loading camera driver {s_MxLib}|System.DllNotFoundException", m_Log.Logs);
        }

        [Fact]
        public void LibraryService_WithMilInstalledButNoMilLicence_DoesNotStartMil()
        {
            InstallMil();
            // The licence grants only NumberRecognition, so MIL is installed but not licensed.
            RegisterLicence(Licenses.NumberRecognition);

            InitializeLibraryService();

            Assert.DoesNotContain(m_Log.Logs, l => l.StartsWith("Warn|"));
        }

        [Fact]
        public void InstalledDriverVersion_IsTheVersionOfMilDllInMilPath_OrNullWhenNotInstalled()
        {
            // The constructor cleared MIL_Path and InstallMil has not run yet, so no version is
            // expected.
            Assert.Null(LibraryLoader.Instance.InstalledDriverVersion);

            string milDll = InstallMil();
            FileVersionInfo version = LibraryLoader.Instance.InstalledDriverVersion;

            Assert.Equal(milDll, version.FileName);
            // The version must equal the copied file's own, showing it is read from the mil.dll
            // found through MIL_Path.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(LogManager).Assembly.Location).FileVersion, version.FileVersion);
        }
    }
}
