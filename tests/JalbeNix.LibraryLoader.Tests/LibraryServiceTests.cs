/*
 * Tests LibraryService against a real library folder. Each test makes the test exe the entry
 * assembly and may register a freshly signed licence for serial "sn1". It then initializes a new
 * LibraryService and checks the calls that TestLib's loader recorded. Licences are signed with a
 * per-run RSA key whose public half the static constructor saves once, before any licence is read.
 * Dispose empties the recorded calls and unregisters both services, so each test starts with an
 * empty call list and no leftover services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using NLog;
using NLog.Config;
using NLog.Targets;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.LibraryLoader.Tests
{
    public class LibraryServiceTests : IDisposable
    {
        /// <summary>
        /// A new GUID folder under the temp path keeps this run's licence and key files apart from
        /// other runs. It is created when the class is first touched and is not deleted here.
        /// </summary>
        private static readonly string s_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "LibraryLoader.Tests", Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// 1024 bits keeps key generation quick. The private half signs licences in
        /// RegisterLicence, and the public half saved beside them verifies them.
        /// </summary>
        private static readonly RSACryptoServiceProvider s_Key = new RSACryptoServiceProvider(1024);
        private static readonly string s_PublicKey = Path.Combine(s_Dir, "test.public");
        private LicenceService m_Licence;
        private LibraryService m_Service;

        /// <summary>
        /// Runs before any instance is made, so the public key file exists before LicenceService
        /// reads a licence against it.
        /// </summary>
        static LibraryServiceTests()
        {
            // false exports only the public parameters, so the file cannot be used to sign.
            File.WriteAllText(s_PublicKey, s_Key.ToXmlString(false));
        }

        /// <summary>
        /// The loaded licence, registered as the program's licence service does.
        /// </summary>
        private class LicenceService : LicenseServiceImpl, IService
        {
            /// <summary>
            /// The base constructor reads the licence and checks it against the saved public key
            /// for serial "sn1". Register puts the instance into the service registry as soon as it
            /// is built.
            /// </summary>
            public LicenceService(string file) : base(file, LicenseFactory.ReadLicense(file, s_PublicKey), new[] { "sn1" })
            {
                this.Register();
            }

            public ServiceType ServiceType => ServiceType.License;
        }

        /// <summary>
        /// A licence for serial number "sn1", signed with the test's own (small, quick) key pair.
        /// </summary>
        private void RegisterLicence()
        {
            // A unique name per call means two tests never read each other's licence file.
            string file = Path.Combine(s_Dir, Guid.NewGuid().ToString("N") + "_TubeScanLicense.txt");
            ILicenseCreation creation = LicenseFactory.CreateLicense(file, s_Key.ExportParameters(true));
            creation.LicenseIDs.Add("sn1");
            creation.Store();
            m_Licence = new LicenceService(file);
            // Fails the test here if signing or reading went wrong, instead of later as a puzzling
            // load result.
            Assert.True(m_Licence.IsValid);
        }

        /// <summary>
        /// The calls TestLib.dll's loader got, once LibraryService has loaded it.
        /// </summary>
        private static List<string> Calls => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "TestLib")?
            .GetType("TestLib.TestLoader").GetProperty("Calls").GetValue(null) as List<string> ?? new List<string>();

        public LibraryServiceTests()
        {
            // The loader searches beside the entry assembly, so every test needs the exe running
            // as the program; doing it in the constructor runs it before each test.
            TestProgram.StartAsEntryAssembly();
        }

        public void Dispose()
        {
            // TestLib stays loaded in the AppDomain, so its static call list survives from test to
            // test and must be emptied here.
            Calls.Clear();
            m_Licence?.Unregister();
            m_Service?.Unregister();
        }

        [Fact]
        public void Initialize_WithLicence_LoadsTheLibBesideTheProgram_AndUnloadLibrariesUnloadsIt()
        {
            RegisterLicence();
            m_Service = new LibraryService();

            m_Service.Initialize();
            Assert.True(m_Service.Initialized);
            Assert.Same(m_Service, ServiceAccess.LibraryService);
            // Exactly one "Load" shows TestLib.dll was found beside the program and loaded once.
            Assert.Equal(new[] { "Load" }, Calls);

            ServiceAccess.LibraryService.UnloadLibraries();
            Assert.Equal(new[] { "Load", "Unload" }, Calls);
        }

        [Fact]
        public void Initialize_SkipsAndLogsALibThatFailsToLoad()
        {
            var log = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            LogManager.Configuration = config;
            // The file goes beside the test exe, the folder the loader searches, and its name ends
            // in Lib.dll like the real libraries.
            string broken = Path.Combine(Path.GetDirectoryName(new Uri(typeof(TestProgram).Assembly.CodeBase).LocalPath), "BrokenLib.dll");
            // Plain text, so loading it as an assembly fails.
            File.WriteAllText(broken, "not an assembly");
            RegisterLicence();
            m_Service = new LibraryService();
            // finally deletes the broken file even if Initialize throws, so later tests do not
            // meet it.
            try
            {
                m_Service.Initialize();
            }
            finally
            {
                File.Delete(broken);
            }

            Assert.True(m_Service.Initialized);
            Assert.Equal(new[] { "Load" }, Calls);
            // The layout set above gives "level|message", so the warning must name the broken
            // file's full path.
            Assert.Contains($"Warn|Error loading camera driver {broken}", log.Logs);
        }

        [Fact]
        public void Initialize_WithoutLicence_StaysUninitializedAndLoadsNothing()
        {
            // No licence is registered in this test, so Initialize is expected to leave the
            // service uninitialized.
            m_Service = new LibraryService();

            m_Service.Initialize();
            Assert.False(m_Service.Initialized);
            // UnloadLibraries is expected to work on an uninitialized service and to cause no
            // loader call.
            m_Service.UnloadLibraries();
            Assert.Empty(Calls);
        }
    }
}
