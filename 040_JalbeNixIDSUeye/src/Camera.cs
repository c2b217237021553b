/*
 * Wraps one native uEye camera as an acquisition device. The constructor opens the device by id
 * and builds the IO, statistics and settings helpers, which reach the hardware through
 * NativeCameraObject. Capture needs a set order. InitializeImageMemory allocates the buffers and
 * records a CameraStripe for each memory id. StartDevice readies the image queue and starts
 * capture, WaitForImage hands back the stripe for each filled buffer, and StopDevice halts capture
 * and exits the queue. Stripes are unlocked, one at a time or through UnlockAllBuffers, so that
 * the sequence can reuse their memory.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Threading;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using uEye;
using uEye.Defines;
using uEye.Types;
using ColorMode = uEye.Defines.ColorMode;

namespace JalbeNix.IDS.Ueye
{
    public class Camera : CameraBase,IAcquisitionDevice, IDisposable
    {
        /// <summary>
        /// Each pixel takes four bytes, so a buffer 1600 wide and 100 lines high holds 640,000
        /// bytes of pixel data.
        /// </summary>
        private const int CameraBitsPerPixel = 32; //camera is set to RGB8

        protected uEye.Camera camera;
        /// <summary>
        /// Maps each native memory id to its stripe. InitializeImageMemory fills it, and
        /// WaitForImage looks up the id that the sequence reports.
        /// </summary>
        private Dictionary<int, CameraStripe> m_Buffers = new Dictionary<int, CameraStripe>();
        // --- Api member ---
        public event Action<DeviceStatus> DeviceStatusChanged = n => { };
        public event Action<string, CameraErrorType, string, int> CameraErrorOccurred = (n, o, p, q) => { };

        /// <summary>
        /// SerialNumber starts as the passed value and is replaced from the driver list when a
        /// matching device id is found. That lookup runs before CameraSettings is built, so the
        /// settings see the device's serial. Any failure is wrapped together with the serial that
        /// was passed in.
        /// </summary>
        public Camera(int cameraId, string serialNumber, Version currentDriverVersion, ref ICameraSettingsProxy proxySettings)
        {
            try
            {
                CurrentDriverVersion = currentDriverVersion;
                camera = new uEye.Camera(cameraId);

                SerialNumber = serialNumber;

                CameraIO = new CameraIO(this);
                Statistics = new Statistics(this);
                SerialNumberFromDevice();
                Settings = new CameraSettings(this, ref proxySettings);
            }
            catch (Exception e)
            {
                throw new UeyeCameraException("Failed to open camera with serial number '" + serialNumber + "'!", e);
            }
        }

        public ICameraIO CameraIO { get; private set; }

        public Version CurrentDriverVersion { get; private set; }

        public II2C I2C { get; private set; }

        public IAcquisitionStatistics Statistics { get; private set; }

        public ICameraSettings Settings { get; private set; }

        public bool IsMaster { get; private set; }

        internal uEye.Camera NativeCameraObject
        {
            get { return camera; }
        }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// Asks the driver on every access; nothing is cached.
        /// </summary>
        public int DeviceID
        {
            get
            {
                int deviceId;
                camera.Device.GetDeviceID(out deviceId);
                return deviceId;
            }
           
        }

        public virtual bool UseUsb
        {
            get { return true; }
        }

      
      
        /// <summary>
        /// Scans the driver's camera list for entries whose device id equals this camera's and
        /// copies their serial number. With no match SerialNumber keeps its earlier value, and with
        /// several matches the last one wins.
        /// </summary>
        private void SerialNumberFromDevice()
        {
            CameraInformation[] cameraList;
            uEye.Info.Camera.GetCameraList(out cameraList);

            int deviceId;
            camera.Device.GetDeviceID(out deviceId);
            foreach (CameraInformation info in cameraList)
            {
                if (info.DeviceID == deviceId)
                {
                    SerialNumber = info.SerialNumber;
                }
            }
        }

        /// <summary>
        /// Clears the id map first. For each buffer it then allocates sensor width × imageHeight at
        /// 32 bits, adds the buffer to the sequence and records a stripe, and the first non-Success
        /// status throws. With numberOfBuffers at zero nothing is allocated and only the queue is
        /// initialized.
        /// </summary>
        public void InitializeImageMemory(int numberOfBuffers, int imageHeight)
        {
            m_Buffers.Clear();

            
            Status status = Status.Success;
            for (int i = 0; i < numberOfBuffers; i++)
            {
                int memoryID;
                status = camera.Memory.Allocate(Settings.SensorSize.Width, imageHeight, CameraBitsPerPixel, out memoryID);
                if (status == Status.Success)
                {
                    status = camera.Memory.Sequence.Add(memoryID);
                    m_Buffers.Add(memoryID,new CameraStripe(camera.Memory.Sequence,memoryID));
                }
                if (status != Status.Success)
                    throw new UeyeCameraException(status, SerialNumber, "Failed to initialize image memory!");
                
            }
            // The queue is initialized here and again in StartDevice.
            status = camera.Memory.Sequence.InitImageQueue();
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to start camera @'camera.Memory.Sequence.InitImageQueue'!");

        }

        public override void StartDevice()
        {
            
            //initializing the image queue needs to be done after all memory allocations are finished
            Status status = camera.Memory.Sequence.InitImageQueue();
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to start camera @'camera.Memory.Sequence.InitImageQueue'!");
            
            // Capture starts only after the queue is ready. base.StartDevice runs last, so the
            // base state changes only when both native calls succeed.
            status = camera.Acquisition.Capture();
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber,  "Failed to start camera @'camera.Acquisition.Capture'!");
            
            base.StartDevice();
        }

        public override void StopDevice()
        {
            // Capture is forced to stop before the queue is exited. base.StopDevice runs only when
            // both calls succeed.
            Status status = camera.Acquisition.Stop(DeviceParameter.Force);
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to stop camera @'camera.Acquisition.Stop'!");
            status = camera.Memory.Sequence.ExitImageQueue();
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to stop camera @'camera.Memory.Sequence.ExitImageQueue'!");

            base.StopDevice();
        }

        /// <summary>
        /// Returns TimeOut when no buffer is filled in time. Any other wait failure is logged and
        /// returns ErrorNeedsCameraRestart without throwing. It throws only when the image info or
        /// the buffer pointer can't be read. The timeout is cut to whole milliseconds, so 1.9 ms
        /// becomes 1.
        /// </summary>
        public AcquisitionResult WaitForImage(TimeSpan timeOut, out ICameraStripe stripe)
        {
            stripe = null;
            Status status = camera.Memory.Sequence.WaitForNextImage((uint)timeOut.TotalMilliseconds, out int memID, out int sequenceNumber);
            if (status == Status.Timeout)
            {
                return AcquisitionResult.TimeOut;
            }
            if (status != Status.Success)
            {
                log.Error("Capture status error while waiting for next image: " + UeyeCameraException.GetErrorText(status, SerialNumber));
                return AcquisitionResult.ErrorNeedsCameraRestart;
            }

            ImageInfo imageInfo;
            status = camera.Information.GetImageInfo(memID, out imageInfo);
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to get image information!");

            // The reported memory id has to be one recorded by InitializeImageMemory, otherwise
            // the dictionary lookup throws KeyNotFoundException.
            stripe = m_Buffers[memID];
            status = camera.Memory.ToIntPtr(memID, out IntPtr imagePointer);
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to get image pointer!");

            // One stripe object serves every fill of its buffer, so the next image in that buffer
            // overwrites Data and TimeStamp. Use the data before unlocking the stripe.
            CameraStripe s = stripe as CameraStripe;
            s.Data = imagePointer;
            // The driver's tick count is taken as .NET ticks of 100 ns each, with no scaling.
            s.TimeStamp = TimeSpan.FromTicks((long)imageInfo.TimestampTick);

            return AcquisitionResult.Success;
        }

        /// <summary>
        /// Returns at once when the camera isn't open, so a second call does nothing.
        /// </summary>
        public void ExitCamera()
        {
            if (camera.IsOpened == false)
                return;
          

            Status status = camera.Exit();
            if (status != Status.Success)
                throw new UeyeCameraException(status, SerialNumber, "Failed to exit camera!");
        }

        public DeviceType DeviceType
        {
            get { return DeviceType.Ueye; }
        }

        public string Model
        {
            
            get
            {
                SensorInfo sensorInfo;
                // Reads the sensor name from the driver on every access.
                NativeCameraObject.Information.GetSensorInfo(out sensorInfo);
                return sensorInfo.SensorName;
            }
            
        }
        
        public IDeviceDefinitions DeviceDefinitions
        {
            get { return Definitions.Instance; }
        }

        /// <summary>
        /// Explicit interface member that forwards to the base class's DeviceStarted.
        /// </summary>
        bool IAcquisitionDevice.DeviceStarted => DeviceStarted;

        public bool IsGrayScale
        {
            get { return false; }
        }

        public long MissedFrames
        {
            get { return 0; }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every call creates a new I2C object for the given address; none is kept.
        /// </summary>
        public II2C CreateI2cObject(byte i2cDeviceAddress)
        {
            return new I2C(this, i2cDeviceAddress);
        }

        public void RefreshOverloadHandler()
        {
            //do nothing here, IDS Cams do not have Overload Handlers
            return;
        }

        public void NotifyDeviceStatusChanged(DeviceStatus status)
        {
            // The event starts with an empty handler, so raising it with no subscribers needs no
            // null check.
            DeviceStatusChanged(status);
        }

        public void SetTimeout(TimeSpan duration)
        {
            // Nothing to set: WaitForImage takes its timeout on each call.
        }

        /// <summary>
        /// Hands every stripe's buffer back to the sequence.
        /// </summary>
        public void UnlockAllBuffers()
        {
            // Goes by the ids in the map, so it covers only the buffers from the most recent
            // InitializeImageMemory.
            foreach (var stripe in m_Buffers.Values)
                stripe.Unlock("UnlockAllBuffers");
        }
    }
}
