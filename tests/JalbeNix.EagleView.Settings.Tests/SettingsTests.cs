/*
 * Checks the EagleView settings classes in three ways. Each class is given changed values and must
 * come back unchanged from the XML serializer. Registered with the settings service, each must be
 * found by its SettingsType and be filled from system files and a job file. The sync LEDs must
 * keep a search range set before stripe camera settings are registered. Fake gives proxies with
 * fixed property values, and XmlStorage writes and reads the files in a directory unique to each
 * test instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Castle.DynamicProxy;
using JalbeNix.EagleView.Settings;
using JalbeNix.EagleView.Settings.CameraImage;
using JalbeNix.EagleView.Settings.StepperMotor;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.EagleView.Settings.Tests
{
    /// <summary>
    /// Stand-in for an interface: returns what it was told, defaults otherwise.
    /// </summary>
    public class Fake : IInterceptor
    {
        private static readonly ProxyGenerator s_Generator = new ProxyGenerator();
        /// <summary>
        /// Starts empty, so only the values passed to Of are answered.
        /// </summary>
        private readonly Dictionary<string, object> m_Answers = new Dictionary<string, object>();

        /// <summary>
        /// Returns the proxy itself, not the Fake, because the answers cannot change after
        /// creation.
        /// </summary>
        public static object Of(Type main, Type more, params (string, object)[] answers)
        {
            var fake = new Fake();
            foreach (var (property, value) in answers) fake.m_Answers["get_" + property] = value;
            return s_Generator.CreateInterfaceProxyWithoutTarget(main, new[] { more }, fake);
        }

        public void Intercept(IInvocation invocation)
        {
            // Values are returned as given. A delegate is returned as an object and not called.
            if (m_Answers.TryGetValue(invocation.Method.Name, out var value)) invocation.ReturnValue = value;
            else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
        }
    }

    /// <summary>
    /// A storage directory whose files are written and read by the XML serializer, one file per
    /// settings class as SaveAsAttribute names it.
    /// </summary>
    public class XmlStorage : IStorage, IStorageEventArgs
    {
        public XmlStorage(string directory, StoreIn type) { Directory = directory; StorageType = type; }

        public string Directory { get; }
        public StoreIn StorageType { get; }
        public bool IsValid => true;
        /// <summary>
        /// Answers its own info, because the class implements IStorageEventArgs itself.
        /// </summary>
        public IStorageEventArgs Info => this;
        /// <summary>
        /// The tests put system and job storage in one directory, so only the file name returned
        /// for StorageType separates their files.
        /// </summary>
        private string PathOf(Type t) => Path.Combine(Directory, SaveAsAttribute.GetFileName(t, StorageType));
        /// <summary>
        /// Writes the root element under the type's name, with version 1.
        /// </summary>
        public void Save(object toStore) => CustomXmlSerializer.SerializeToFile(toStore, PathOf(toStore.GetType()), 1, toStore.GetType().Name, FileOptions.None);
        /// <summary>
        /// Returns null when no file exists. The generic DeserializeTypeFile overload taking only a
        /// path is picked and closed over a type known only at run time.
        /// </summary>
        public object Load(Type t, params object[] ctorArgs) => File.Exists(PathOf(t))
            ? typeof(CustomXmlDeserializer).GetMethod("DeserializeTypeFile", new[] { typeof(string) }).MakeGenericMethod(t).Invoke(null, new object[] { PathOf(t) })
            : null;
        /// <summary>
        /// Loading and saving by file name is outside what these tests use.
        /// </summary>
        public void Save(string fileName, object toStore) => throw new NotSupportedException();
        public T Load<T>(string fileName, params object[] ctorArgs) where T : class => throw new NotSupportedException();
    }

    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and each theory row, so each gets its own
        /// directory, and Dispose removes it with all its files.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "EagleViewSettingsTests_" + Guid.NewGuid().ToString("N"));

        public SettingsTests() { Directory.CreateDirectory(m_Dir); }

        public void Dispose() { Directory.Delete(m_Dir, true); }

        /// <summary>
        /// Each settings class with values other than its defaults, nested parameters included.
        /// </summary>
        public static IEnumerable<object[]> ChangedSettings()
        {
            // Every value set here differs from the class defaults. The theory checks this before
            // trusting the round trip.
            var image = new EagleViewCameraImageSettings { BayerFilter = "RGGB", ColorSaturationU = 90, MasterGainFactor = 70, ImagePositionCenterX = 12, Resolution_mm = 0.05 };
            image.Stabilization.MinRegistrationQuality = 0.9;
            image.Stabilization.PartialLineAverageThreshold = 100;
            image.Stabilization.SearchAreaParameters.LeftFromMidpointPx = 300;
            image.Stabilization.SearchAreaParameters.RightFromMidpointPx = 400;
            var motor = new EagleViewStepperMotorSettings { MaxPositionX = 8000, SafetyDistanceFromLimitsInSteps = 100, TraverseResolution_mm = 0.03 };
            motor.Motor.Irun_Forward = 9;
            motor.Motor.AccShape_Reverse = 1;
            motor.Stall.AbsThr_Reverse = 5;
            motor.Stall.FS2StallEN_Forward = 3;
            var leds = new EagleViewSyncLedsSettings { SearchStart_mm = 4, SearchWidth_mm = 8, SyncLedStripeInvert = true, LedMaxOffBrightness = new byte[] { 1, 2, 3, 4 } };
            var ui = new EagleViewUserInterfaceSettings { RotationToggleIndex = 2, ProcessingAreaTransparencyPercentage = 40, KeepDetailImageCentered = false, StepperMotorCorrectionFactor = 1.5 };
            var view = new EagleViewViewWindowSettings { ViewEnabled = false, ViewLocationX = 33, ViewZoom = 2, AoiZoom = 4, ZoomCenterY = 0.25 };
            // Each row is the argument list of one theory case.
            return new[] { new object[] { image }, new object[] { motor }, new object[] { leds }, new object[] { ui }, new object[] { view } };
        }

        /// <summary>
        /// The XML text serves for comparison, since the settings are compared by content. The
        /// fixed root name "S" keeps the type name out of the comparison.
        /// </summary>
        private static string Xml(object settings) => CustomXmlSerializer.Serialize(settings, 1, "S", JalbeNix.Serialization.MemberSerializationOptions.DontCare).OuterXml;

        [Theory]
        [MemberData(nameof(ChangedSettings))]
        public void Settings_SavedAndLoadedThroughTheXmlSerializer_KeepTheirValues(ISettings settings)
        {
            string file = Path.Combine(m_Dir, "s.xml");
            CustomXmlSerializer.SerializeToFile(settings, file, 1, settings.GetType().Name, FileOptions.None);

            // Deserializes with the row's runtime type, as the generic method needs a type
            // argument.
            var loaded = typeof(CustomXmlDeserializer).GetMethod("DeserializeTypeFile", new[] { typeof(string) })
                .MakeGenericMethod(settings.GetType()).Invoke(null, new object[] { file });

            // Without this check, a row left at its defaults would pass the round trip without
            // proving anything.
            Assert.NotEqual(Xml(Activator.CreateInstance(settings.GetType())), Xml(settings));
            Assert.Equal(Xml(settings), Xml(loaded));
        }

        [Fact]
        public void Settings_RegisteredWithTheSettingsService_AreFoundByTheirType_WithSystemValuesAndTheJobsUserPart()
        {
            var system = new XmlStorage(m_Dir, StoreIn.System);
            // Writes the system file of each of the five classes with the changed values.
            foreach (var row in ChangedSettings()) system.Save(row[0]);
            // The job's file of the camera image settings; only its StoreAsUser part counts.
            var job = new XmlStorage(m_Dir, StoreIn.Job);
            // Gives the job a gain of 80 and a saturation of 10. The test then expects gain 80
            // from the job and saturation 90 from the system file, so the job's saturation is not
            // taken.
            job.Save(new EagleViewCameraImageSettings { MasterGainFactor = 80, ColorSaturationU = 10 });
            Exception error = null;
            // Registry and settings service are per thread under tests.
            var thread = new Thread(() =>
            {
                try { RegisterAndFind(system, job); }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            // Join makes the thread's error visible here, and Capture rethrows it with its own
            // stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        [Fact]
        public void SyncLeds_InitializedBeforeTheStripeCameraSettingsExist_TakeASearchRangeUnclamped()
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Set on this thread before the storage fake is registered, as RegisterAndFind
                    // does too.
                    ServiceExtensions.NoStorageSystem = false;
                    ((IService)Fake.Of(typeof(IStorageService), typeof(IService), ("ServiceType", ServiceType.Storage), ("Initialized", true),
                        ("SystemStorage", new XmlStorage(m_Dir, StoreIn.System)), ("JobStorage", new XmlStorage(m_Dir, StoreIn.Job)))).Register();
                    ((IService)Fake.Of(typeof(ISerialNumberService), typeof(IService), ("ServiceType", ServiceType.SerialNumber), ("Initialized", true))).Register();
                    ((ISettings)Fake.Of(typeof(IHardwareSettings), typeof(ISettings), ("Types", new[] { SettingsType.Hardware }))).Register();
                    // Registered after the fakes, and Initialize of all services must report true.
                    SettingsService.Register();
                    Assert.True(ServiceExtensions.Services.Initialize());
                    // Created after Initialize and never registered, with no stripe camera
                    // settings in the registry.
                    var leds = new EagleViewSyncLedsSettings();
                    leds.Initialize();

                    leds.SearchStart_mm = 5;
                    leds.SearchWidth_mm = 20;

                    // The test expects 5 and 20 to be kept exactly as set.
                    Assert.Equal((5d, 20d), (leds.SearchStart_mm, leds.SearchWidth_mm));
                }
                catch (Exception e) { error = e; }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void RegisterAndFind(XmlStorage system, XmlStorage job)
        {
            ServiceExtensions.NoStorageSystem = false;
            ((IService)Fake.Of(typeof(IStorageService), typeof(IService), ("ServiceType", ServiceType.Storage), ("Initialized", true),
                ("SystemStorage", system), ("JobStorage", job))).Register();
            ((IService)Fake.Of(typeof(ISerialNumberService), typeof(IService), ("ServiceType", ServiceType.SerialNumber), ("Initialized", true))).Register();
            // What the camera image and sync LED settings look up on Initialize.
            ((ISettings)Fake.Of(typeof(IHardwareSettings), typeof(ISettings), ("Types", new[] { SettingsType.Hardware }))).Register();
            ((ISettings)Fake.Of(typeof(IStripeCameraSettings), typeof(ISettings), ("Types", new[] { SettingsType.StripeCamera }))).Register();
            ((ISettings)Fake.Of(typeof(IScanModeInspectionSetting), typeof(ISettings), ("Types", new[] { SettingsType.ScanModeInspection }))).Register();

            // As the programs register them.
            var view = new EagleViewViewWindowSettings();
            var image = new EagleViewCameraImageSettings();
            var motor = new EagleViewStepperMotorSettings();
            var leds = new EagleViewSyncLedsSettings();
            var ui = new EagleViewUserInterfaceSettings();
            // The settings are registered before the settings service, in the order of the
            // programs.
            foreach (var s in new ISettings[] { view, image, motor, leds, ui }) s.Register();
            SettingsService.Register();
            // After this the registered objects are expected to carry the values from the files
            // written by the test.
            Assert.True(ServiceExtensions.Services.Initialize());

            var settings = ServiceExtensions.Settings;
            // The same instances must come back, not copies.
            Assert.Same(view, settings[SettingsType.EagleViewViewWindow]);
            Assert.Same(image, settings[SettingsType.EagleViewCameraImage]);
            Assert.Same(motor, settings[SettingsType.EagleViewStepperMotor]);
            Assert.Same(leds, settings[SettingsType.EagleViewSyncLeds]);
            Assert.Same(ui, settings[SettingsType.EagleViewUserInterface]);
            // Each value comes from the system files: 33 from the view window row, 0.05, 8000 and
            // 9 from the image and motor rows, 5 from the stall parameters, then true and 2.
            Assert.Equal((33, 0.05, 8000, 9, 5, true, 2), (view.ViewLocationX, image.Resolution_mm, motor.MaxPositionX, motor.MotorParameters.Irun_Forward,
                motor.StallParameters.AbsThr_Reverse, leds.SyncLedStripeInvert, ui.RotationToggleIndex));
            // The traced values are 300 from the system file, gain 80 from the job file and
            // saturation 90 from the system file, where the job had 10.
            Assert.Equal((300, 80, 90), (image.Stabilization.SearchAreaParameters.LeftFromMidpointPx, image.MasterGainFactor, image.ColorSaturationU));
            // As TubeScan hands the motor settings on to the camera thread.
            Assert.Equal(100, ((IStepperMotorConfiguration)(settings[SettingsType.EagleViewStepperMotor] as TubeContracts.Configuration.EagleView.IStepperMotor)).SafetyDistanceFromLimitsInSteps);
        }
    }
}
