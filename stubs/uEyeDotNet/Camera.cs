// Stand-in for the IDS uEye .NET SDK (uEyeDotNet): the camera object with the feature groups the
// 040 camera driver calls. No uEye camera is attached here, so opening one fails and no instance
// is ever made; the feature calls answer as the SDK does for a camera that is not open.
using System;
using uEye.Defines;
using uEye.Types;

namespace uEye
{
    public class Camera
    {
        private const Status NotOpen = Status.InvalidCameraHandle;

        public Camera(int cameraId)
        {
            throw new InvalidOperationException($"No uEye camera with id {cameraId} is attached.");
        }

        public bool IsOpened => false;
        public Status Exit() => NotOpen;

        /// <summary>
        /// These feature groups have no setter and are never assigned, so each is null in this
        /// stub, whereas the SDK's camera object hands out a group instance for each of them.
        /// </summary>
        public DeviceGroup Device { get; }
        public MemoryGroup Memory { get; }
        public AcquisitionGroup Acquisition { get; }
        public InformationGroup Information { get; }
        public TriggerGroup Trigger { get; }
        public TimingGroup Timing { get; }
        public SizeGroup Size { get; }
        public RopEffectGroup RopEffect { get; }
        public SaturationGroup Saturation { get; }
        public PixelFormatGroup PixelFormat { get; }
        public ColorGroup Color { get; }
        public BlackLevelGroup BlackLevel { get; }
        public GainGroup Gain { get; }
        public ParameterGroup Parameter { get; }
        public TimeoutGroup Timeout { get; }
        public IOGroup IO { get; }

        public class DeviceGroup
        {
            public Status GetDeviceID(out int deviceId) { deviceId = 0; return NotOpen; }
            public FeatureGroup Feature { get; }
        }

        public class FeatureGroup
        {
            public ShutterModeFeature ShutterMode { get; }
        }

        public class ShutterModeFeature
        {
            public Status Get(out Shuttermode mode) { mode = default; return NotOpen; }
            public Status Set(Shuttermode mode) => NotOpen;
            public bool IsSupported(Shuttermode mode) => false;
        }

        public class MemoryGroup
        {
            public MemorySequence Sequence { get; }
            public Status Allocate(int width, int height, int bitsPerPixel, out int memoryId) { memoryId = 0; return NotOpen; }
            public Status ToIntPtr(int memoryId, out IntPtr pointer) { pointer = IntPtr.Zero; return NotOpen; }
        }

        public class AcquisitionGroup
        {
            public Status Capture() => NotOpen;
            public Status Stop(DeviceParameter parameter) => NotOpen;
        }

        public class InformationGroup
        {
            public Status GetImageInfo(int memoryId, out ImageInfo info) { info = default; return NotOpen; }
            public Status GetSensorInfo(out SensorInfo info) { info = default; return NotOpen; }
        }

        public class TriggerGroup
        {
            public CounterGroup Counter { get; }
            public Status Get(out TriggerMode mode) { mode = default; return NotOpen; }
            public Status Set(TriggerMode mode) => NotOpen;
            public Status GetStatus(out int state) { state = 0; return NotOpen; }
        }

        public class CounterGroup
        {
            public Status Get(out int count) { count = 0; return NotOpen; }
        }

        public class TimingGroup
        {
            public ValueGroup Exposure { get; }
            public FramerateGroup Framerate { get; }
        }

        public class ValueGroup
        {
            public Status Get(out double value) { value = 0; return NotOpen; }
            public Status Set(double value) => NotOpen;
        }

        public class FramerateGroup : ValueGroup
        {
            public Status GetCurrentFps(out double fps) { fps = 0; return NotOpen; }
        }

        public class SizeGroup
        {
            public AoiGroup AOI { get; }
        }

        public class AoiGroup
        {
            public Status Get(out System.Drawing.Rectangle aoi) { aoi = default; return NotOpen; }
            public Status Set(int x, int y, int width, int height) => NotOpen;
        }

