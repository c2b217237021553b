using System;

namespace TubeHardware
{
    /// <summary>
    /// Raised when the distance between images changes, with a choice on the trigger offset.
    /// </summary>
    public delegate void NotifyUpdateDistanceBetweenImagesHandler(bool fullResolution, int encoderPulses, ResetTriggerOffsetControl resetTriggerOffsetControl);
    public delegate void NotifyUpdateSpecialModesHandler(bool fullResolution, ushort currentDistanceBetweenImages_EncoderPulses);
    public delegate void NotifyUpdateTriggerOffsetHandler(bool fullResolution, int encoderPulses);

    /// <summary>
    /// Tells a handler whether to keep, zero or maximize the trigger offset.
    /// </summary>
    public enum ResetTriggerOffsetControl : int
    {
        tocDontChange,
        tocResetToZero,
        tocSetToMaxValue
    }

    //=====================================================
    [Flags]
    public enum SerialPortType : int
    {
        /// <summary>
        /// Zero is undefined, and auto is its own bit.
        /// </summary>
        sptUndefined = 0,
        sptAuto = 1,
        sptI2C = 1 << 1,
        sptUART = 1 << 2,
        sptxLE = 1 << 4,
        sptxCP = 1 << 5,
        /// <summary>
        /// These combine the I2C bit with one camera type bit.
        /// </summary>
        sptI2CxLE = sptI2C | sptxLE,
        sptI2CxCP = sptI2C | sptxCP
    }

    //========================================================
    public enum nqEyeColorConverter : int
    {
        /// <summary>
        /// Zero is the error return.
        /// </summary>
        IS_RETURN_ERROR = 0, //return values 
        IS_NOT_PORTABLE,     // IDS models is32PortableConvert 0 if Bayer conversion is not portable for 
                            // usage in other operation systems
        IS_UNKNOWN,         // unknown current color converter
        IS_CONV_MODE_NONE,  // no color conversion
        IS_CONV_MODE_SOFTWARE,    // normal software color conversion
        IS_CONV_MODE_SOFTWARE_3X3, // software color conversion 3x3 optimized
        IS_CONV_MODE_SOFTWARE_5X5, // software color conversion 5x5 optimized
        IS_CONV_MODE_HARDWARE_3X3, // hardware color conversion 3x3 optimized
        IS_CONV_MODE_OPENCL_3X3,   // OpenCL based color conversion
        IS_CONV_MODE_OPENCL_5X5,   // optimized 5x5 OpenCL based color conversion
        IS_CONV_MODE_JPEG,  //JPEG decompression DIB (YCbCr)  JPEG  

    };

    /// <summary>
    /// Hardware constants for timing, trigger detection and simulation.
    /// </summary>
    public static class nqHardwareConst
    {
        public const int TryCalibrationCounter = 3;
        public const int HardwareTrigger = 0x1001;

        // StripeCameraSimulation
        public const string StripeCameraModelForSimulationMode = "UI124xLE-C";
        public const int StripeWidthPerCameraForSimulationMode = 1280;
        public const int CameraSensorHeightOfStripeCamerasForSimulationMode = 1024;

        // TraversingCameraSimulation
        public const string TraversingCameraModelForSimulationMode = "UI124xLE-C";
        public const int TraversingCameraImageWidthForSimulationMode = 1280;
        public const int TraversingCameraImageHeightForSimulationMode = 1024;
        public const uint TriggerTimeout = 429496729u;

        /// <summary>
        /// Timeouts are in milliseconds.
        /// </summary>
        public const int DefaultThreadJoinTimeout = 5000;
        /// <summary>
        /// Below this speed in metres per second missed triggers are not detected.
        /// </summary>
        public const double MinSpeedMissedTriggerDetect_m_per_sec = 5.0 / 6.0;
        public const long TriggersSinceLastMachineStopCounterResetPreventValue = 5;
        public const int SkipIdsTimingMeasureForMissedTriggerAfterStart = 3; // measure after this amount of triggers
        /// <summary>
        /// The counts of missed triggers that raise an emergency error run from 1 to 4.
        /// </summary>
        public const int MissedTriggerAsEmergencyError = 1;
        public const int MinMissedTriggerAsEmergencyError = 1;
        public const int MaxMissedTriggerAsEmergencyError = 4;
        public const int ReconnectTimeout_ms = 20000;
    }
}
