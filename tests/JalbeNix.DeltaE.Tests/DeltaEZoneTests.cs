/*
 * Tests the deltaE zone results and zone settings. It checks the CSV lines and defect flags of a
 * ViewableInspectionResult, copying and clearing one through Assign, and the registry key the zone
 * settings are found under. It also checks an XML round trip whose equal zones raise no change,
 * and the millimetre centre a zone gets from the distortion and hardware settings.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.Data;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.DeltaE.Tests
{
    /// <summary>
    /// The parts of the deltaE feature that run without WPF: zone results and the zone settings.
    /// The service, the system settings (WPF colours in IDeltaESystemSettings), the editor and the
    /// zone processing on the WPF reference image need PresentationCore.
    /// </summary>
    public class DeltaEZoneTests
    {
        /// <summary>
        /// Builds a zone whose millimetre centre is one tenth of its pixel centre, with fixed
        /// colour strings.
        /// </summary>
        private static DeltaEZoneData Zone(double x, double y, string rgb) => new DeltaEZoneData
        {
            Center = new Point(x, y),
            Center_mm = new Point(x / 10, y / 10),
            ProcessingColorOnReferenceImage = rgb,
            ProcessingLabColorOnReferenceImage = "L=53.2 a=80.1 b=67.2"
        };

        [Fact]
        public void ZoneResult_AboveThreshold_IsADefectWrittenToTheCsvLine()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture makes the decimal separator a point in the CSV text and in Data;
            // the previous culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var defect = new ViewableInspectionResult { ID = 3, DeltaE = 2.456, DefectCode = DeltaEDefectType.OutOfTolerance };
                var good = new ViewableInspectionResult { ID = 4, DeltaE = 0.5, DefectCode = DeltaEDefectType.Success };

                // After a leading separator, the ID and the code name, DeltaE 2.456 is written
                // with two decimals as 2.46, and 0.5 as 0.50.
                Assert.Equal(";3;OutOfTolerance;2.46", defect.CreateCsvString(3));
                Assert.Equal(";4;Success;0.50", good.CreateCsvString(4));
                Assert.True(defect.IsDefect && defect.HasError);
                Assert.False(good.IsDefect || good.HasError);
                Assert.Equal(InspectionDefectType.DeltaEDefect, defect.InspectionDefectType);
                // Data keeps the unrounded value.
                Assert.Equal("2.456", defect.Data);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HistoryEntry_TakesOverDeltaEAndCode_EmptyEntryClearsIt()
        {
            var entry = new ViewableInspectionResult();
            Assert.True(entry.IsEmpty);

            entry.Assign(new ViewableInspectionResult { ID = 2, Repeat = 9, DeltaE = 3.1, DefectCode = DeltaEDefectType.OutOfTolerance });
            // Assign copies the ID, Repeat and DeltaE, and the defect flag follows the copied
            // code.
            Assert.Equal((2, 9, 3.1, true), (entry.ID, entry.Repeat, entry.DeltaE, entry.IsDefect));

            // Assigning an empty result over a filled one leaves the entry empty again.
            entry.Assign(new ViewableInspectionResult());
            Assert.True(entry.IsEmpty);
            Assert.False(entry.IsDefect);
        }

        [Fact]
        public void ZoneSettings_AreFoundUnderTheKeyTheServiceLooksUp()
        {
            Isolated.Run(() =>
            {
                Fake.Settings(SettingsType.ScanModeInspection, typeof(IScanModeInspectionSetting));
                var storage = Fake.Of(typeof(IStorage)).Proxy;
                Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage);
                var zones = new DeltaEZoneSettings();
                // The zone settings and the settings service are registered before Initialize.
                // Afterwards the static Instance and the DeltaEZones entry must both be this same
                // object.
                zones.Register();
                SettingsService.Register();
                ServiceExtensions.Services.Initialize();

                Assert.Same(zones, DeltaEZoneSettings.Instance);
                Assert.Same(zones, ServiceExtensions.Settings[SettingsType.DeltaEZones]);
            });
        }

        [Fact]
        public void ZoneSettings_WrittenAndReadBack_KeepTheZonesAndCountAsUnchanged()
        {
            var settings = new DeltaEZoneSettings { Zones = new List<IDeltaEZoneData> { Zone(100, 40, "#FFFF0000"), Zone(300, 80, "#FF00FF00") } };
            // A GUID in the name keeps repeated or parallel runs from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), "DeltaEZoneSettings_" + System.Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                CustomXmlSerializer.SerializeToFile(settings, file, 1, "DeltaEZoneSettings", FileOptions.None);
                // Maps the interface to DeltaEZoneData so the Zones entries can be created when
                // the file is read back.
                CustomXmlDeserializer.AddTypeMapping<DeltaEZoneData>(typeof(IDeltaEZoneData));
                var read = CustomXmlDeserializer.DeserializeTypeFile<DeltaEZoneSettings>(file);

                Assert.Equal(2, read.Zones.Count);
                Assert.True(((DeltaEZoneData)read.Zones[1]).Equals((DeltaEZoneData)settings.Zones[1]));

                var changes = new List<string>();
                settings.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                // Assigning a list of equal zones raises no PropertyChanged.
                settings.Zones = read.Zones;
                Assert.Empty(changes);

                // The same zones in swapped order count as a change, so order matters in the
                // comparison.
                settings.Zones = new List<IDeltaEZoneData> { read.Zones[1], read.Zones[0] };
                Assert.Equal(new[] { "Zones" }, changes);
            }
            finally
            {
                // File.Delete does not throw for a missing file, so cleanup also works when
                // serialization failed before creating it.
                File.Delete(file);
            }
        }

        [Fact]
        public void ZoneData_IsCalibratedOnlyOnceItsMillimetreCentreIsSet()
        {
            Isolated.Run(() =>
            {
                // The distortion call returns its first argument times 0.1, and the resolution is
                // 0.2 mm. Pixel centre (100, 40) therefore becomes (10, 8): x from 100 × 0.1 and y
                // from 40 × 0.2.
                Fake.Service(ServiceType.Distortion, typeof(IDistortionService))
                    .Calls("GetAbsolutePositionInsideMM", a => (double)a[0] * 0.1);
                Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("StripeCameraResolutionMM", 0.2);
                SettingsService.Register();
                ServiceExtensions.Services.Initialize();

                var zone = new DeltaEZoneData { Center = new Point(100, 40) };
                Assert.False(zone.IsCalibrated);
                // Before calibration, two zones with the same pixel centre are not equal.
                Assert.False(zone.Equals(new DeltaEZoneData { Center = new Point(100, 40) }));

                zone.SetMillimeterCoordinates();

                Assert.True(zone.IsCalibrated);
                Assert.Equal(new Point(10, 8), zone.Center_mm);
            });
        }
    }
}
