/*
 * Exercises the Brilato.Core settings plumbing against a private temp folder: XML type mappings,
 * reloading settings from that folder, values derived from hardware and scan mode settings,
 * encoder offset limits and the PDF report setup. Each registry test runs its body on its own
 * thread via OnOwnRegistry. It then registers a storage service proxy whose system and job
 * storages are DirectoryStorage over m_Dir and m_Dir/job, registers the settings objects,
 * registers SettingsService last and calls Services.Initialize. Initialize loads each settings
 * type from TypeName.xml when that file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using Brilato.Core.SystemSettings;
using Castle.DynamicProxy;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace Brilato.Core.Tests
{
    public partial class CoreTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, which
        /// Dispose removes with its contents.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "BrilatoCoreTests_" + Guid.NewGuid().ToString("N"));

        public CoreTests()
        {
            // The job storage points here, so this folder must exist even when it holds no files.
            Directory.CreateDirectory(Path.Combine(m_Dir, "job"));
        }

        public void Dispose()
        {
            Directory.Delete(m_Dir, true);
        }

        [Fact]
        public void TypeMappingsLetSettingsWithAnInterfaceTypedMemberDeserialize()
        {
            // Stabilization is declared as IImageStabilization and stored without a type name.
            string file = Path.Combine(m_Dir, "EagleViewCameraImageSettings.xml");
            File.WriteAllText(file, "<CameraImage DocumentVersion=\"1\" type=\"JalbeNix.EagleView.Settings.CameraImage.EagleViewCameraImageSettings\">"
                + "<Stabilization><NumberOfColumns>128</NumberOfColumns></Stabilization></CameraImage>");

            // The throwing check must come first: once InitializeTypeMappings has run, the same
            // file deserializes.
            Assert.Throws<CustomXmlException>(() => CustomXmlDeserializer.DeserializeTypeFile<EagleViewCameraImageSettings>(file));

            StandardXMLTypeMapping.InitializeTypeMappings();

            Assert.Equal(128, CustomXmlDeserializer.DeserializeTypeFile<EagleViewCameraImageSettings>(file).Stabilization.NumberOfColumns);
        }

        [Fact]
        public void ReInitFromDirectoryReloadsSystemSettingsOnlyWhenTheDefaultConfigurationChanged()
        {
            OnOwnRegistry(() =>
            {
                // The file must exist before Initialize, so that the initial load reads exactly
                // one mode.
                WriteScanModes("NORMAL");
                var modes = new ScanModeInspectionSettings();
                RegisterStorage();
                modes.Register();
                SettingsService.Register();
                Assert.True(ServiceExtensions.Services.Initialize());
                Assert.Equal(new[] { "NORMAL" }, modes.Keys);

                // A compatibility update rewrites the file in the configuration directory.
                WriteScanModes("NORMAL", "REFLECTIVE_BRIGHTFIELD");

                // With false as the first argument the changed file is not read again, so the keys
                // stay as first loaded.
                Core.ReInitFromDirectory(false, false);
                Assert.Equal(new[] { "NORMAL" }, modes.Keys);

                Core.ReInitFromDirectory(true, false);
                Assert.Equal(new[] { "NORMAL", "REFLECTIVE_BRIGHTFIELD" }, modes.Keys);
                // The reload fills the already registered object instead of registering a new one,
                // so references held elsewhere see the new keys.
                Assert.Same(modes, ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.ScanModeInspection]);
            });
        }

        [Fact]
        public void RegisteredHardwareAndScanModeSettingsAnswerThroughTheContracts()
        {
            OnOwnRegistry(() =>
            {
                RegisterSettings(0);
                // Cast as the programs do (ImageProcessingTool Camera.Initialization.cs, TubeScan TubeScanMain.StripesAndCamera.cs).
                var hardware = (IHardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware];
                var scanMode = (IScanModeInspectionSetting)ServiceExtensions.Settings[SettingsType.ScanModeInspection];
                scanMode.SetPadding(1, 10, 1000);

                // The RegisterSettings values give 3 expected cameras and a traversing camera, and
                // the test expects 2 stripe cameras and "TC", the last serial, as the traversing
                // one.
                Assert.Equal(2, hardware.NumberOfStripeCamerasExpected);
                Assert.Equal("TC", hardware.CameraSerialNumberOfTraversingCamera);
                Assert.Equal(0.1, scanMode.StripeCamera_EncoderResolution_mm, 9);   // 0.05 mm * multiplier 2
                Assert.Equal(52, scanMode.StripeCamera_EncoderStripeHeightWithOffset_pulses);   // 5 mm / 0.1 mm + 2
                Assert.Equal(60, scanMode.CameraStripeHeight_lines);   // 5 mm * 1.2 / 0.1 mm
                Assert.Equal(new[] { 0, 1000 }, scanMode.StripeWidthNumberOfUsedPixels);
                Assert.Equal(8, scanMode.StripeWidthTotalNumberOfUnusedPixels);   // 1000 aligned to 1008
            });
        }

        [Fact]
        public void EncoderOffsetIsLimitedByTheStripeHeightRegisterOfTheController()
        {
            OnOwnRegistry(() =>
            {
                var scanMode = RegisterSettings(2);
                // At firmware revision 2 the limits are 1 and 255 minus the stripe height of 50
                // pulses, that is 5 mm over 0.1 mm. So 300 becomes 205, -60 becomes -49, and 7 is
                // inside the range and stays.
                Assert.Equal(255 - 50, scanMode.LimitEncoderOffsetPulses(300));
                Assert.Equal(1 - 50, scanMode.LimitEncoderOffsetPulses(-60));
                Assert.Equal(7, scanMode.LimitEncoderOffsetPulses(7));
                ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).FirmwareRevision = 3;
                Assert.Equal(1023 - 50, scanMode.LimitEncoderOffsetPulses(2000));
            });
        }

        [Fact]
        public void RollReportDataHoldsTheStrobeIlluminationAndTheSettingNames()
        {
            OnOwnRegistry(() =>
            {
                RegisterStorage();
                var strobe = new StrobeIlluminationSettings();
                strobe.Register();
                new HRDefectInspectionSettings().Register();
                new HRLightInspectionSettings().Register();
                new HRColorInspectionSettings().Register();
                var io = new IOControlSettings();
                io.Register();
                SettingsService.Register();
                Assert.True(ServiceExtensions.Services.Initialize());
                // Set after Initialize, so the report has to read the current value and not the
                // loaded one.
                io.InspectionDefectSize = LaneDefectSize.Medium;

                var setup = PdfReport.PdfReportSetup.Generate(17, true);

                var info = setup.InspectionInfo;
                Assert.Equal(("HRDefectInspection", "HRLightInspection", "HRColorInspection", (int)LaneDefectSize.Medium),
                    (info.DefectInspectionSettingName, info.LightInspectionSettingName, info.ColorInspectionSettingName, info.DefectSize));
                // No reference image is set up in this test, so the setup carries none.
                Assert.Null(setup.ReferenceImageWithExclusionRegions);
                // The report setup must hold the registered strobe object itself, not a copy.
                Assert.Same(strobe, setup.IIlluminationSettings);
            });
        }

        void RegisterStorage()
        {
            // Cleared before the storage proxy is registered.
            ServiceExtensions.NoStorageSystem = false;
            // Property getters are intercepted under their accessor names "get_X", so each entry
            // answers one property of IStorageService.
            var storage = ProxyOf<IStorageService>(new Dictionary<string, object>
            {
                { "get_ServiceType", ServiceType.Storage }, { "get_Initialized", true },
                { "get_SystemStorage", new DirectoryStorage(m_Dir, StoreIn.System) },
                { "get_JobStorage", new DirectoryStorage(Path.Combine(m_Dir, "job"), StoreIn.Job) },
            });
            storage.Register();
        }

        ScanModeInspectionSettings RegisterSettings(int firmwareRevision)
        {
            RegisterStorage();
            // The values are chosen for round numbers: a stripe camera resolution of 0.1 mm equals
            // the encoder resolution of 0.05 mm times multiplier 2.
            new HardwareSettings
            {
                ExpectedCameraCount = 3, TraversingCameraExpected = true, CameraSerialNumbers = new[] { "A", "B", "TC" }, FirmwareRevision = firmwareRevision,
                StripeCameraResolutionMM = 0.1, EncoderResolution_mm = 0.05, StripeCamera_EncoderResolution_multiplier = 2,
            }.Register();
            var modes = new ScanModeInspectionSettings
            {
                { "NORMAL", new nqScanModeInspectionSetting { PhysicalStripeHeight_mm = 5, HeightCompensationFactor = 1.2, StripeCamera_EncoderStripeOffset_pulses = 2 } },
            };
            // Modes must be registered before SettingsService, as every test here does, and
            // Initialize only runs after all registrations.
            modes.Register();
            SettingsService.Register();
            Assert.True(ServiceExtensions.Services.Initialize());
            return modes;
        }

        /// <summary>
        /// Writes the scan modes file under the type's name, in the format DirectoryStorage.Load
        /// reads back.
        /// </summary>
        void WriteScanModes(params string[] keys)
        {
            var modes = new ScanModeInspectionSettings();
            foreach (string key in keys)
            {
                modes.Add(key, new nqScanModeInspectionSetting { GlobalStripeOffset = 3 });
            }
            CustomXmlSerializer.SerializeToFile(modes, Path.Combine(m_Dir, "ScanModeInspectionSettings.xml"), 1, "ScanModeInspectionSettings", FileOptions.WriteThrough);
        }

        /// <summary>
        /// Under tests, registry and settings service are per thread.
        /// </summary>
        static void OnOwnRegistry(Action body)
        {
            // Written on the worker thread and read only after Join, so no locking is needed.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows on the test thread and keeps the original stack
            // trace. Without the catch, an exception on the worker thread would end the whole
            // process instead of failing the test.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// An implementation of T answering the given getters, defaults otherwise.
        /// </summary>
        static T ProxyOf<T>(Dictionary<string, object> answers) where T : class
        {
            // A proxy without a target sends every call to the interceptor, which is the only
            // source of return values.
            return new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Answers(answers));
        }

        class Answers : IInterceptor
        {
            readonly Dictionary<string, object> m_Answers;

            public Answers(Dictionary<string, object> answers)
            {
                m_Answers = answers;
            }

            public void Intercept(IInvocation invocation)
            {
                Type returnType = invocation.Method.ReturnType;
                // Without an answer, a value-type result gets its default, because Castle rejects
                // a null return for a value type. Reference-type and void results stay null.
                if (m_Answers.TryGetValue(invocation.Method.Name, out object value)) invocation.ReturnValue = value;
                else if (returnType.IsValueType && returnType != typeof(void)) invocation.ReturnValue = Activator.CreateInstance(returnType);
            }
        }

        /// <summary>
        /// A settings directory: a type is stored as TypeName.xml.
        /// </summary>
        class DirectoryStorage : IStorage, IStorageEventArgs
        {
            public DirectoryStorage(string directory, StoreIn type)
            {
                Directory = directory;
                StorageType = type;
            }

            public string Directory { get; }
            public StoreIn StorageType { get; }
            public bool IsValid => true;
            public IStorageEventArgs Info => this;

            public object Load(Type t, params object[] ctorArgs)
            {
                // The type is known only at run time, so the generic DeserializeTypeFile is closed
                // over t by reflection. A missing file gives null, and ctorArgs is not used.
                string file = Path.Combine(Directory, t.Name + ".xml");
                return File.Exists(file)
                    ? typeof(CustomXmlDeserializer).GetMethod("DeserializeTypeFile", new[] { typeof(string) }).MakeGenericMethod(t).Invoke(null, new object[] { file })
                    : null;
            }

            /// <summary>
            /// fileName is ignored: the file is always chosen by the type's name.
            /// </summary>
            public T Load<T>(string fileName, params object[] ctorArgs) where T : class => (T)Load(typeof(T));
            /// <summary>
            /// Saving is not supported, so any code path that writes settings throws here.
            /// </summary>
            public void Save(object toStore) => throw new NotSupportedException();
            public void Save(string fileName, object toStore) => throw new NotSupportedException();
        }
    }
}
