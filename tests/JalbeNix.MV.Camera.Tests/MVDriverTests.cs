using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using AuxiliaryFunctions.IO;
using Brilato.Core.Services;
using Brilato.Core.SystemSettings;
using Castle.DynamicProxy;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.MV;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.MV.Camera.Tests
{
    /// <summary>
    /// The mvIMPACT Acquire stand-in has no devices, so a camera object is made without its
    /// constructor (which opens the device) and given the driver objects a job reads; the stand-in's
    /// properties keep the last value (bytes) written to them.
    /// </summary>
    public class MVDriverTests
    {
        /// <summary>
        /// Interceptor that turns an interface into a simple property store, shared with the test
        /// so it can change answers between calls.
        /// </summary>
        private class PropertyBag : IInterceptor
        {
            /// <summary>
            /// Keyed by property name without the get_/set_ prefix; a method that is not an
            /// accessor is keyed by its full name.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public void Intercept(IInvocation invocation)
            {
                var name = invocation.Method.Name;
                // For example set_Gain and get_Gain both map to Gain, so a getter returns what the
                // setter stored.
                var key = name.StartsWith("get_") || name.StartsWith("set_") ? name.Substring(4) : name;
                // Unknown value-typed results get a default instance; reference-typed results stay
                // null.
                if (name.StartsWith("set_"))
                    Values[key] = invocation.Arguments[0];
                else if (Values.TryGetValue(key, out var value))
                    invocation.ReturnValue = value;
                else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                    invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
            }
        }

        /// <summary>
        /// Every proxy from this helper answers through the given bag; extra interfaces in more
        /// share it.
        /// </summary>
        private static T Fake<T>(PropertyBag bag, params Type[] more) =>
            (T)new ProxyGenerator().CreateInterfaceProxyWithoutTarget(typeof(T), more, bag);

        /// <summary>
        /// Under tests the registries are per thread; a second registration on a thread is ignored.
        /// </summary>
        public MVDriverTests()
        {
            // The driver's settings and controller service as the program registers them, loaded from an empty config folder.
            Directories.SetConfigPath(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            // Settings are registered before the services so that Initialize can find them.
            new PlacementSettings().Register();
            new HardwareSettings().Register();
            new MVCameraSettings().Register();
            new StorageService();
            SettingsService.Register();
            new IOControlService();
            // Initialize loads the registered settings from the empty temporary config folder.
            ServiceExtensions.Services.Initialize();
            var mvCamera = (MVCameraSettings)ServiceExtensions.Settings[SettingsType.MVCameraSettings];
            // 57600 is the rate the bridge test expects to see written to the serial control.
            mvCamera.RS232BaudRate = 57600;
            // With the link test off, CreateI2cObject switches the rate without waiting for a chip
            // to answer; the failing-setup test turns it back on.
            mvCamera.TestBaudRateOnRS232 = false;
        }

        /// <summary>
        /// Builds T with no constructor run, then sets each named member, so only the listed
        /// members carry values.
        /// </summary>
        private static T Uninitialized<T>(params (string name, object value)[] members)
        {
            var obj = (T)FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var (name, value) in members)
            {
                // Members are looked up on BlueFox.Camera whatever T is; a property of any
                // visibility wins over a field, and if neither exists the null field lookup
                // throws.
                var property = typeof(BlueFox.Camera).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null)
                    property.SetValue(obj, value);
                else
                    typeof(BlueFox.Camera).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value);
            }
            return obj;
        }

        /// <summary>
        /// Calls a method of any visibility, static or instance; pass null as target for static
        /// ones.
        /// </summary>
        private static object Call(object target, Type type, string method, params object[] args) =>
            type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

        [Fact]
        public void LoaderFindsNoDevicesWithoutTheDriverAndNamesItselfAsACameraPlugIn()
        {
            var loader = DeviceLoader.Instance;

            Assert.Empty(loader.GetAttachedDevices());
            Assert.Empty(loader.GetAttachedDevices(true));
            Assert.False(loader.IsInstalled);
            Assert.EndsWith(".Camera", loader.Name);
        }

        [Fact]
        public void ErrorTextNamesKnownDriverCodesAndOtherwiseGivesOnlyTheNumber()
        {
            Assert.Equal("Received error code -2118 (DEV_NO_FREE_REQUEST_AVAILABLE) from camera 'GX001'!)",
                MVCameraException.GetErrorText(-2118, "GX001"));
            Assert.Equal("Received error code -1 from camera 'GX001'!)", MVCameraException.GetErrorText(-1, "GX001"));
            Assert.StartsWith("Received device status error 0 (dsAbsent)",
                MVCameraException.GetErrorText(TDeviceState.dsAbsent, "GX001"));
        }

        [Fact]
        public void SerialBridgeIsSwitchedToTheConfiguredBaudRateAndBackToItsPowerOnRate()
        {
            var serial = new mvSerialInterfaceControl(null);
            var camera = Uninitialized<BlueCougar.Camera>(("SerialInterfaceControl", serial));

            // Creating the bridge configures the serial interface, since
            // IsSerialInterfaceConfigured starts false on the uninitialized camera.
            var bridge = camera.CreateI2cObject(0x20);

            // SC18IM700 register writes 'W' reg value 'P': BRG0 = low byte, BRG1 = high byte of the divisor.
            Assert.Equal(new byte[] { (byte)'W', 0, 0x70, (byte)'P', (byte)'W', 1, 0x00, (byte)'P' }, serial.mvSerialInterfaceBinaryBuffer.readBinary());
            Assert.Equal(57600, serial.mvSerialInterfaceBaudRate.read());
            Assert.Equal(TBoolean.bTrue, serial.mvSerialInterfaceEnable.read());
            Assert.True(camera.IsSerialInterfaceConfigured);

            // ResetBaudRate writes the divisor 0x02f0 as 0xf0 then 0x02 and sets the control back
            // to 9600.
            Call(bridge, bridge.GetType(), "ResetBaudRate");
            Assert.Equal(new byte[] { (byte)'W', 0, 0xf0, (byte)'P', (byte)'W', 1, 0x02, (byte)'P' }, serial.mvSerialInterfaceBinaryBuffer.readBinary());
            Assert.Equal(9600, serial.mvSerialInterfaceBaudRate.read());
        }

        [Fact]
        public void BridgeSetupFails_WhenNoChipAnswersTheLinkTestAtAnyBaudRate()
        {
            ((MVCameraSettings)ServiceExtensions.Settings[SettingsType.MVCameraSettings]).TestBaudRateOnRS232 = true;
            var camera = Uninitialized<BlueCougar.Camera>(("SerialInterfaceControl", new mvSerialInterfaceControl(null)));

            Assert.Throws<MVCameraException>(() => camera.CreateI2cObject(0x20));
            // A failed setup leaves the flag false, so a later CreateI2cObject tries again.
            Assert.False(camera.IsSerialInterfaceConfigured);
        }

        [Fact]
        public void BridgeSendsI2cFramesPaddedToFourBytesAndAsksForTheReadWithTheReadAddress()
        {
            var serial = new mvSerialInterfaceControl(null);
            // The configured flag is preset so the bridge skips rate setup and only I2C frames
            // reach the buffer.
            var camera = Uninitialized<BlueCougar.Camera>(("SerialInterfaceControl", serial), ("IsSerialInterfaceConfigured", true));
            var bridge = camera.CreateI2cObject(0x40);

            bridge.Write(new byte[] { 1, 2, 3, 4, 5 });

            // GetWriteBytes is called again here only to inspect the frame built for the same five
            // bytes.
            var frame = Call(bridge, bridge.GetType(), "GetWriteBytes", new byte[] { 1, 2, 3, 4, 5 });
            // Frame layout: start, address, length, payload, stop, then zero padding to a multiple
            // of four; 9 bytes become 12.
            Assert.Equal(new byte[] { (byte)'S', 0x40, 5, 1, 2, 3, 4, 5, (byte)'P', 0, 0, 0 }, frame.GetType().GetProperty("Data").GetValue(frame));
            // The write is followed by a read of the chip's I2C status register ('R' I2CStat 'P'), which the stand-in never answers.
            Assert.Equal(new byte[] { (byte)'R', 10, (byte)'P', 0 }, serial.mvSerialInterfaceBinaryBuffer.readBinary());
            // The byte count covers the three command bytes of the status read, not the padding.
            Assert.Equal(3, serial.mvSerialInterfaceBytesToWrite.read());
            Assert.Equal(TubeContracts.Enums.I2cStatus.NO_STATUS_AVAILABLE, ((IIOControlService)ServiceExtensions.Services[ServiceType.IOControl]).LastI2CStatus);

            // Nothing comes back through the stand-in, so the read fails after its polls.
            Assert.False(bridge.Read(out byte[] response, 3));
            // A failed read still hands back an empty array, not null.
            Assert.Empty(response);
            // The read request uses address 0x41, the write address 0x40 with its lowest bit set.
            Assert.Equal(new byte[] { (byte)'S', 0x41, 3, (byte)'P' }, serial.mvSerialInterfaceBinaryBuffer.readBinary());
        }

        [Fact]
        public void BridgeSetsTheByteCountAgain_AfterAnotherBridgeOnTheSameCameraChangedIt()
        {
            var serial = new mvSerialInterfaceControl(null);
            // Both bridges share one serial control, so each must set the byte count itself before
            // sending.
            var camera = Uninitialized<BlueCougar.Camera>(("SerialInterfaceControl", serial), ("IsSerialInterfaceConfigured", true));
            var master = camera.CreateI2cObject(0x40);
            var socket = camera.CreateI2cObject(0x42);

            master.Reset();
            // The socket's read leaves its own byte count on the shared control.
            socket.Read(out byte[] _, 3);
            master.Reset();

            // The second Reset writes 32 again instead of trusting the value it set the first
            // time.
            Assert.Equal(32, serial.mvSerialInterfaceBytesToWrite.read());
        }

        [Fact]
        public void FlatFieldIsOnlyReportedForAFilledParameterInsideTheDeviceSpecificData()
        {
            string Write(string name, string xml)
            {
                var path = Path.Combine(Path.GetTempPath(), name);
                File.WriteAllText(path, xml);
                return path;
            }
            // HasFlatFieldData is static, hence the null target.
            bool HasFlatField(string path) => (bool)Call(null, typeof(BlueFox.CameraSettings), "HasFlatFieldData", path);
            // Shared prefix: the parameter sits in DeviceSpecificData under the Root list.
            const string head = "<PropList name=\"Root\"><PropList name=\"DeviceSpecificData\"><Property name=\"FlatFieldFilterParameter\">";

            Assert.True(HasFlatField(Write("mv_ff_filled.xml", head + "<Value>0 12 34</Value></Property></PropList></PropList>")));
            Assert.False(HasFlatField(Write("mv_ff_empty.xml", head + "<Value></Value></Property></PropList></PropList>")));
            // An empty parameter stays unreported even when another filled property follows it.
            Assert.False(HasFlatField(Write("mv_ff_empty_then_other.xml", head + "<Value></Value></Property><Property name=\"Gain\"><Value>6</Value></Property></PropList></PropList>")));
            // A filled parameter outside DeviceSpecificData does not count.
            Assert.False(HasFlatField(Write("mv_ff_other.xml", "<PropList name=\"Setting\"><Property name=\"FlatFieldFilterParameter\"><Value>1</Value></Property></PropList>")));
            // A missing file gives false rather than an exception.
            Assert.False(HasFlatField(Path.Combine(Path.GetTempPath(), "mv_ff_missing.xml")));
        }

        [Fact]
        public void RefreshedOverloadHandlerChecksAsConfigured_AfterTheCameraStartedWithoutChecks()
        {
            // Registered here because the constructor does not register it; the handler reads the
            // every-three-stripes setting from it.
            new CameraBufferOverloadHandlerSettings().Register();
            ((IOverloadHandlerSettings)ServiceExtensions.Settings[SettingsType.CameraBufferOverloadHandler]).CheckOverloadStatusEverySoManyStripes = 3;
            var camera = Uninitialized<BlueFox.Camera>();
            var handler = typeof(BlueFox.Camera).GetField("overloadHandler", BindingFlags.Instance | BindingFlags.NonPublic);
            // GetOverloadHandler(true) yields the no-check handler, as for a camera started
            // without checks.
            handler.SetValue(camera, Call(camera, typeof(BlueFox.Camera), "GetOverloadHandler", true)); // as the constructor does
            Assert.EndsWith("NoCheck", handler.GetValue(camera).GetType().Name);

            // Refresh picks the handler again from the current settings, which now ask for a check
            // every third stripe.
            camera.RefreshOverloadHandler();
            Assert.EndsWith("ActiveEverySoManyStripes", handler.GetValue(camera).GetType().Name);
        }

        [Fact]
        public void OverloadHandlerSkipsAboveTheFillThresholdUntilTheQueueHasDrained()
        {
            var acquisition = new AcquisitionControl(null);
            var camera = Uninitialized<BlueFox.Camera>(("AcquisitionControl", acquisition), ("FunctionInterface", new FunctionInterface(null)));
            // Statistics is set so the handler can record the fill state it measured.
            typeof(BlueFox.Camera).GetField("statistics", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, new BlueFox.Statistics(camera));
            var settings = new PropertyBag();
            settings.Values["MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages"] = 0.5;
            // A limit of -1 keeps the handler skipping even with an empty result queue until the
            // limit is raised.
            settings.Values["MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain"] = -1;
            settings.Values["CheckOverloadStatusEverySoManyStripes"] = 3;
            var handlerType = typeof(MVCameraSettings).Assembly.GetType("JalbeNix.MV.BlueFox.OverloadHandling.OverloadHandlerActiveEverySoManyStripes");
            // The handler type is not public, so it is created through reflection with its
            // non-public constructor allowed.
            var handler = Activator.CreateInstance(handlerType, true);
            handlerType.GetProperty("Settings").SetValue(handler, Fake<IOverloadHandlerSettings>(settings));
            // Each call counts one stripe out of 16 camera buffers; only every third call looks at
            // the fill state.
            bool Check() => (bool)Call(handler, handlerType, "CheckStatusAndProcess", camera, null, 16);

            acquisition.mvAcquisitionMemoryFrameCount.write(12);
            Assert.False(Check());
            Assert.False(Check());
            Assert.True(Check()); // every third stripe is checked: 12 of 16 buffers is above 0.5
            // 12 of 16 buffers gives a fill state of 0.75.
            Assert.Equal(0.75, camera.Statistics is BlueFox.Statistics s ? s.OverloadHandlerCameraBufferFillState : 0);

            // 2 of 16 is 0.125, below the 0.5 threshold, so only the queue limit keeps skipping
            // on.
            acquisition.mvAcquisitionMemoryFrameCount.write(2);
            Check(); Check();
            Assert.True(Check()); // below the threshold, but the result queue (0) is still above the limit (-1)
            // With the limit at 0 the empty queue no longer exceeds it, so the next checked stripe
            // is processed again.
            settings.Values["MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain"] = 0;
            Check(); Check();
            Assert.False(Check());
        }
    }
}
