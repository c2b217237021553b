// Stand-in for the IDS uEye .NET SDK (uEyeDotNet): the enumerations the 040 camera driver uses,
// with only the members it names. Flag values are distinct bits as in the SDK.
using System;

namespace uEye.Defines
{
    public enum Status
    {
        NoSuccess = -1,
        Success = 0,
        InvalidCameraHandle = 1,
        Timeout = 122
    }

    public enum ColorMode
    {
    }

    public enum ColorConvertMode
    {
    }

    [Flags]
    public enum TriggerMode
    {
        Hi_Lo = 0x1,
        Continuous = 0x1000
    }

    [Flags]
    public enum RopEffectMode
    {
        UpDown = 0x8,
        LeftRight = 0x10
    }

    public enum Shuttermode
    {
        RollingGlobal = 0x10
    }

    public enum BlackLevelMode
    {
        Off = 0,
        Automatic = 1
    }

    [Flags]
    public enum BlackLevelCap
    {
        AutomaticMode = 0x2
    }

    public enum TimeoutMode
    {
        Expose = 1
    }

    public enum DeviceParameter
    {
        Force = 1
    }
}

namespace uEye.Defines.IO
{
    public enum GPIO
    {
        Four = 0x8
    }

    [Flags]
    public enum GPIOConfiguration
    {
        Flash = 0x4
    }

    public enum State
    {
        Low = 0,
        High = 1
    }
}
