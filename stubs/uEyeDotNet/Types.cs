// Stand-in for the IDS uEye .NET SDK (uEyeDotNet): the structures the 040 camera driver reads,
// with only the fields it reads.
using System.Drawing;

namespace uEye.Types
{
    public struct CameraInformation
    {
        public uint CameraID;
        public uint DeviceID;
        public string SerialNumber;
        public string Model;
    }

    public struct SensorInfo
    {
        public string SensorName;
        public Size MaxSize;
    }

    public struct ImageInfo
    {
        public ulong TimestampTick;
    }
}
