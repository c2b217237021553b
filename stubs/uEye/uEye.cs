// Stand-in for IDS's uEye.cs, the C# wrapper of the uEye C API (class uEye in the global
// namespace, which callers take in with `using static uEye`): only the structs and fields the
// callers use. No call reaches a camera.
using System;
using System.Runtime.InteropServices;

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

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct SENSORINFO
    {
        public UInt16 SensorID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string strSensorName;
        public Int32 nMaxWidth;
        public Int32 nMaxHeight;
    }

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
}
