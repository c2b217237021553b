/*
 * Checks the licence-based mode and feature queries against real signed licences. A static
 * constructor makes one key pair in a fresh temporary directory. Licence writes a licence file for
 * serial "sn1" with the requested features and reads it back through the licensing code into a
 * LicenseServiceImpl. Each test then compares the boolean answers of the extension queries with
 * the expected combinations.
 */
using System;
using System.IO;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Licensing;
using Xunit;

namespace JalbeNix.ServiceRegistry.Tests
{
    public class LicenseServiceExtensionsTests
    {
        /// <summary>
        /// A new GUID per load of the class, so key and licence files never mix with those of an
        /// earlier run.
        /// </summary>
        private static readonly string s_Dir = Path.Combine(Path.GetTempPath(), "ServiceRegistry.Tests", Guid.NewGuid().ToString("N"));
        private static readonly string s_PrivateKey = Path.Combine(s_Dir, "test.private");
        private static readonly string s_PublicKey = Path.Combine(s_Dir, "test.public");

        /// <summary>
        /// Runs once before any test builds a licence, so the key pair exists by the time Licence
        /// signs and reads one.
        /// </summary>
        static LicenseServiceExtensionsTests()
        {
            Directory.CreateDirectory(s_Dir);
            LicenseFactory.CreateKeys(s_PrivateKey, s_PublicKey);
        }

        /// <summary>
        /// A licence signed with the test's own key pair for serial number "sn1", read back and
        /// checked by the licensing code.
        /// </summary>
        private static ILicenseService Licence(DateTime validTill, params Licenses[] features)
        {
            // Each licence gets its own file name, so licences built in the same test do not
            // overwrite each other.
            string file = Path.Combine(s_Dir, Guid.NewGuid().ToString("N") + "_TubeScanLicense.txt");
            ILicenseCreation creation = LicenseFactory.CreateLicense(file, s_PrivateKey);
            // The serial written here matches the one handed to LicenseServiceImpl below; IsValid
            // is asserted for that pairing.
            creation.LicenseIDs.Add("sn1");
            foreach (var feature in features) creation.AddLicense(feature, validTill, "test", "P-1");
            creation.Store();
            var service = new LicenseServiceImpl(file, LicenseFactory.ReadLicense(file, s_PublicKey), new[] { "sn1" });
            Assert.True(service.IsValid);
            return service;
        }

        /// <summary>
        /// DateTime.MaxValue gives features that never expire.
        /// </summary>
        private static ILicenseService Licence(params Licenses[] features) => Licence(DateTime.MaxValue, features);

        /// <summary>
        /// The tuple order (rewinder, running workflow, press-or-archiver, archiver) is the order
        /// the expected tuples below use.
        /// </summary>
        private static (bool Rewinder, bool Running, bool PressOrArchiver, bool Archiver) Modes(ILicenseService l) =>
            (l.IsQLinkRewinder(), l.IsRunningWorkflow(), l.IsQLinkPressOrArchiver(), l.IsQLinkArchiver());

        [Fact]
        public void QLinkModes_FollowTheLicensedFeatures_AndTheRewinderSwitchOverridesTheArchiverFeature()
        {
            // Q100 with the Archiver feature is a press setup; Q100 alone is a rewinder;
            // Q100_Running also turns on archiver mode; no feature at all still counts as
            // press-or-archiver.
            var press = Licence(Licenses.QLink_Q100, Licenses.QLink_Archiver);
            Assert.Equal((false, true, true, false), Modes(press));
            Assert.Equal((true, false, false, false), Modes(Licence(Licenses.QLink_Q100)));
            Assert.Equal((false, true, true, true), Modes(Licence(Licenses.QLink_Q100_Running)));
            Assert.Equal((false, false, true, false), Modes(Licence()));

            // The press service was built before the switch was evaluated, yet its modes change
            // below, so the queries read the command-line switch each time they are called.
            Arguments.Instance.AddArgument(TubeScanArguments.QLinkRewinder);
            Arguments.Instance.EvaluateArguments(new[] { "/QLinkRewinder" });

            Assert.Equal((true, false, true, false), Modes(press));
        }

        [Fact]
        public void FeatureModes_NeedAllTheirFeatures_AndAnExpiredFeatureCountsAsMissing()
        {
            // TS3_Pro enables multi-monitor support; dynamic rollmap also needs
            // TS_DynamicDataCorrection, and distance monitoring also needs QLink_OpenSplices.
            var pro = Licence(Licenses.TS3_Pro, Licenses.TS_DynamicDataCorrection);
            Assert.Equal((true, true, false), (pro.IsMultiMonitorSupportEnabled(), pro.IsDynamicRollmapEnabled(), pro.IsDistanceMonitoringEnabled()));

            var distance = Licence(Licenses.TS3_Pro, Licenses.QLink_OpenSplices);
            Assert.Equal((true, false, true), (distance.IsMultiMonitorSupportEnabled(), distance.IsDynamicRollmapEnabled(), distance.IsDistanceMonitoringEnabled()));

            Assert.True(Licence(Licenses.QLink_Press).IsMultiMonitorSupportEnabled());
            // The licence is still valid (Licence asserts IsValid), but features that ran out
            // yesterday are treated as absent.
            var expired = Licence(DateTime.Today.AddDays(-1), Licenses.TS3_Pro, Licenses.TS_DynamicDataCorrection);
            Assert.Equal((false, false), (expired.IsMultiMonitorSupportEnabled(), expired.IsDynamicRollmapEnabled()));
        }
    }
}