        public class RopEffectGroup
        {
            public Status Get(out RopEffectMode mode) { mode = default; return NotOpen; }
            public Status Set(RopEffectMode mode, bool enable) => NotOpen;
        }

        public class SaturationGroup
        {
            public bool Supported => false;
            public Status Get(out int u, out int v) { u = v = 0; return NotOpen; }
            public Status Set(int u, int v) => NotOpen;
        }

        public class PixelFormatGroup
        {
            public Status Get(out ColorMode mode) { mode = default; return NotOpen; }
        }

        public class ColorGroup
        {
            public ConverterGroup Converter { get; }
        }

        public class ConverterGroup
        {
            public Status Get(ColorMode pixelFormat, out ColorConvertMode mode) { mode = default; return NotOpen; }
            public Status Set(ColorMode pixelFormat, ColorConvertMode mode) => NotOpen;
        }

        public class BlackLevelGroup
        {
            public OffsetGroup Offset { get; }
            public Status Get(out BlackLevelMode mode) { mode = default; return NotOpen; }
            public Status Set(BlackLevelMode mode) => NotOpen;
            public Status GetSupported(out BlackLevelCap caps) { caps = default; return NotOpen; }
        }

        public class OffsetGroup
        {
            public Status Get(out int offset) { offset = 0; return NotOpen; }
            public Status Set(int offset) => NotOpen;
        }

        public class GainGroup
        {
            public HardwareGainGroup Hardware { get; }
        }

        public class HardwareGainGroup
        {
            public ScaledGainGroup Scaled { get; }
            public BoostGroup Boost { get; }
        }

        public class ScaledGainGroup
        {
            public Status GetMaster(out int gain) { gain = 0; return NotOpen; }
            public Status GetRed(out int gain) { gain = 0; return NotOpen; }
            public Status GetGreen(out int gain) { gain = 0; return NotOpen; }
            public Status GetBlue(out int gain) { gain = 0; return NotOpen; }
            public Status SetMaster(int gain) => NotOpen;
            public Status SetRed(int gain) => NotOpen;
            public Status SetGreen(int gain) => NotOpen;
            public Status SetBlue(int gain) => NotOpen;
        }

        public class BoostGroup
        {
            public bool Supported => false;
            public Status GetEnable(out bool enabled) { enabled = false; return NotOpen; }
            public Status SetEnable(bool enable) => NotOpen;
        }

        public class ParameterGroup
        {
            public Status Load(string fileName) => NotOpen;
            public Status Save(string fileName) => NotOpen;
        }

        public class TimeoutGroup
        {
            public Status Set(TimeoutMode mode, uint value) => NotOpen;
        }

        public class IOGroup
        {
            public GpioGroup Gpio { get; }
        }

        public class GpioGroup
        {
            public Status GetConfiguration(Defines.IO.GPIO gpio, out Defines.IO.GPIOConfiguration capabilities, out Defines.IO.GPIOConfiguration configuration, out Defines.IO.State state)
            {
                capabilities = configuration = default;
                state = default;
                return NotOpen;
            }

            public Status SetConfiguration(Defines.IO.GPIO gpio, Defines.IO.GPIOConfiguration configuration, Defines.IO.State state) => NotOpen;
        }
    }

    /// <summary>The image memory sequence of an open camera.</summary>
    public class MemorySequence
    {
        public Status Add(int memoryId) => Status.InvalidCameraHandle;
        public Status InitImageQueue() => Status.InvalidCameraHandle;
        public Status ExitImageQueue() => Status.InvalidCameraHandle;
        public Status Unlock(int memoryId) => Status.InvalidCameraHandle;

        public Status WaitForNextImage(uint timeout, out int memoryId, out int sequenceNumber)
        {
            memoryId = sequenceNumber = 0;
            return Status.InvalidCameraHandle;
        }
    }
}
