// Stand-in for the mvIMPACT Acquire SDK: the GenICam feature classes the driver uses, each a set of
// plain-store properties (see Properties.cs); no device is behind them.
namespace mv.impact.acquire.GenICam
{
    /// <summary>
    /// Each group's constructor ignores the device it gets, so two groups built for the same device
    /// share no values, unlike the SDK, where both would show that one camera.
    /// </summary>
    public class DeviceControl
    {
        public DeviceControl(Device device) { }
        public readonly PropertyI64 deviceTemperatureSelector = new PropertyI64();
        public readonly PropertyF deviceTemperature = new PropertyF();
    }

    public class ImageFormatControl
    {
        public ImageFormatControl(Device device) { }
        public readonly PropertyI64 sensorWidth = new PropertyI64();
        public readonly PropertyI64 sensorHeight = new PropertyI64();
        public readonly PropertyI64 width = new PropertyI64();
        public readonly PropertyI64 height = new PropertyI64();
        public readonly PropertyI64 widthMax = new PropertyI64();
        public readonly PropertyI64 heightMax = new PropertyI64();
        public readonly PropertyI64 offsetX = new PropertyI64();
        public readonly PropertyI64 offsetY = new PropertyI64();
        public readonly PropertyI64 pixelFormat = new PropertyI64();
        public readonly EnumPropertyI<TBoolean> reverseX = new EnumPropertyI<TBoolean>();
        public readonly EnumPropertyI<TBoolean> reverseY = new EnumPropertyI<TBoolean>();
    }

    public class AcquisitionControl
    {
        public AcquisitionControl(Device device) { }
        public readonly PropertyF exposureTime = new PropertyF();
        public readonly PropertyF acquisitionFrameRate = new PropertyF();
        public readonly PropertyI64 triggerMode = new PropertyI64();
        public readonly PropertyI64 mvAcquisitionMemoryFrameCount = new PropertyI64();
        public readonly PropertyI64 mvAcquisitionMemoryMaxFrameCount = new PropertyI64();
    }

    public class AnalogControl
    {
        public AnalogControl(Device device) { }
        public readonly PropertyI64 gainSelector = new PropertyI64();
        public readonly PropertyF gain = new PropertyF();
        public readonly PropertyI64 blackLevelSelector = new PropertyI64();
        public readonly PropertyF blackLevel = new PropertyF();
        public readonly PropertyI64 balanceRatioSelector = new PropertyI64();
        public readonly PropertyF balanceRatio = new PropertyF();
    }

    public class TransportLayerControl
    {
        public TransportLayerControl(Device device) { }
        public readonly Method mvU3VErrorCounterReset = new Method();
    }

    public class DigitalIOControl
    {
        public DigitalIOControl(Device device) { }
        public readonly PropertyI64 lineSelector = new PropertyI64();
        public readonly PropertyI64 lineSource = new PropertyI64();
        public readonly EnumPropertyI<TBoolean> lineInverter = new EnumPropertyI<TBoolean>();
        public readonly EnumPropertyI<TBoolean> lineStatus = new EnumPropertyI<TBoolean>();
    }

    public class LUTControl
    {
        public LUTControl(Device device) { }
        public readonly PropertyI64 LUTSelector = new PropertyI64();
        public readonly EnumPropertyI<TBoolean> LUTEnable = new EnumPropertyI<TBoolean>();
        public readonly PropertyI64 LUTIndex = new PropertyI64();
        public readonly PropertyI64 LUTValue = new PropertyI64();
    }

    /// <summary>The camera's serial port; bytes written go to mvSerialInterfaceBinaryBuffer.</summary>
    public class mvSerialInterfaceControl
    {
        public mvSerialInterfaceControl(Device device) { }
        public readonly EnumPropertyI<TBoolean> mvSerialInterfaceEnable = new EnumPropertyI<TBoolean>();
        public readonly PropertyI64 mvSerialInterfaceBaudRate = new PropertyI64();
        public readonly PropertyI64 mvSerialInterfaceBytesToWrite = new PropertyI64();
        public readonly PropertyI64 mvSerialInterfaceBytesToRead = new PropertyI64();
        public readonly PropertyI64 mvSerialInterfaceBytesAvailableForRead = new PropertyI64();
        public readonly PropertyS mvSerialInterfaceBinaryBuffer = new PropertyS();
        /// <summary>
        /// Both calls only report success and move no bytes: the binary buffer keeps what was last
        /// written, and the byte counts keep what the caller set, zero until then.
        /// </summary>
        public readonly Method mvSerialInterfaceWrite = new Method();
        public readonly Method mvSerialInterfaceRead = new Method();
    }

    /// <summary>The camera's I2C master; bytes written go to mvI2cInterfaceBinaryBuffer.</summary>
    public class mvI2cInterfaceControl
    {
        public mvI2cInterfaceControl(Device device) { }
        public readonly PropertyI64 mvI2cInterfaceSpeed = new PropertyI64();
        public readonly PropertyI64 mvI2cInterfaceDeviceAddress = new PropertyI64();
        public readonly PropertyI64 mvI2cInterfaceDeviceSubAddress = new PropertyI64();
        public readonly PropertyI64 mvI2cInterfaceBytesToWrite = new PropertyI64();
        public readonly PropertyI64 mvI2cInterfaceBytesToRead = new PropertyI64();
        public readonly PropertyS mvI2cInterfaceBinaryBuffer = new PropertyS();
        public readonly Method mvI2cInterfaceWrite = new Method();
        public readonly Method mvI2cInterfaceRead = new Method();
    }

    public class SystemModule
    {
        public SystemModule(Device device) { }
        public readonly PropertyI64 interfaceSelector = new PropertyI64();
    }

    public class InterfaceModule
    {
        /// <summary>
        /// Both arguments are ignored, so every instance has its own empty fields, where in the SDK
        /// the index picks one interface of the system.
        /// </summary>
        public InterfaceModule(SystemModule systemModule, long interfaceIndex) { }
        public readonly PropertyI64 deviceSelector = new PropertyI64();
        public readonly PropertyS deviceSerialNumber = new PropertyS();
        public readonly PropertyI64 deviceLinkSpeed = new PropertyI64();
        public readonly Method deviceUpdateList = new Method();
    }
}
