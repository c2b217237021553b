// Stand-in for IDS's uEye.cs, the C# wrapper of the uEye C API (class uEye in the global
// namespace, which callers take in with `using static uEye`): only the structs, constants and
// driver calls the callers use. No call reaches a camera.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Nothing here loads the native driver, unlike the real wrapper, whose calls go through to it;
/// GetCameraList is the only call that succeeds, and it lists no camera.
/// </summary>
public class uEye
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IS_RECT
    {
        public Int32 s32X;
        public Int32 s32Y;
        public Int32 s32Width;
        public Int32 s32Height;
    }

    /// <summary>
    /// Holds only four of the SDK struct's fields, so its marshalled size is smaller than the
    /// driver's SENSORINFO, and a size taken with Marshal.SizeOf is the stub's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SENSORINFO
    {
        public UInt16 SensorID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string strSensorName;
        public Int32 nMaxWidth;
        public Int32 nMaxHeight;
    }

    /// <summary>
    /// Holds only the four strings; the SDK struct also carries select, type and reserved bytes
    /// after them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct CAMINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string SerNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string Version;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string Date;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UEYEIMAGEINFO
    {
        public UInt64 u64TimestampDevice;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UEYE_CAMERA_INFO
    {
        public UInt32 dwCameraID;
        public UInt32 dwDeviceID;
        public UInt32 dwSensorID;
        public UInt32 dwInUse;
    }

    public struct UEYE_CAMERA_LIST
    {
        public UInt32 dwCount;
        public UEYE_CAMERA_INFO[] uci;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UEYE_CAPTURE_STATUS_INFO
    {
        public UInt32 dwCapStatusCnt_Total;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public UInt32[] adwCapStatusCnt_Detail;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IO_GPIO_CONFIGURATION
    {
        public UInt32 u32Gpio;
        public UInt32 u32Caps;
        public UInt32 u32Configuration;
        public UInt32 u32State;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public UInt32[] u32Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IO_FLASH_PARAMS
    {
        public Int32 s32Delay;
        public UInt32 u32Duration;
    }

    public const Int32 IS_NO_SUCCESS = -1;
    public const Int32 IS_SUCCESS = 0;
    public const Int32 IS_DONT_WAIT = 0;
    public const Int32 IS_USE_DEVICE_ID = 0x8000;
    public const Int32 IS_GET_COLOR_MODE = 0x8000;
    public const Int32 IS_SET_GAINBOOST_OFF = 0x0000;
    public const Int32 IS_SET_GAINBOOST_ON = 0x0001;
    public const Int32 IS_SET_ROP_MIRROR_UPDOWN = 0x0008;
    public const Int32 IS_SET_ROP_MIRROR_LEFTRIGHT = 0x0020;
    public const Int32 IS_TRIGGER_TIMEOUT = 0;

    public const Int32 IS_CONV_MODE_NONE = 0x0000;
    public const Int32 IS_CONV_MODE_SOFTWARE = 0x0001;
    public const Int32 IS_CONV_MODE_SOFTWARE_3X3 = 0x0002;
    public const Int32 IS_CONV_MODE_SOFTWARE_5X5 = 0x0004;
    public const Int32 IS_CONV_MODE_HARDWARE_3X3 = 0x0008;
    public const Int32 IS_CONV_MODE_OPENCL_3X3 = 0x0020;
    public const Int32 IS_CONV_MODE_OPENCL_5X5 = 0x0040;
    public const Int32 IS_CONV_MODE_JPEG = 0x0100;

    public const Int32 IS_CAP_STATUS_API_NO_DEST_MEM = 0xa2;
    public const Int32 IS_CAP_STATUS_API_IMAGE_LOCKED = 0xa5;
    public const Int32 IS_CAP_STATUS_DRV_OUT_OF_BUFFERS = 0xb2;
    public const Int32 IS_CAP_STATUS_DRV_DEVICE_NOT_READY = 0xb4;
    public const Int32 IS_CAP_STATUS_USB_TRANSFER_FAILED = 0xc7;
    public const Int32 IS_CAP_STATUS_DEV_TIMEOUT = 0xd6;
    public const Int32 IS_CAP_STATUS_ETH_BUFFER_OVERRUN = 0xe4;
    public const Int32 IS_CAP_STATUS_ETH_MISSED_IMAGES = 0xe5;
    public const UInt32 IS_CAPTURE_STATUS_INFO_CMD_RESET = 1;
    public const UInt32 IS_CAPTURE_STATUS_INFO_CMD_GET = 2;

    public const UInt32 IS_AOI_IMAGE_SET_AOI = 0x0001;
    public const UInt32 IS_AOI_IMAGE_GET_AOI = 0x0002;
    public const UInt32 IS_EXPOSURE_CMD_SET_EXPOSURE = 12;
    public const UInt32 IS_PIXELCLOCK_CMD_GET = 5;
    public const UInt32 IS_PIXELCLOCK_CMD_SET = 6;
    public const UInt32 IS_EDGE_ENHANCEMENT_CMD_SET = 4;
    public const UInt32 IS_DEVICE_FEATURE_CMD_SET_SHUTTER_MODE = 6;
    public const UInt32 IS_DEVICE_FEATURE_CMD_GET_SHUTTER_MODE = 7;
    public const UInt32 IS_DEVICE_FEATURE_CMD_SET_SENSOR_OVERFLOW_COMPENSATION = 32;
    public const UInt32 IS_BLACKLEVEL_CMD_GET_CAPS = 1;
    public const UInt32 IS_BLACKLEVEL_CMD_GET_MODE = 3;
    public const UInt32 IS_BLACKLEVEL_CMD_SET_MODE = 4;
    public const UInt32 IS_BLACKLEVEL_CMD_GET_OFFSET_DEFAULT = 5;
    public const UInt32 IS_BLACKLEVEL_CMD_GET_OFFSET = 8;
    public const UInt32 IS_BLACKLEVEL_CMD_SET_OFFSET = 9;
    public const Int32 IS_BLACKLEVEL_CAP_SET_AUTO_BLACKLEVEL = 1;
    public const Int32 IS_AUTO_BLACKLEVEL_OFF = 0;
    public const Int32 IS_AUTO_BLACKLEVEL_ON = 1;
    public const UInt32 IS_IO_CMD_GPIOS_SET_CONFIGURATION = 19;
    public const UInt32 IS_IO_CMD_FLASH_SET_MODE = 22;
    public const UInt32 IS_IO_CMD_FLASH_SET_PARAMS = 28;
    public const UInt32 IO_GPIO_1 = 0x0001;
    public const UInt32 IO_GPIO_2 = 0x0002;
    public const UInt32 IS_GPIO_I2C = 0x0040;
    public const UInt32 IO_FLASH_MODE_TRIGGER_HI_ACTIVE = 2;

    // The driver calls: no camera is reached, every call fails with IS_NO_SUCCESS; the camera list
    // is empty.
    public static Int32 GetCameraList(ref UEYE_CAMERA_LIST list)
    {
        list.dwCount = 0;
        list.uci = new UEYE_CAMERA_INFO[0];
        return IS_SUCCESS;
    }

    /// <summary>
    /// Leaves phCam as the caller passed it, where the driver would open the camera and write its
    /// handle there.
    /// </summary>
    public static Int32 is_InitCamera(ref Int32 phCam, IntPtr hWnd) { return IS_NO_SUCCESS; }
    public static Int32 is_ExitCamera(Int32 hCam) { return IS_NO_SUCCESS; }
    public static Int32 is_GetSensorInfo(Int32 hCam, ref SENSORINFO pInfo) { return IS_NO_SUCCESS; }
    public static Int32 is_GetCameraInfo(Int32 hCam, ref CAMINFO pInfo) { return IS_NO_SUCCESS; }
    public static Int32 is_CaptureVideo(Int32 hCam, Int32 wait) { return IS_NO_SUCCESS; }
    public static Int32 is_StopLiveVideo(Int32 hCam, Int32 wait) { return IS_NO_SUCCESS; }
    public static Int32 is_FreezeVideo(Int32 hCam, Int32 wait) { return IS_NO_SUCCESS; }
    public static Int32 is_ForceTrigger(Int32 hCam) { return IS_NO_SUCCESS; }
    /// <summary>
    /// Leaves ppcImgMem and pid as passed, so no image memory is allocated and the pointer keeps
    /// whatever the caller set, often IntPtr.Zero.
    /// </summary>
    public static Int32 is_AllocImageMem(Int32 hCam, Int32 width, Int32 height, Int32 bits, ref IntPtr ppcImgMem, ref Int32 pid) { return IS_NO_SUCCESS; }
    public static Int32 is_FreeImageMem(Int32 hCam, IntPtr pcImgMem, Int32 id) { return IS_NO_SUCCESS; }
    public static Int32 is_SetImageMem(Int32 hCam, IntPtr pcImgMem, Int32 id) { return IS_NO_SUCCESS; }
    public static Int32 is_AddToSequence(Int32 hCam, IntPtr pcImgMem, Int32 id) { return IS_NO_SUCCESS; }
    public static Int32 is_ClearSequence(Int32 hCam) { return IS_NO_SUCCESS; }
    public static Int32 is_InitImageQueue(Int32 hCam, Int32 nMode) { return IS_NO_SUCCESS; }
    public static Int32 is_ExitImageQueue(Int32 hCam) { return IS_NO_SUCCESS; }
    public static Int32 is_WaitForNextImage(Int32 hCam, UInt32 timeout, ref IntPtr ppcMem, ref Int32 imageID) { return IS_NO_SUCCESS; }
    public static Int32 is_UnlockSeqBuf(Int32 hCam, Int32 nNum, IntPtr pcMem) { return IS_NO_SUCCESS; }
    public static Int32 is_GetImageInfo(Int32 hCam, Int32 imageBufferID, ref UEYEIMAGEINFO pImageInfo, Int32 imageInfoSize) { return IS_NO_SUCCESS; }
    public static Int32 is_CaptureStatus(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_AOI(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_Exposure(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_PixelClock(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_IO(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_DeviceFeature(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_EdgeEnhancement(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_Blacklevel(Int32 hCam, UInt32 nCommand, IntPtr pParam, UInt32 cbSizeOfParam) { return IS_NO_SUCCESS; }
    public static Int32 is_SetColorMode(Int32 hCam, Int32 mode) { return IS_NO_SUCCESS; }
    public static Int32 is_SetColorConverter(Int32 hCam, Int32 colorMode, Int32 convertMode) { return IS_NO_SUCCESS; }
    public static Int32 is_GetColorConverter(Int32 hCam, Int32 colorMode, ref Int32 currentConvertMode, ref Int32 defaultConvertMode, ref Int32 supportedConvertModes) { return IS_NO_SUCCESS; }
    public static Int32 is_SetExternalTrigger(Int32 hCam, Int32 triggerMode) { return IS_NO_SUCCESS; }
    public static Int32 is_SetTriggerDelay(Int32 hCam, Int32 delay) { return IS_NO_SUCCESS; }
    public static Int32 is_SetTimeout(Int32 hCam, Int32 mode, UInt32 timeout) { return IS_NO_SUCCESS; }
    public static Int32 is_SetFrameRate(Int32 hCam, Double fps, ref Double newFps) { return IS_NO_SUCCESS; }
    public static Int32 is_SetRopEffect(Int32 hCam, Int32 effect, Int32 param, Int32 reserved) { return IS_NO_SUCCESS; }
    public static Int32 is_SetHardwareGain(Int32 hCam, Int32 master, Int32 red, Int32 green, Int32 blue) { return IS_NO_SUCCESS; }
    public static Int32 is_SetGainBoost(Int32 hCam, Int32 mode) { return IS_NO_SUCCESS; }
    public static Int32 is_SetSaturation(Int32 hCam, Int32 chromU, Int32 chromV) { return IS_NO_SUCCESS; }
    public static Int32 is_LoadParameters(Int32 hCam, byte[] fileName) { return IS_NO_SUCCESS; }
    public static Int32 is_SaveParameters(Int32 hCam, byte[] fileName) { return IS_NO_SUCCESS; }
    public static Int32 is_WriteI2C(Int32 hCam, Int32 deviceAddr, Int32 registerAddr, byte[] data, Int32 length) { return IS_NO_SUCCESS; }
    public static Int32 is_ReadI2C(Int32 hCam, Int32 deviceAddr, Int32 registerAddr, byte[] data, Int32 length) { return IS_NO_SUCCESS; }
}
