/*
 * Wraps one uEye camera so that each hardware call goes either to the native uEye driver through
 * the camera handle or, when mEyeSim is set, to the file playback simulation. Many settings calls
 * simply return IS_SUCCESS for a simulated camera. Instances come only from CreateRealCamera or
 * CreateSimulatedCamera, which open the device and then cache the sensor and camera info. The
 * model, serial number and resolution are read from that cached info, and so are the ini and white
 * balance file names built from them. Image buffers allocated by InitializeImageMemory are kept in
 * a list that FreeImageMem and UnlockAllImageBuffers walk. Pointer-based driver calls marshal
 * their value through WithStruct.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using AuxiliaryFunctions.IO;
using Native;
using static uEye;

namespace TubeHardware
{
    /// <summary>
    /// Camera over the uEye API or its file simulation (<see cref="nqEyeSimulation"/>).
    /// </summary>
    public class nqEye : InqEye
    {
        /// <summary>
        /// The mode's name is part of the ini and white balance file names, and it is handed to the
        /// simulation, which keeps its own copy.
        /// </summary>
        public enum CameraModes
        {
            Stripe,
            Traversing
        }

        /// <summary>
        /// Sensor size in pixels.
        /// </summary>
        public struct Resolution
        {
            public int X;
            public int Y;

            public Resolution(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Result code the driver returns on success, and the code every simulated call returns;
        /// uEyeThreadCheck throws on anything else.
        /// </summary>
        private const int IS_SUCCESS = 0;
        private const int IS_NO_SUCCESS = -1;
        /// <summary>
        /// A forced image result keeps its capture status flags for TakeForcedStatus only when its
        /// code equals this value.
        /// </summary>
        private const int IS_CAPTURE_STATUS = 3;

        /// <summary>
        /// Holds the device ID until is_InitCamera replaces it with the driver's handle; for a
        /// simulated camera it stays the camera ID.
        /// </summary>
        private int m_hCam;
        private CameraModes m_CameraMode;
        /// <summary>
        /// Set only after a successful init and cleared by ExitCamera; a simulated camera reports
        /// the simulation's own open state instead.
        /// </summary>
        private bool m_IsOpen;
        /// <summary>
        /// The last mode passed to SetColorMode; a simulated camera answers GetColorMode from it,
        /// because there is no driver to ask.
        /// </summary>
        private int m_ColorMode;
        /// <summary>
        /// Changes only when SetCurrentColorConverter succeeds; the initial IS_UNKNOWN maps to
        /// IS_CONV_MODE_NONE in GetEyeConvMode.
        /// </summary>
        private nqEyeColorConverter m_ColorConverter = nqEyeColorConverter.IS_UNKNOWN;
        /// <summary>
        /// The last AOI requested through SetAoi; GetAoi returns it for a simulated camera and when
        /// the driver read fails.
        /// </summary>
        private Rectangle m_Aoi;
        /// <summary>
        /// Flags of a forced capture status result, waiting for the one TakeForcedStatus call that
        /// takes them.
        /// </summary>
        private nqEyeStatus.nqEyeStatusFlags? m_ForcedStatus;
        /// <summary>
        /// Pointer and buffer ID of each allocation, in allocation order; it is filled by
        /// InitializeImageMemory and emptied only by FreeImageMem.
        /// </summary>
        private readonly List<KeyValuePair<IntPtr, int>> m_ImageMemory = new List<KeyValuePair<IntPtr, int>>();
        /// <summary>
        /// Column offset, row offset and extra bottom rows that set_stripeAOI applies to every
        /// stripe AOI.
        /// </summary>
        private readonly int m_HShift;
        private readonly int m_VShift;
        private readonly int m_AoiExtensionBottom;
        /// <summary>
        /// Cached camera info and the source of the serial number used in file names and in
        /// ToString; only a successful GetCameraInfo replaces it.
        /// </summary>
        private CAMINFO m_CameraInfo;

        /// <summary>
        /// The file playback that answers instead of the driver; null for a real camera.
        /// </summary>
        public nqEyeSimulation mEyeSim;

        /// <summary>
        /// Filled by GetSensorInfo at creation; it supplies the model name and the maximum width
        /// and height.
        /// </summary>
        public SENSORINFO sensorInfo;

        /// <summary>
        /// Private, so every camera is built by one of the two factories and is either opened on
        /// the driver or backed by a simulation.
        /// </summary>
        private nqEye(CameraModes mode, int hCam, int hShift, int vShift, int aoiExtensionBottom, SerialPortType portType)
        {
            m_CameraMode = mode;
            m_hCam = hCam;
            m_HShift = hShift;
            m_VShift = vShift;
            m_AoiExtensionBottom = aoiExtensionBottom;
            PortType = portType;
        }

        /// <summary>
        /// Opens the uEye camera with the given device ID; its port type comes from the map, by
        /// device ID, else the driver finds it (sptAuto).
        /// </summary>
        public static nqEye CreateRealCamera(CameraModes mode, int cameraId, int hShift, int vShift, int aoiExtensionBottom, Dictionary<byte, SerialPortType> portTypes)
        {
            // The device ID is cast to byte for the lookup; a missing map or a missing entry
            // selects sptAuto, for example ID 3 without an entry.
            if (portTypes == null || !portTypes.TryGetValue((byte)cameraId, out SerialPortType portType))
            {
                portType = SerialPortType.sptAuto;
            }
            var camera = new nqEye(mode, cameraId, hShift, vShift, aoiExtensionBottom, portType);
            // The device ID is passed with IS_USE_DEVICE_ID; the driver returns the handle.
            int hCam = cameraId | IS_USE_DEVICE_ID;
            // On failure nothing is kept: the exception carries the driver's code, and the
            // half-built camera is not returned.
            int ret = is_InitCamera(ref hCam, IntPtr.Zero);
            if (ret != IS_SUCCESS)
            {
                throw new CameraInitializationException(ret, $"uEye camera {cameraId} could not be opened");
            }
            camera.m_hCam = hCam;
            camera.m_IsOpen = true;
            // Sensor and camera info are read once here, before any caller can ask for the model,
            // serial number or file names.
            camera.GetSensorInfo();
            camera.GetCameraInfo(ref camera.m_CameraInfo);
            return camera;
        }

        public static nqEye CreateSimulatedCamera(CameraModes mode, int cameraId, int hShift, int vShift, int aoiExtension, int noOfStripeBuffers, int noOfTraversingCameraBuffers)
        {
            // The port type is sptUndefined because ReadI2C and WriteOverSerialBus return success
            // at once while mEyeSim is set.
            var camera = new nqEye(mode, cameraId, hShift, vShift, aoiExtension, SerialPortType.sptUndefined);
            camera.mEyeSim = new nqEyeSimulation(mode, cameraId, noOfStripeBuffers, noOfTraversingCameraBuffers);
            // The simulation is initialised before GetSensorInfo, which then reads the sensor data
            // from the simulation for the camera mode.
            camera.mEyeSim.InitCamera();
            camera.GetSensorInfo();
            camera.GetCameraInfo(ref camera.m_CameraInfo);
            return camera;
        }

        public CameraModes CameraMode
        {
            get { return m_CameraMode; }
            set
            {
                m_CameraMode = value;
                // The simulation keeps its own mode field, so a change here is passed on to keep
                // both in step.
                if (mEyeSim != null)
                {
                    mEyeSim.mCameraMode = value;
                }
            }
        }

        public bool AllowConfigureGPIOforI2C { get; set; }

        public nqI2CErrors I2CErrors { get; } = new nqI2CErrors();

        public int Handle => m_hCam;

        public SerialPortType PortType { get; }

        public bool SuppressI2CReadCommunication { get; set; }

        public bool SuppressI2CWriteCommunication { get; set; }

        public int AddToSequence(IntPtr pMem, int nId)
        {
            return mEyeSim != null ? mEyeSim.AddToSequence(pMem, nId) : is_AddToSequence(m_hCam, pMem, nId);
        }

        public int AllocImageMem(int width, int height, int bits, ref IntPtr ppcImg, ref int pid)
        {
            return mEyeSim != null ? mEyeSim.AllocImageMem(width, height, bits, ref ppcImg, ref pid) : is_AllocImageMem(m_hCam, width, height, bits, ref ppcImg, ref pid);
        }

        public int AOI(uint nMode, IntPtr pParam, uint SizeOfParam)
        {
            return mEyeSim != null ? mEyeSim.AOI(nMode, pParam, SizeOfParam) : is_AOI(m_hCam, nMode, pParam, SizeOfParam);
        }

        public int GetAoi(out Rectangle aoi)
        {
            aoi = m_Aoi;
            if (mEyeSim != null)
            {
                return IS_SUCCESS;
            }
            var rect = new IS_RECT();
            // The driver fills the IS_RECT through the pointer, and WithStruct copies the result
            // back into rect.
            int ret = WithStruct(ref rect, p => is_AOI(m_hCam, IS_AOI_IMAGE_GET_AOI, p, (uint)Marshal.SizeOf(typeof(IS_RECT))));
            if (ret == IS_SUCCESS)
            {
                aoi = new Rectangle(rect.s32X, rect.s32Y, rect.s32Width, rect.s32Height);
            }
            return ret;
        }

        public int SetAoi(int x, int y, int width, int height)
        {
            // Stored before the driver call, so m_Aoi holds the requested AOI even when setting it
            // fails.
            m_Aoi = new Rectangle(x, y, width, height);
            var rect = new IS_RECT { s32X = x, s32Y = y, s32Width = width, s32Height = height };
            return WithStruct(ref rect, p => AOI(IS_AOI_IMAGE_SET_AOI, p, (uint)Marshal.SizeOf(typeof(IS_RECT))));
        }

        /// <summary>
        /// The AOI of one stripe: sensor rows from the stripe offset (plus the vertical shift),
        /// requestedHeight rows plus the hidden extension at the bottom; mirrored up-down the rows
        /// are counted from the sensor bottom. The correction rows (blocked sensor rows) widen the
        /// AOI by correctionExpansion from correctionOffset on. realHeight is the stripe height
        /// used.
        /// </summary>
        public int set_stripeAOI(bool aLeftRightMirror, bool aUpDownMirror, int aSensorHeight, int aStripeWidth, int aRequestedStripeHeight, int aStripeOffset, int correctionOffset, int correctionExpansion, out int realHeight)
        {
            // Example: requested 100 rows, extension 8, stripe offset 200 and vertical shift 4
            // give 108 rows from row 204; a correction offset of 250 lies inside, so an expansion
            // of 16 makes it 124.
            int height = aRequestedStripeHeight + m_AoiExtensionBottom;
            int y = aStripeOffset + m_VShift;
            // Correction rows are added only when the correction offset falls inside the
            // unmirrored AOI.
            if (correctionExpansion > 0 && correctionOffset >= y && correctionOffset < y + height)
            {
                height += correctionExpansion;
            }
            if (aUpDownMirror)
            {
                // Continuing the example with a sensor height of 1000: the AOI starts at 1000 -
                // 204 - 124 = 672, so it covers the same rows counted from the bottom.
                y = aSensorHeight - y - height;
            }
            // Clamps the start so the whole AOI fits on the sensor, between row 0 and sensorHeight
            // - height.
            y = Math.Max(0, Math.Min(y, aSensorHeight - height));
            // The extension rows and correction rows are not included in realHeight; callers get
            // the requested stripe height.
            realHeight = aRequestedStripeHeight;
            return SetAoi(m_HShift, y, aStripeWidth, height);
        }

        public string AppendSerialNumberToFilename(string filename, char separator)
        {
            // Example: "a_b.ini" with '_' and serial number 123 gives "a_b_123.ini"; any folder
            // part of filename is dropped.
            return Path.GetFileNameWithoutExtension(filename) + separator + GetSerialNumber() + Path.GetExtension(filename);
        }

        public int CaptureStatus(uint nCommand, IntPtr pParam, uint SizeOfParam)
        {
            return mEyeSim != null ? IS_SUCCESS : is_CaptureStatus(m_hCam, nCommand, pParam, SizeOfParam);
        }

        /// <summary>
        /// Reads and resets the capture status of this camera (see
        /// <see cref="nqEyeStatus.CaptureStatusAndLogErrors"/>).
        /// </summary>
        public nqEyeStatus.nqEyeStatusFlags CaptureStatusAndLogErrors(int cameraIndex, bool logErrors)
        {
            return nqEyeStatus.CaptureStatusAndLogErrors(this, cameraIndex, logErrors, false);
        }

        /// <summary>
        /// Flags forced by <see cref="OverwriteCameraResultCommand"/> with the last image result,
        /// handed out once.
        /// </summary>
        internal nqEyeStatus.nqEyeStatusFlags? TakeForcedStatus()
        {
            // Reading the field clears it, so a forced status reaches one status read only.
            var status = m_ForcedStatus;
            m_ForcedStatus = null;
            return status;
        }

        public int CaptureVideo(int wait = IS_DONT_WAIT)
        {
            return mEyeSim != null ? mEyeSim.CaptureVideo(wait) : is_CaptureVideo(m_hCam, wait);
        }

        public int ClearSequence()
        {
            return mEyeSim != null ? mEyeSim.ClearSequence() : is_ClearSequence(m_hCam);
        }

        /// <summary>
        /// Switches GPIO 1 and 2 to I2C; only while <see cref="AllowConfigureGPIOforI2C"/> is set.
        /// </summary>
        public void ConfigureGPIOforI2C()
        {
            // Returns without doing anything for a simulated camera or while not allowed; a
            // failing driver call is only logged as a warning.
            if (!AllowConfigureGPIOforI2C || mEyeSim != null)
            {
                return;
            }
            var config = new IO_GPIO_CONFIGURATION { u32Gpio = IO_GPIO_1 | IO_GPIO_2, u32Configuration = IS_GPIO_I2C };
            int ret = WithStruct(ref config, p => is_IO(m_hCam, IS_IO_CMD_GPIOS_SET_CONFIGURATION, p, (uint)Marshal.SizeOf(typeof(IO_GPIO_CONFIGURATION))));
            if (ret != IS_SUCCESS)
            {
                log.Warn("Camera 0x{0:X}: configuring the GPIOs for I2C failed with {1}.", m_hCam, ret);
            }
        }

        public int ExitCamera()
        {
            // Marked closed before the driver call, so IsOpen reports false even when exiting
            // fails.
            m_IsOpen = false;
            return mEyeSim != null ? mEyeSim.ExitCamera() : is_ExitCamera(m_hCam);
        }

        public int ExitImageQueue()
        {
            return mEyeSim != null ? mEyeSim.ExitImageQueue() : is_ExitImageQueue(m_hCam);
        }

        public int Exposure(uint nMode, IntPtr pParam, uint SizeOfParam)
        {
            return mEyeSim != null ? IS_SUCCESS : is_Exposure(m_hCam, nMode, pParam, SizeOfParam);
        }

        public int ForceTrigger()
        {
            return mEyeSim != null ? mEyeSim.ForceTrigger() : is_ForceTrigger(m_hCam);
        }

        /// <summary>
        /// Frees all image memory allocated through <see cref="InitializeImageMemory"/>.
        /// </summary>
        public void FreeImageMem()
        {
            // Each buffer is freed by the same backend that allocated it, and the return codes are
            // not checked.
            foreach (var memory in m_ImageMemory)
            {
                if (mEyeSim != null)
                {
                    mEyeSim.FreeImageMem(memory.Key, memory.Value);
                }
                else
                {
                    is_FreeImageMem(m_hCam, memory.Key, memory.Value);
                }
            }
            // The list is cleared regardless of the results, so a second call frees nothing.
            m_ImageMemory.Clear();
        }

        public int FreezeVideo(int wait)
        {
            return mEyeSim != null ? mEyeSim.FreezeVideo(wait) : is_FreezeVideo(m_hCam, wait);
        }

        public string GetCameraModel()
        {
            return sensorInfo.strSensorName;
        }

        public int GetCameraInfo(ref CAMINFO cameraInfo)
        {
            int ret = mEyeSim != null ? mEyeSim.GetCameraInfo(ref cameraInfo) : is_GetCameraInfo(m_hCam, ref cameraInfo);
            if (ret == IS_SUCCESS)
            {
                // A failed read leaves the earlier cached info, and so the earlier serial number,
                // in place.
                m_CameraInfo = cameraInfo;
            }
            return ret;
        }

        public int GetColorConverter(int ColorMode, ref int pCurrentConvertMode, ref int pDefaultConvertMode, ref int pSupportedConvertModes)
        {
            if (mEyeSim != null)
            {
                // A simulated camera reports the converter last set through
                // SetCurrentColorConverter and leaves the default and supported modes as they were
                // passed in.
                pCurrentConvertMode = GetEyeConvMode(m_ColorConverter);
                return IS_SUCCESS;
            }
            return is_GetColorConverter(m_hCam, ColorMode, ref pCurrentConvertMode, ref pDefaultConvertMode, ref pSupportedConvertModes);
        }

        public int GetColorMode()
        {
            return mEyeSim != null ? m_ColorMode : is_SetColorMode(m_hCam, IS_GET_COLOR_MODE);
        }

        public nqEyeColorConverter GetCurrentColorConverter()
        {
            return m_ColorConverter;
        }

        /// <summary>
        /// The driver's conversion mode flag for a converter; 0 where it has none.
        /// </summary>
        public int GetEyeConvMode(nqEyeColorConverter mode)
        {
            switch (mode)
            {
                case nqEyeColorConverter.IS_CONV_MODE_SOFTWARE: return IS_CONV_MODE_SOFTWARE;
                case nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3: return IS_CONV_MODE_SOFTWARE_3X3;
                case nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_5X5: return IS_CONV_MODE_SOFTWARE_5X5;
                case nqEyeColorConverter.IS_CONV_MODE_HARDWARE_3X3: return IS_CONV_MODE_HARDWARE_3X3;
                case nqEyeColorConverter.IS_CONV_MODE_OPENCL_3X3: return IS_CONV_MODE_OPENCL_3X3;
                case nqEyeColorConverter.IS_CONV_MODE_OPENCL_5X5: return IS_CONV_MODE_OPENCL_5X5;
                case nqEyeColorConverter.IS_CONV_MODE_JPEG: return IS_CONV_MODE_JPEG;
                default: return IS_CONV_MODE_NONE;
            }
        }

        /// <summary>
        /// The camera's parameter file in the configuration folder:
        /// &lt;Model&gt;_&lt;Mode&gt;_&lt;Serial&gt;.ini.
        /// </summary>
        public string GetIniFileName()
        {
            // Example: a sensor named M in Stripe mode with serial number S gives M_Stripe_S.ini
            // in the configuration folder.
            return Path.Combine(Directories.PathConfig, AppendSerialNumberToFilename(GetCameraModel() + "_" + CameraMode + ".ini", '_'));
        }

        public int GetImageInfo(int nImageBufferID, ref UEYEIMAGEINFO pImageInfo, int nImageInfoSize)
        {
            return mEyeSim != null ? mEyeSim.GetImageInfo(nImageBufferID, ref pImageInfo, nImageInfoSize) : is_GetImageInfo(m_hCam, nImageBufferID, ref pImageInfo, nImageInfoSize);
        }

        public int GetPixelClock(out uint aPixelClock)
        {
            uint clock = 0;
            // A simulated camera reports clock 0, so LoadIniFile never lowers its clock.
            int ret = mEyeSim != null ? IS_SUCCESS : WithStruct(ref clock, p => is_PixelClock(m_hCam, IS_PIXELCLOCK_CMD_GET, p, sizeof(uint)));
            aPixelClock = clock;
            return ret;
        }

        public void GetResolution(out int Width, out int Height)
        {
            Width = sensorInfo.nMaxWidth;
            Height = sensorInfo.nMaxHeight;
        }

        public Resolution GetResolution()
        {
            return new Resolution(sensorInfo.nMaxWidth, sensorInfo.nMaxHeight);
        }

        public int GetSensorInfo()
        {
            return mEyeSim != null ? mEyeSim.GetSensorInfo(CameraMode, ref sensorInfo) : is_GetSensorInfo(m_hCam, ref sensorInfo);
        }

        public string GetSerialNumber()
        {
            return m_CameraInfo.SerNo;
        }

        public int GetShutterMode(out uint nShutterMode)
        {
            if (mEyeSim != null)
            {
                return mEyeSim.GetShutterMode(out nShutterMode);
            }
            uint mode = 0;
            int ret = WithStruct(ref mode, p => is_DeviceFeature(m_hCam, IS_DEVICE_FEATURE_CMD_GET_SHUTTER_MODE, p, sizeof(uint)));
            nShutterMode = mode;
            return ret;
        }

        /// <summary>
        /// WhiteBalance_[Angled_]&lt;Model&gt;_&lt;Mode&gt;[_&lt;strobe mode&gt;]_&lt;Serial&gt;.bmp; without
        /// forceWithSerialNumber the name without serial number is taken when the camera has no
        /// file of its own in the configuration folder.
        /// </summary>
        public string GetWhiteBalanceFilename(int StrobeModeIndex, bool backingBarIsAngled, bool forceWithSerialNumber)
        {
            // Example: strobe index 2, an angled bar, model M and mode Traversing give
            // WhiteBalance_Angled_M_Traversing_2.bmp; an index of 0 or below adds no suffix.
            string name = "WhiteBalance_" + (backingBarIsAngled ? "Angled_" : "") + GetCameraModel() + "_" + CameraMode
                + (StrobeModeIndex > 0 ? "_" + StrobeModeIndex : "") + ".bmp";
            string withSerialNumber = AppendSerialNumberToFilename(name, '_');
            // The name is returned without a folder; callers combine it with the configuration
            // folder.
            return forceWithSerialNumber || File.Exists(Path.Combine(Directories.PathConfig, withSerialNumber)) ? withSerialNumber : name;
        }

        public bool HasBackingBarAngledConfiguration()
        {
            // True when an angled file for strobe index 0 exists either with or without the serial
            // number, because the lookup falls back to the plain name.
            return File.Exists(Path.Combine(Directories.PathConfig, GetWhiteBalanceFilename(0, true, false)));
        }

        /// <summary>
        /// Allocates numberOfBuffers images of 32 bits per pixel and puts them into the capture
        /// sequence.
        /// </summary>
        public void InitializeImageMemory(int numberOfBuffers, int imageWidth, int imageHeight)
        {
            for (int i = 0; i < numberOfBuffers; i++)
            {
                IntPtr memory = IntPtr.Zero;
                int id = 0;
                // A failing call throws CameraInitializationException. Each buffer is listed right
                // after allocation and before AddToSequence, so a buffer that fails to join the
                // sequence is still freed by FreeImageMem.
                uEyeThreadCheck(AllocImageMem(imageWidth, imageHeight, 32, ref memory, ref id), "AllocImageMem");
                m_ImageMemory.Add(new KeyValuePair<IntPtr, int>(memory, id));
                uEyeThreadCheck(AddToSequence(memory, id), "AddToSequence");
            }
        }

        public int InitImageQueue(int mode = 0)
        {
            return mEyeSim != null ? mEyeSim.InitImageQueue(mode) : is_InitImageQueue(m_hCam, mode);
        }

        public int IO(uint nCommand, IntPtr pParam, uint SizeOfParam)
        {
            return mEyeSim != null ? IS_SUCCESS : is_IO(m_hCam, nCommand, pParam, SizeOfParam);
        }

        public bool IsOpen()
        {
            return mEyeSim != null ? mEyeSim.IsOpen() : m_IsOpen;
        }

        /// <summary>
        /// Loads the camera's parameter file, if there is one, and keeps the pixel clock at or
        /// below maxPixelClock. A simulated camera has no file when checkSimulationMode is set.
        /// </summary>
        public void LoadIniFile(uint maxPixelClock, out uint pixelClock, bool checkSimulationMode = false)
        {
            pixelClock = 0;
            // Skipped only when the caller asks for it; otherwise a simulated camera goes through
            // the same steps, where the file calls and the pixel clock calls report success.
            if (checkSimulationMode && mEyeSim != null)
            {
                return;
            }
            string fileName = GetIniFileName();
            if (File.Exists(fileName))
            {
                // The driver takes a zero-terminated ASCII file name, so "\0" is appended before
                // encoding.
                uEyeThreadCheck(LoadParameters(Encoding.ASCII.GetBytes(fileName + "\0")), "LoadParameters");
            }
            GetPixelClock(out pixelClock);
            // Example: a limit of 86 and a loaded clock of 118 set the clock to 86 and return 86;
            // a clock at or below the limit is returned unchanged.
            if (pixelClock > maxPixelClock)
            {
                uEyeThreadCheck(SetPixelClock(maxPixelClock), "SetPixelClock");
                pixelClock = maxPixelClock;
            }
        }

        public int LoadParameters(byte[] pFilename)
        {
            return mEyeSim != null ? IS_SUCCESS : is_LoadParameters(m_hCam, pFilename);
        }

        public int PixelClock(uint nCommand, IntPtr pParam, uint SizeOfParam)
        {
            return mEyeSim != null ? IS_SUCCESS : is_PixelClock(m_hCam, nCommand, pParam, SizeOfParam);
        }

        public int ReadI2C(int s32DeviceAddr, int s32RegisterAddr, ref byte[] pData)
        {
            if (SuppressI2CReadCommunication || mEyeSim != null)
            {
                return IS_SUCCESS;
            }
            // Suppressed or simulated reads return success and leave pData as it was; otherwise
            // the driver code goes through I2CErrors.Count, and its result is returned.
            return I2CErrors.Count(is_ReadI2C(m_hCam, s32DeviceAddr, s32RegisterAddr, pData, pData.Length));
        }

        public void SaveIniFile()
        {
            if (mEyeSim == null)
            {
                // Only a real camera writes its parameter file, under the same name that
                // LoadIniFile reads.
                SaveParameters(Encoding.ASCII.GetBytes(GetIniFileName() + "\0"));
            }
        }

        public int SaveParameters(byte[] pFilename)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SaveParameters(m_hCam, pFilename);
        }

        public int SetColorConverter(int ColorMode, int ConvertMode)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetColorConverter(m_hCam, ColorMode, ConvertMode);
        }

        public int SetColorMode(int ColorMode)
        {
            // Stored even when the driver call then fails, because a simulated camera answers
            // GetColorMode from this field.
            m_ColorMode = ColorMode;
            return mEyeSim != null ? IS_SUCCESS : is_SetColorMode(m_hCam, ColorMode);
        }

        public int SetCurrentColorConverter(nqEyeColorConverter mode)
        {
            // The converter is set for the current color mode, and the cached converter changes
            // only on success.
            int ret = SetColorConverter(GetColorMode(), GetEyeConvMode(mode));
            if (ret == IS_SUCCESS)
            {
                m_ColorConverter = mode;
            }
            return ret;
        }

        public int SetE2VSensorStartOverflowCompensation(bool isCompensation)
        {
            if (mEyeSim != null)
            {
                return mEyeSim.SetE2VSensorCompensation(isCompensation);
            }
            uint enable = isCompensation ? 1u : 0u;
            return WithStruct(ref enable, p => is_DeviceFeature(m_hCam, IS_DEVICE_FEATURE_CMD_SET_SENSOR_OVERFLOW_COMPENSATION, p, sizeof(uint)));
        }

        public int SetEdgeEnhancementValue(uint value)
        {
            return mEyeSim != null ? IS_SUCCESS : WithStruct(ref value, p => is_EdgeEnhancement(m_hCam, IS_EDGE_ENHANCEMENT_CMD_SET, p, sizeof(uint)));
        }

        public int SetEncoderOffset(int encoderOffset)
        {
            if (mEyeSim != null)
            {
                // The encoder offset matters only to the simulation; a real camera ignores it and
                // gets success.
                mEyeSim.EncoderOffset = encoderOffset;
            }
            return IS_SUCCESS;
        }

        public int SetExternalTrigger(int nTriggerMode)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetExternalTrigger(m_hCam, nTriggerMode);
        }

        public int SetFrameRate(double fps)
        {
            double newFps = 0;
            // The frame rate the driver actually applied is written to newFps and not returned.
            return mEyeSim != null ? IS_SUCCESS : is_SetFrameRate(m_hCam, fps, ref newFps);
        }

        public int SetGainBoost(bool enableGainBoost)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetGainBoost(m_hCam, enableGainBoost ? IS_SET_GAINBOOST_ON : IS_SET_GAINBOOST_OFF);
        }

        public int SetHardwareGain(int masterGainFactor, int redGainFactor = -1, int greenGainFactor = -1, int blueGainFactor = -1)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetHardwareGain(m_hCam, masterGainFactor, redGainFactor, greenGainFactor, blueGainFactor);
        }

        /// <summary>
        /// Exposure, then the flash output: high while triggered, flashDuration_us long, starting
        /// flashDelay_us after the trigger.
        /// </summary>
        public void SetIllumination(uint exposureTime_us, uint flashDuration_us, int flashDelay_us)
        {
            if (mEyeSim != null)
            {
                return;
            }
            // The driver takes the exposure in milliseconds as a double, so 2500 µs becomes 2.5
            // ms; the return codes of all three calls are ignored.
            double exposure_ms = exposureTime_us / 1000.0;
            WithStruct(ref exposure_ms, p => Exposure(IS_EXPOSURE_CMD_SET_EXPOSURE, p, sizeof(double)));
            uint flashMode = IO_FLASH_MODE_TRIGGER_HI_ACTIVE;
            WithStruct(ref flashMode, p => IO(IS_IO_CMD_FLASH_SET_MODE, p, sizeof(uint)));
            var flash = new IO_FLASH_PARAMS { s32Delay = flashDelay_us, u32Duration = flashDuration_us };
            WithStruct(ref flash, p => IO(IS_IO_CMD_FLASH_SET_PARAMS, p, (uint)Marshal.SizeOf(typeof(IO_FLASH_PARAMS))));
        }

        public int SetImageMem(IntPtr pImgMem, int id)
        {
            return mEyeSim != null ? mEyeSim.SetImageMem(pImgMem, id) : is_SetImageMem(m_hCam, pImgMem, id);
        }

        public int SetPixelClock(uint aPixelClock)
        {
            return mEyeSim != null ? IS_SUCCESS : WithStruct(ref aPixelClock, p => is_PixelClock(m_hCam, IS_PIXELCLOCK_CMD_SET, p, sizeof(uint)));
        }

        public int SetRopEffect(int effect, int param, int reserved)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetRopEffect(m_hCam, effect, param, reserved);
        }

        public int SetSaturation(int ChromU, int ChromV)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetSaturation(m_hCam, ChromU, ChromV);
        }

        public int SetShutterMode(uint nShutterMode)
        {
            return mEyeSim != null ? mEyeSim.SetShutterMode(nShutterMode) : WithStruct(ref nShutterMode, p => is_DeviceFeature(m_hCam, IS_DEVICE_FEATURE_CMD_SET_SHUTTER_MODE, p, sizeof(uint)));
        }

        public int SetTriggerDelay(int us)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetTriggerDelay(m_hCam, us);
        }

        public int SetTriggerTimeout(uint timeoutIn10MS)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetTimeout(m_hCam, IS_TRIGGER_TIMEOUT, timeoutIn10MS);
        }

        public int set_LeftRightMirror(bool activate)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetRopEffect(m_hCam, IS_SET_ROP_MIRROR_LEFTRIGHT, activate ? 1 : 0, 0);
        }

        public int set_UpDownMirror(bool activate)
        {
            return mEyeSim != null ? IS_SUCCESS : is_SetRopEffect(m_hCam, IS_SET_ROP_MIRROR_UPDOWN, activate ? 1 : 0, 0);
        }

        public int StopLiveVideo(int mode)
        {
            return mEyeSim != null ? mEyeSim.StopLiveVideo(mode) : is_StopLiveVideo(m_hCam, mode);
        }

        public override string ToString()
        {
            return $"{GetCameraModel()} {GetSerialNumber()} ({CameraMode}, 0x{m_hCam:X})";
        }

        /// <summary>
        /// Returns the number of buffers that are still locked (0: all unlocked).
        /// </summary>
        public int UnlockAllImageBuffers()
        {
            // Note the argument order: UnlockSeqBuf takes the buffer ID first and the pointer
            // second, which is the reverse of the list pair.
            int stillLocked = 0;
            foreach (var memory in m_ImageMemory)
            {
                if (UnlockSeqBuf(memory.Value, memory.Key) != IS_SUCCESS)
                {
                    stillLocked++;
                }
            }
            return stillLocked;
        }

        public int UnlockSeqBuf(int nNum, IntPtr pcMem)
        {
            return mEyeSim != null ? mEyeSim.UnlockSeqBuf(nNum, pcMem) : is_UnlockSeqBuf(m_hCam, nNum, pcMem);
        }

        /// <summary>
        /// A result forced through <see cref="OverwriteCameraResultCommand"/> replaces the next
        /// result of the driver (and its capture status flags the next status read).
        /// </summary>
        public int WaitForNextImage(uint timeout, ref IntPtr ppcImg, ref int pid)
        {
            int ret = mEyeSim != null ? mEyeSim.WaitForNextImage(timeout, ref ppcImg, ref pid) : is_WaitForNextImage(m_hCam, timeout, ref ppcImg, ref pid);
            // CameraResults is read through the type, not the instance, so one forced result is
            // taken by whichever camera gets here first after it is set.
            var forced = OverwriteCameraResultCommand.CameraResults;
            if (forced.HasValue)
            {
                // Cleared at once, so the forced result replaces the result of exactly one image.
                OverwriteCameraResultCommand.CameraResults = null;
                // Flags are kept only for a forced IS_CAPTURE_STATUS code; any other forced code
                // clears an earlier status that was not yet read.
                m_ForcedStatus = forced.Value.result == IS_CAPTURE_STATUS ? forced.Value.flags : (nqEyeStatus.nqEyeStatusFlags?)null;
                ret = forced.Value.result;
            }
            return ret;
        }

        public int WriteOverSerialBus(SerialPortType aUsedPort, byte s32DeviceAddr, int s32RegisterAddr, bool bEnablePolling, byte[] pData, int s32Length = 0, bool disableRewrite = false)
        {
            if (SuppressI2CWriteCommunication || mEyeSim != null)
            {
                return IS_SUCCESS;
            }
            // A positive s32Length writes that many bytes of pData; zero or below sends all of
            // pData.
            return I2CErrors.Count(is_WriteI2C(m_hCam, s32DeviceAddr, s32RegisterAddr, pData, s32Length > 0 ? s32Length : pData.Length));
        }

        #region Black level, frame rate and white balance

        public int GetBlackLevelOffset(ref int offset)
        {
            return mEyeSim != null ? IS_SUCCESS : WithStruct(ref offset, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_GET_OFFSET, p, sizeof(int)));
        }

        public int SetBlackLevelOffset(double offset)
        {
            // The offset is truncated toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
            int value = (int)offset;
            return mEyeSim != null ? IS_SUCCESS : WithStruct(ref value, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_SET_OFFSET, p, sizeof(int)));
        }

        public int GetBlackLevelDefaultOffset()
        {
            int offset = 0;
            if (mEyeSim == null)
            {
                // The return code is not checked; a simulated camera gets 0.
                WithStruct(ref offset, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_GET_OFFSET_DEFAULT, p, sizeof(int)));
            }
            return offset;
        }

        public bool GetBlackLevelModeAuto()
        {
            int mode = 0;
            if (mEyeSim == null)
            {
                WithStruct(ref mode, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_GET_MODE, p, sizeof(int)));
            }
            return mode == IS_AUTO_BLACKLEVEL_ON;
        }

        public int SetBlackLevelModeAuto(bool enabled)
        {
            int mode = enabled ? IS_AUTO_BLACKLEVEL_ON : IS_AUTO_BLACKLEVEL_OFF;
            return mEyeSim != null ? IS_SUCCESS : WithStruct(ref mode, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_SET_MODE, p, sizeof(int)));
        }

        public bool GetBlackLevelHasAutoCap()
        {
            int caps = 0;
            if (mEyeSim == null)
            {
                WithStruct(ref caps, p => is_Blacklevel(m_hCam, IS_BLACKLEVEL_CMD_GET_CAPS, p, sizeof(int)));
            }
            // A simulated camera keeps caps at 0 and so never reports the auto black level
            // capability.
            return (caps & IS_BLACKLEVEL_CAP_SET_AUTO_BLACKLEVEL) != 0;
        }

        /// <summary>
        /// Loads this camera's white balance image (mirrored like the live image) into buffer and
        /// turns each pixel into a gain: average * multiplier / pixel value, at most 255. With
        /// generateDebugImages the gains are also saved as a bitmap in the debug folder.
        /// </summary>
        public unsafe void CalculateColorCorr(ExclusiveNativeBuffer buffer, int blueAverage, int greenAverage, int redAverage, bool mirrorUpDown, bool mirrorLeftRight, bool backingBarIsAngled, bool generateDebugImages, int multiplier)
        {
            // Strobe index 0 is always used; the Bitmap constructor throws when the chosen file
            // does not exist.
            string fileName = Path.Combine(Directories.PathConfig, GetWhiteBalanceFilename(0, backingBarIsAngled, false));
            using (var bitmap = new Bitmap(fileName))
            {
                if (mirrorLeftRight)
                    bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
                // Rotate180FlipX flips the image top to bottom, the same as RotateNoneFlipY.
                if (mirrorUpDown)
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
                buffer.FromBitmapARGB(bitmap);
            }
            // The loop treats the buffer as Width * Height 32-bit pixels in a row, filled by
            // FromBitmapARGB.
            var pixels = (uint*)buffer.MemoryPtr.ToPointer();
            for (long pos = 0, count = (long)buffer.Width * buffer.Height; pos < count; pos++)
            {
                uint pixel = pixels[pos];
                // Example: blue average 128, multiplier 64 and pixel blue 100 give 81.92 + 0.5,
                // stored as 82; a zero channel counts as 1, and results above 255 are capped.
                uint blue = (uint)Math.Min(255, blueAverage * multiplier / (double)Math.Max(1u, pixel & 0xFF) + 0.5);
                uint green = (uint)Math.Min(255, greenAverage * multiplier / (double)Math.Max(1u, (pixel >> 8) & 0xFF) + 0.5);
                uint red = (uint)Math.Min(255, redAverage * multiplier / (double)Math.Max(1u, (pixel >> 16) & 0xFF) + 0.5);
                // The gains are written back in place as red, green and blue bytes, with the top
                // byte left at 0.
                pixels[pos] = (red << 16) | (green << 8) | blue;
            }
            if (generateDebugImages)
            {
                using (var gains = buffer.ToBitmap())
                {
                    // The serial number in the name gives each camera its own debug file.
                    gains.Save(Path.Combine(Directories.PathDebug, AppendSerialNumberToFilename("WhiteBalanceGains.bmp", '_')));
                }
            }
        }

        #endregion

        private void uEyeThreadCheck(int ret, string call)
        {
            // Turns a failing return code into an exception that names the call and the handle.
            if (ret != IS_SUCCESS)
            {
                throw new CameraInitializationException(ret, $"{call} on camera 0x{m_hCam:X}");
            }
        }

        /// <summary>
        /// Passes value to the driver call as a pointer and reads it back afterwards.
        /// </summary>
        private static int WithStruct<T>(ref T value, Func<IntPtr, int> call) where T : struct
        {
            // The block is sized by the marshalling rules, and it is freed even when the call
            // throws.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                Marshal.StructureToPtr(value, p, false);
                int ret = call(p);
                // The value is read back after every call, successful or not, so callers' ref
                // values take whatever the driver left in the block.
                value = (T)Marshal.PtrToStructure(p, typeof(T));
                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
