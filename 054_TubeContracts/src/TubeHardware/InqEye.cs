/*
 * Defines the contract of a camera, covering image memory and sequences, capture and trigger
 * control, and sensor settings such as AOI, exposure, gain and color conversion. It also covers
 * ini and parameter files and I2C or serial register access. Most methods return an int.
 * nqI2CErrors below counts the non-zero results handed to its Count method, and I2CErrors exposes
 * that counter for each camera.
 */
namespace TubeHardware
{
    public interface InqEye
    {
        bool AllowConfigureGPIOforI2C { get; set; }
        /// <summary>
        /// Counts the failed I2C reads and writes.
        /// </summary>
        nqI2CErrors I2CErrors { get; }
        int Handle { get; }
        SerialPortType PortType { get; }
        bool SuppressI2CReadCommunication { get; set; }
        bool SuppressI2CWriteCommunication { get; set; }
        int AddToSequence(System.IntPtr pMem, int nId);
        /// <summary>
        /// The allocated pointer and id come back through the two ref arguments, and
        /// WaitForNextImage fills a pair of the same types.
        /// </summary>
        int AllocImageMem(int width, int height, int bits, ref System.IntPtr ppcImg, ref int pid);
        /// <summary>
        /// AOI, CaptureStatus, Exposure and PixelClock share one shape: a command or mode, a
        /// pointer to a parameter block, and that block's size as a uint.
        /// </summary>
        int AOI(uint nMode, System.IntPtr pParam, uint SizeOfParam);
        int GetAoi(out System.Drawing.Rectangle aoi);
        string AppendSerialNumberToFilename(string filename, char separator);
        int CaptureStatus(uint nCommand, System.IntPtr pParam, uint SizeOfParam);
        int CaptureVideo(int wait = 0);
        int ClearSequence();
        void ConfigureGPIOforI2C();
        int ExitCamera();
        int ExitImageQueue();
        int Exposure(uint nMode, System.IntPtr pParam, uint SizeOfParam);
        int ForceTrigger();
        void FreeImageMem();
        int FreezeVideo(int wait);
        string GetCameraModel();
        int GetColorConverter(int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes);
        int GetColorMode();
        nqEyeColorConverter GetCurrentColorConverter();
        int GetEyeConvMode(nqEyeColorConverter mode);
        string GetIniFileName();
        int GetPixelClock(out uint aPixelClock);
        void GetResolution(out int Width, out int Height);
        int GetSensorInfo();
        string GetSerialNumber();
        int GetShutterMode(out uint nShutterMode);
        string GetWhiteBalanceFilename(int StrobeModeIndex, bool backingBarIsAngled, bool forceWithSerialNumber);
        bool HasBackingBarAngledConfiguration();
        void InitializeImageMemory(int numberOfBuffers, int imageWidth, int imageHeight);
        int InitImageQueue(int mode = 0);
        int IO(uint nCommand, System.IntPtr pParam, uint SizeOfParam);
        bool IsOpen();
        void LoadIniFile(uint maxPixelClock, out uint pixelClock, bool checkSimulationMode = false);
        /// <summary>
        /// The file name is passed as a byte array rather than a string, so the caller must build
        /// that array.
        /// </summary>
        int LoadParameters(byte[] pFilename);
        int PixelClock(uint nCommand, System.IntPtr pParam, uint SizeOfParam);
        int ReadI2C(int s32DeviceAddr, int s32RegisterAddr, ref byte[] pData);
        void SaveIniFile();
        int SaveParameters(byte[] pFilename);
        int SetAoi(int x, int y, int width, int height);
        int SetColorConverter(int ColorMode, int ConvertMode);
        int SetColorMode(int ColorMode);
        int SetCurrentColorConverter(nqEyeColorConverter mode);
        int SetE2VSensorStartOverflowCompensation(bool isCompensation);
        int SetEdgeEnhancementValue(uint value);
        int SetEncoderOffset(int encoderOffset);
        int SetExternalTrigger(int nTriggerMode);
        int SetGainBoost(bool enableGainBoost);
        /// <summary>
        /// The three color factors are -1 when omitted, so a call can pass only masterGainFactor.
        /// </summary>
        int SetHardwareGain(int masterGainFactor, int redGainFactor = -1, int greenGainFactor = -1, int blueGainFactor = -1);
        /// <summary>
        /// Both durations are uint microseconds while flashDelay_us is a signed int, so only the
        /// delay can be negative.
        /// </summary>
        void SetIllumination(uint exposureTime_us, uint flashDuration_us, int flashDelay_us);
        int SetImageMem(System.IntPtr pImgMem, int id);
        int SetPixelClock(uint aPixelClock);
        int SetRopEffect(int effect, int param, int reserved);
        int SetSaturation(int ChromU, int ChromV);
        int SetShutterMode(uint nShutterMode);
        int SetTriggerDelay(int us);
        /// <summary>
        /// The unit is 10 ms per step, so a value of 100 gives one second.
        /// </summary>
        int SetTriggerTimeout(uint timeoutIn10MS);
        int set_LeftRightMirror(bool activate);
        /// <summary>
        /// The stripe height comes back through the out parameter realHeight, apart from the int
        /// return.
        /// </summary>
        int set_stripeAOI(bool aLeftRightMirror, bool aUpDownMirror, int aSensorHeight, int aStripeWidth, int aRequestedStripeHeight, int aStripeOffset, int correctionOffset, int correctionExpansion, out int realHeight);
        int set_UpDownMirror(bool activate);
        int StopLiveVideo(int mode);
        string ToString();
        int UnlockAllImageBuffers();
        int UnlockSeqBuf(int nNum, System.IntPtr pcMem);
        int WaitForNextImage(uint timeout, ref System.IntPtr ppcImg, ref int pid);
        int WriteOverSerialBus(SerialPortType aUsedPort, byte s32DeviceAddr, int s32RegisterAddr, bool bEnablePolling, byte[] pData, int s32Length = 0, bool disableRewrite = false);
    }

    /// <summary>
    /// The number of failed I2C transfers of a camera.
    /// </summary>
    public class nqI2CErrors
    {
        /// <summary>
        /// The value starts at zero and only Count raises it, because the private setter keeps
        /// outside code from changing it.
        /// </summary>
        public int Errors { get; private set; }

        /// <summary>
        /// Counts a transfer's driver result when it is not success (0) and returns it.
        /// </summary>
        public int Count(int result)
        {
            // Any non-zero value counts, negative or positive, so the results 0, -1 and 3 leave
            // Errors at 2.
            if (result != 0)
                Errors++;
            // The input comes back unchanged, so a driver call can be wrapped as in
            // Count(ReadI2C(...)) and its result still tested.
            return result;
        }
    }
}
