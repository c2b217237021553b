// Stand-in for the mvIMPACT Acquire SDK: the enums its callers name (values as the SDK defines them).
using System;

namespace mv.impact.acquire
{
    /// <summary>Driver error codes; negative, DMR_NO_ERROR is 0.</summary>
    public enum TDMR_ERROR
    {
        DMR_NO_ERROR = 0,
        DEV_REQUEST_CANT_BE_UNLOCKED = -2115,
        DEV_NO_FREE_REQUEST_AVAILABLE = -2118,
        DEV_WAIT_FOR_REQUEST_FAILED = -2119,
        DMR_WAIT_ABANDONED = -2135,
        DMR_EXECUTION_FAILED = -2136,
        DEV_REQUEST_ALREADY_IN_USE = -2137
    }

    /// <summary>Property handling error codes; only the type is used here.</summary>
    public enum TPROPHANDLING_ERROR
    {
    }

    public enum TBoolean
    {
        bFalse = 0,
        bTrue = 1
    }

    public enum TDeviceState
    {
        dsAbsent = 0,
        dsPresent = 1
    }

    public enum TRequestResult
    {
        rrOK = 0
    }

    public enum TRequestState
    {
        rsWaiting = 1,
        rsCapturing = 2,
        rsReady = 3,
        rsBeingConfigured = 4
    }

    [Flags]
    public enum TMirrorMode
    {
        mmOff = 0,
        mmTopDown = 1,
        mmLeftRight = 2
    }

    public enum TColorProcessingMode
    {
        cpmAuto = 0,
        cpmRaw = 1,
        cpmBayer = 2,
        cpmBayerToMono = 3,
        cpmRawToPlanes = 4
    }

    public enum TBayerConversionMode
    {
        bcmLinearInterpolation = 0,
        bcmAuto = 2,
        bcmPacked = 3,
        bcmLinearPacked = 4
    }

    public enum TFlatFieldFilterMode
    {
        ffmOff = 0,
        ffmOn = 1
    }

    public enum TImageProcessingMode
    {
        ipmDefault = 0
    }

    public enum TImageProcessingOptimization
    {
        ipoMaximizeSpeed = 0
    }

    public enum TRequestImageMemoryMode
    {
        rimmAuto = 0,
        rimmUser = 1
    }

    public enum TAcquisitionStartStopBehaviour
    {
        assbDefault = 0,
        assbUser = 1
    }

    /// <summary>Storage flags of load/saveSetting; the caller passes its own value.</summary>
    public enum TStorageFlag
    {
    }
}
