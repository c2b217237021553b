// Stand-in for the mvIMPACT Acquire SDK: the device manager and the device and driver interfaces.
// No devices are attached here, so the device list is empty and a serial number finds none.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace mv.impact.acquire
{
    /// <summary>
    /// Keeps state only in memory: updateDeviceList and the acquisition, reset, setting and buffer
    /// calls report success and do nothing, isOpen follows open and close, and the other fields
    /// read zero or default until written.
    /// </summary>
    public static class DeviceManager
    {
        public static int updateDeviceList() => (int)TDMR_ERROR.DMR_NO_ERROR;
        public static IReadOnlyList<Device> deviceList => Array.Empty<Device>();
        public static Device getDeviceBySerial(string serial) => null;
    }

    public class Device
    {
        internal Device() { }
        public int hDev { get; }
        public bool isOpen { get; private set; }
        public bool isInUse { get; }
        public readonly PropertyS serial = new PropertyS();
        public readonly PropertyS product = new PropertyS();
        public readonly PropertyS firmwareVersion = new PropertyS();
        public readonly PropertyS interfaceLayout = new PropertyS();
        public readonly PropertyI deviceID = new PropertyI();
        public readonly EnumPropertyI<TDeviceState> state = new EnumPropertyI<TDeviceState>();
        public readonly EnumPropertyI<TAcquisitionStartStopBehaviour> acquisitionStartStopBehaviour = new EnumPropertyI<TAcquisitionStartStopBehaviour>();
        public readonly EnumPropertyI<TBoolean> userControlledImageProcessingEnable = new EnumPropertyI<TBoolean>();
        /// <summary>
        /// Only sets the flag and never fails, where the SDK's open connects to the driver and
        /// throws when that fails.
        /// </summary>
        public void open() { isOpen = true; }
        public void close() { isOpen = false; }
    }

    /// <summary>Request queue of a device; without a device no request is ever queued.</summary>
    public class FunctionInterface : IDisposable
    {
        public FunctionInterface(Device device) { }
        public int requestCount => 0;
        public Request getRequest(int nr) => null;
        public bool isRequestNrValid(int nr) => nr >= 0 && nr < requestCount;
        public int imageRequestSingle() => (int)TDMR_ERROR.DEV_NO_FREE_REQUEST_AVAILABLE;
        /// <summary>
        /// Returns the failure code at once without waiting, where the SDK waits up to timeout_ms
        /// and gives a request number on success.
        /// </summary>
        public int imageRequestWaitFor(int timeout_ms) => (int)TDMR_ERROR.DEV_WAIT_FOR_REQUEST_FAILED;
        public int imageRequestReset(int requestCtrlNr) => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int imageRequestResultQueueElementCount() => 0;
        public int acquisitionStart() => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int acquisitionStop() => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int loadSetting(string name, TStorageFlag flags) => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int saveSetting(string name, TStorageFlag flags) => (int)TDMR_ERROR.DMR_NO_ERROR;
        public void Dispose() { }
    }

    public class Request
    {
        public int number { get; }
        public readonly EnumPropertyI<TRequestResult> requestResult = new EnumPropertyI<TRequestResult>();
        public readonly EnumPropertyI<TRequestState> requestState = new EnumPropertyI<TRequestState>();
        public readonly EnumPropertyI<TRequestImageMemoryMode> imageMemoryMode = new EnumPropertyI<TRequestImageMemoryMode>();
        public readonly PropertyPtr imageData = new PropertyPtr();
        public readonly PropertyI imageWidthTotal = new PropertyI();
        public readonly PropertyI imageHeightTotal = new PropertyI();
        public readonly PropertyI64 infoFrameID = new PropertyI64();
        public readonly PropertyI64 infoTimeStamp_us = new PropertyI64();
        public RequestBitmapData bitmapData => new RequestBitmapData();
        public int attachUserBuffer(IntPtr pBuf, int bufSize) => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int detachUserBuffer() => (int)TDMR_ERROR.DMR_NO_ERROR;
        public int unlock() => (int)TDMR_ERROR.DMR_NO_ERROR;
    }

    public class RequestBitmapData : IDisposable
    {
        public Bitmap bitmap { get; } = new Bitmap(1, 1);
        public void Dispose() { bitmap.Dispose(); }
    }

    public class ImageRequestControl
    {
        public ImageRequestControl(Device device) { }
    }

    public class SystemSettings
    {
        public SystemSettings(Device device) { }
        public readonly PropertyI requestCount = new PropertyI();
        public readonly EnumPropertyI<TImageProcessingMode> imageProcessingMode = new EnumPropertyI<TImageProcessingMode>();
        public readonly EnumPropertyI<TImageProcessingOptimization> imageProcessingOptimization = new EnumPropertyI<TImageProcessingOptimization>();
    }

    public class BasicDeviceSettings
    {
        public BasicDeviceSettings(Device device) { }
        public readonly PropertyI imageRequestTimeout_ms = new PropertyI();
    }

    public class ImageProcessing
    {
        public ImageProcessing(Device device) { }
        public readonly EnumPropertyI<TBayerConversionMode> bayerConversionMode = new EnumPropertyI<TBayerConversionMode>();
        public readonly EnumPropertyI<TColorProcessingMode> colorProcessing = new EnumPropertyI<TColorProcessingMode>();
        public readonly EnumPropertyI<TFlatFieldFilterMode> flatFieldFilterMode = new EnumPropertyI<TFlatFieldFilterMode>();
        public readonly EnumPropertyI<TMirrorMode> mirrorModeGlobal = new EnumPropertyI<TMirrorMode>();
        public readonly EnumPropertyI<TBoolean> colorTwistEnable = new EnumPropertyI<TBoolean>();
        public readonly PropertyF colorTwistRow0 = new PropertyF();
        public readonly PropertyF colorTwistRow1 = new PropertyF();
        public readonly PropertyF colorTwistRow2 = new PropertyF();
    }

    public class Statistics
    {
        public Statistics(Device device) { }
        public readonly PropertyI frameCount = new PropertyI();
        public readonly PropertyI errorCount = new PropertyI();
        public readonly PropertyF framesPerSecond = new PropertyF();
    }
}

namespace mv.impact.acquire.helper
{
    /// <summary>A block of unmanaged heap memory handed to a request as its image buffer.</summary>
    public class UserSuppliedHeapBuffer : IDisposable
    {
        private readonly IntPtr block;

        public UserSuppliedHeapBuffer(int size, int alignment)
        {
            this.size = size;
            block = System.Runtime.InteropServices.Marshal.AllocHGlobal(size + alignment);
            pointer = alignment > 1 ? new IntPtr((block.ToInt64() + alignment - 1) / alignment * alignment) : block;
        }

        public IntPtr pointer { get; }
        public int size { get; }
        public void Dispose() { System.Runtime.InteropServices.Marshal.FreeHGlobal(block); }
    }
}
