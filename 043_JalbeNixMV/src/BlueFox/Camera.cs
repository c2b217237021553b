/*
 * Wraps one blueFox camera, found by serial number in the mvIMPACT Acquire driver, and turns its
 * request queue into the IAcquisitionDevice wait-for-image interface. The constructor looks up the
 * device, optionally checks the USB link speed, writes pre-open properties, opens the device and
 * builds the driver control objects and settings. StartDevice queues free requests until the
 * driver refuses more, and starts acquisition. WaitForImage then waits for one filled request,
 * maps driver, request and device-state errors to AcquisitionResult values, and hands back the
 * matching CameraStripe from StripeBuffers. After a wait reports the device absent, the next
 * WaitForImage call blocks until the device returns, then rebuilds settings, buffers and
 * acquisition.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions.IO;
using AuxiliaryFunctions.UI;
using mv.impact.acquire;
using mv.impact.acquire.GenICam;
using NLog;
using JalbeNix.MV.BlueFox.OverloadHandling;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Enums;
using JalbeNix.ServiceRegistry;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TubeContracts.Configuration;
using Device = mv.impact.acquire.Device;

namespace JalbeNix.MV.BlueFox
{
    public class Camera : CameraBase, IAcquisitionDevice
    {
        public event Action<DeviceStatus> DeviceStatusChanged;
        /// <summary>
        /// Starts with an empty handler so it can be raised without subscribers; the arguments are
        /// serial number, error category, error name and numeric code.
        /// </summary>
        public event Action<string, CameraErrorType, string, int> CameraErrorOccurred = delegate { };

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private bool disposed;
        private int maxNumberOfCameraBuffers;
        private Statistics statistics;
        /// <summary>
        /// Chosen by GetOverloadHandler; WaitForImage asks it whether a successfully filled request
        /// should be reported as skipped.
        /// </summary>
        private OverloadHandling.OverloadHandlerBase overloadHandler;
        /// <summary>
        /// Set when a failed wait or request found the device absent; the next WaitForImage call
        /// then waits for the device and restarts acquisition before waiting for an image.
        /// </summary>
        private bool m_deviceWasAbsent;
        /// <summary>
        /// Kept from the last InitializeImageMemory call, together with the height below, so
        /// RestoreImageBuffers can rebuild the same buffers after the device comes back.
        /// </summary>
        private int m_numberOfBuffers;
        private int m_imageBufferHeight;
        /// <summary>
        /// Requests handed to the driver and not yet returned: set by ResetRequestCounter,
        /// incremented by AttachSingleRequest and decremented for each valid request number in
        /// WaitForImage.
        /// </summary>
        private int m_requestedImages;
        /// <summary>
        /// Lowest value m_requestedImages has reached since the last ResetRequestCounter;
        /// StopDevice logs it.
        /// </summary>
        private int m_MinRequestedImages;
        /// <summary>
        /// WaitForImage indexes this array by the request number returned from imageRequestWaitFor;
        /// an empty array means no capture buffers exist.
        /// </summary>
        public CameraStripe[] StripeBuffers { get; internal set; } = Array.Empty<CameraStripe>();
        /// <summary>
        /// -1 means no previous frame is known; each CameraStripe.Update receives the previous
        /// value and returns the new one, and the value goes back to -1 on start and whenever the
        /// device is not present.
        /// </summary>
        private long m_LastFrameID = -1;

        /// <summary>
        /// Registers default MVCameraSettings when none exist and takes the device with this serial
        /// number, throwing MVCameraException if the driver has none. It starts with the no-check
        /// overload handler before Initialize configures the device.
        /// </summary>
        public Camera(string serialNumber, Version currentDriverVersion, ICameraSettingsProxy proxySettings)
        {
            if (!ServiceExtensions.Settings.HasSetting(SettingsType.MVCameraSettings))
                ISettingsExtensions.Register(new MVCameraSettings());

            CurrentDriverVersion = currentDriverVersion;

            Device = DeviceManager.getDeviceBySerial(serialNumber);
            if (Device is null)
                throw new MVCameraException("Failed to open the blueFox camera with serial number " + serialNumber);
            overloadHandler = GetOverloadHandler(true);

            Initialize(serialNumber, proxySettings);
        }
        public IAssignableCameraSettings ProxySettings { get; protected set; }

        /// <summary>
        /// Everything up to Device.open() configures the still-closed device; the control objects
        /// are created only after open. Any exception is rethrown as MVCameraException naming the
        /// serial number, with the original as inner exception.
        /// </summary>
        protected virtual void Initialize(string serialNumber, ICameraSettingsProxy proxySettings)
        {
            try
            {
                // Runs before the device is opened and can block on a Retry/Cancel dialog until
                // the link is fast enough; Cancel ends the process.
                if (UseUsb)
                    CheckUsb3Speed(serialNumber);

                // Enabled only when the overload handler settings ask the driver to skip overload
                // frames.
                Device.userControlledImageProcessingEnable.write(overloadHandler.Settings.DriverSkipOverloadFramesEnabled ? TBoolean.bTrue : TBoolean.bFalse);
                Device.acquisitionStartStopBehaviour.write(mv.impact.acquire.TAcquisitionStartStopBehaviour.assbUser);

                // Only the device-specific layout is replaced; any other layout is left as it is.
                if (Device.interfaceLayout.readS() == "DeviceSpecific")
                {
                    Device.interfaceLayout.writeS("GenICam");
                }

                // Use custom description file to get additional features like temperature reading etc.
                if(!UseUsb)
                    UseCustomDescriptionFile();

                Device.open();

                DeviceControl = new DeviceControl(Device);
                FunctionInterface = new FunctionInterface(Device);
                ImageRequestControl = new ImageRequestControl(Device);
                ImageFormatControl = new ImageFormatControl(Device);
                SystemSettings = new SystemSettings(Device);
                BasicDeviceSettings = new BasicDeviceSettings(Device);
                AcquisitionControl = new AcquisitionControl(Device);
                ImageProcessing = new ImageProcessing(Device);
                AnalogControl = new AnalogControl(Device);

                // The firmware string must parse as a Version; a parse failure surfaces as the
                // MVCameraException below.
                Firmware = new Version(Device.firmwareVersion.readS());

                TransportLayerControl = new TransportLayerControl(Device);

                CameraIO = new CameraIO(this);
                statistics = new Statistics(this);
                InitializeSerialInterface();
                // Registers a callback on the device state property; the value returned by the
                // registration is discarded.
                _ = new DeviceStatusCallback(this).registerComponent(Device.state);

                // CameraSettings receives proxySettings by reference and may replace it, so
                // ProxySettings is read from the variable only after this call.
                Settings = new CameraSettings(this, ref proxySettings);

                ProxySettings = proxySettings.CameraSettings;

                // The serial interface control is created again once the settings object has been
                // built.
                InitializeSerialInterface();

                // Resets the USB3 transport error counters once the device is open and configured.
                if (UseUsb)
                    TransportLayerControl.mvU3VErrorCounterReset.call();

            }
            catch (Exception e)
            {
                throw new MVCameraException("Failed to open camera '" + serialNumber + "'!", e);
            }
        }

        /// <summary>
        /// Has an effect only when the custom XML description exists in the configuration
        /// directory; otherwise the device keeps its default description. The DescriptionToUse and
        /// CustomDescriptionFileName properties are located through the device handle and set to
        /// use that file.
        /// </summary>
        private void UseCustomDescriptionFile()
        {
            var filename = System.IO.Path.Combine(Directories.PathConfig,
                "mvRegisterDescription_GEV_101_0_0.readable.new.xml");
            if (File.Exists(filename))
            {
                Device.acquisitionStartStopBehaviour.write(mv.impact.acquire.TAcquisitionStartStopBehaviour.assbUser);

                var info = new ComponentLocator(Device.hDev);
                var descriptionToUse = new PropertyI(info.findComponent("DescriptionToUse"));
                var customDescriptionFilePath = new PropertyS(info.findComponent("CustomDescriptionFileName"));

                if(filename.Length == 0)
                {
                    descriptionToUse.writeS("XMLLocation0");
                }
                else
                {
                    log.Warn("Using custom description file '" + filename + "'");
                    // Select "CustomFile" to use custom description file
                    descriptionToUse.writeS("CustomFile");
                    customDescriptionFilePath.write(filename);
                }
            }
        }

        private void InitializeSerialInterface()
        {
            SerialInterfaceControl = new mvSerialInterfaceControl(Device);
        }

        /// <summary>
        /// Walks every interface and every device on it looking for the serial number, and returns
        /// the interface index, the device index and the SystemModule used. It repeats until it
        /// finds the device: each failed pass shows a Retry/Cancel dialog, and Cancel kills the
        /// current process.
        /// </summary>
        private (long, long, SystemModule) IDsFromSystemModule(string serialNumber)
        {
            var systemModule = new SystemModule(DeviceManager.getDeviceBySerial(serialNumber));
            while (true)
            {
                for (long interfaceIndex = 0; interfaceIndex <= systemModule.interfaceSelector.maxValue; interfaceIndex++)
                {
                    var interfaceModule = new InterfaceModule(systemModule, interfaceIndex);
                    // maxValue is the highest selectable index, so a maxValue of 2 means three
                    // devices, indices 0 to 2.
                    var deviceCount = interfaceModule.deviceSelector.maxValue + 1;
                    for (long deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++)
                    {
                        interfaceModule.deviceSelector.write(deviceIndex);

                        if (interfaceModule.deviceSerialNumber.readS() == serialNumber)
                        {
                            return (interfaceIndex, deviceIndex, systemModule);
                        }
                    }
                }

                if (MessageBoxWrapper.Show("The camera with serial number '" + serialNumber + "' cannot be found!",
                        "Camera error", MessageBoxWrapper.MessageBoxButtons.RetryCancel,
                        MessageBoxWrapper.MessageBoxIcon.Error) == MessageBoxWrapper.DialogResult.Cancel)
                    Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Loops until the device link speed is at least 625000000. Each slower reading logs the
        /// message and shows a Retry/Cancel dialog; Cancel kills the process, and Retry refreshes
        /// the interface's device list before reading the speed again.
        /// </summary>
        private void CheckUsb3Speed(string serialNumber)
        {
            var (interfaceIndex, deviceIndex, systemModule) = IDsFromSystemModule(serialNumber);

            var interfaceModule = new InterfaceModule(systemModule, interfaceIndex);
            interfaceModule.deviceSelector.write(deviceIndex);
            interfaceModule.deviceUpdateList.call();
            var deviceLinkSpeed = interfaceModule.deviceLinkSpeed.read();
            while (deviceLinkSpeed < 625000000)
            {
                var message = "Insufficient USB speed detected at camera '" + serialNumber +
                              "'.\nPlease verify that the camera cable is attached to an USB3 port, that the USB connector is plugged in correctly to the PC and the cable is not too long!";
                ShowDoOrDieMessage(message);
                interfaceModule.deviceUpdateList.call();
                deviceLinkSpeed = interfaceModule.deviceLinkSpeed.read();
            }
        }

        /// <summary>
        /// Logs the message as an error and shows it with Retry/Cancel; Retry returns to the
        /// caller, while Cancel kills the current process.
        /// </summary>
        private void ShowDoOrDieMessage(string message)
        {
            log.Error(message);
            if (MessageBoxWrapper.Show(message, "Camera error", MessageBoxWrapper.MessageBoxButtons.RetryCancel,
                    MessageBoxWrapper.MessageBoxIcon.Error) == MessageBoxWrapper.DialogResult.Cancel)
                Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// True while capture buffers exist, that is while StripeBuffers is not empty.
        /// </summary>
        public bool HasBuffersInUse =>
            StripeBuffers.Length != 0;

        public Device Device { get; protected set; }
        internal DeviceControl DeviceControl { get; private set; }
        internal FunctionInterface FunctionInterface { get; private set; }
        internal ImageRequestControl ImageRequestControl { get; private set; }
        internal ImageFormatControl ImageFormatControl { get; private set; }
        internal SystemSettings SystemSettings { get; private set; }
        internal BasicDeviceSettings BasicDeviceSettings { get; private set; }
        internal AcquisitionControl AcquisitionControl { get; private set; }
        internal ImageProcessing ImageProcessing { get; private set; }
        internal AnalogControl AnalogControl { get; private set; }
        internal TransportLayerControl TransportLayerControl { get; private set; }
        public mvSerialInterfaceControl SerialInterfaceControl { get; internal set; }
        public bool IsSerialInterfaceConfigured { get; set; }

        public ICameraIO CameraIO { get; private set; }
        public Version CurrentDriverVersion { get; private set; }
        public ICameraSettings Settings { get; protected set; }

        /// <summary>
        /// Returns -1 without touching the driver when no device is set.
        /// </summary>
        public int DeviceID
        {
            get
            {
                if (Device is null)
                    return -1;
                return Device.deviceID.read();
            }
        }

        public Version Firmware { get; private set; }
        public II2C I2C { get; private set; }

        /// <summary>
        /// Compares the pixel format name case-insensitively against a mono prefix, so Mono8 counts
        /// as grayscale and every other format as color.
        /// </summary>
        public bool IsGrayScale => Device is not null &&
                                   ImageFormatControl.pixelFormat.readS().ToLower().StartsWith("mono");

        public IAcquisitionStatistics Statistics => statistics;

        public DeviceType DeviceType => DeviceType.Bluefox;

        /// <summary>
        /// Runs only once; later calls return immediately. Buffers are unlocked and freed before
        /// the function interface is disposed and the device closed.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            ClearBuffers();
            FunctionInterface?.Dispose();
            Device?.close();
        }

        /// <summary>
        /// Stores the count and height for RestoreImageBuffers, then sizes each buffer as sensor
        /// width times buffer height, multiplied by 4 for color formats. A 1280-wide sensor with
        /// 64-row buffers gives 81920 for mono and 327680 for color. The driver request count is
        /// written only for a positive count; otherwise the current setting stays.
        /// </summary>
        public void InitializeImageMemory(int numberOfBuffers, int imageBufferHeight)
        {
            m_numberOfBuffers = numberOfBuffers;
            m_imageBufferHeight = imageBufferHeight;
            var bitsPerImageBufferRow =
                (int)ImageFormatControl.sensorWidth.read() * m_imageBufferHeight;
            if (!IsGrayScale)
                bitsPerImageBufferRow *= 4;
            if (m_numberOfBuffers > 0)
                SystemSettings.requestCount.write(m_numberOfBuffers);
            Memory.CreateCaptureBuffers(this, bitsPerImageBufferRow);
        }

        private void RestoreImageBuffers()
        {
            InitializeImageMemory(m_numberOfBuffers, m_imageBufferHeight);
        }

        public string SerialNumber => Device.serial.readS();
        public string Model => Device.product.readS();
        public IDeviceDefinitions DeviceDefinitions => Definitions.Instance;
        public virtual bool UseUsb => true;
        public bool IsAbsent { get; private set; }
        public long MissedFrames { get; private set; }
        public void SetTimeout(TimeSpan milliSeconds)
        {
        }

        /// <summary>
        /// Waits up to the timeout for one request and returns Success, Skipped, TimeOut or
        /// ErrorNeedsCameraRestart. stripe is set whenever a valid request number came back, also
        /// for failed or skipped requests, and stays null when the driver returned an error code.
        /// </summary>
        public AcquisitionResult WaitForImage(TimeSpan timeoutInMilliSeconds, out ICameraStripe stripe)
        {
            stripe = null;

            // Recovery after the device was reported absent: poll the state every 300 ms until it
            // is no longer absent, then stop, reload settings, free the old buffers without
            // unlocking them, create new ones and start again, pausing between steps.
            if (m_deviceWasAbsent)
            {
                var deviceState = Device.state.read();

                if(deviceState == TDeviceState.dsAbsent)
                    log.Error("Camera '" + SerialNumber + "' no longer present!");

                // Blocks with no time limit while the device stays absent.
                while (deviceState == TDeviceState.dsAbsent)
                {
                    deviceState = Device.state.read();
                    Thread.Sleep(300);
                }
                log.Warn("Camera '" + SerialNumber + "' is present, again.");
                IsAbsent = false;
                StopDevice();
                Thread.Sleep(300);
                Settings.Reload();
                ClearBuffers(true);
                RestoreImageBuffers();
                StartDevice();
                Thread.Sleep(300);
                m_deviceWasAbsent = false;
            }

            // The result is either a request number or a driver error code; isRequestNrValid
            // decides which branch handles it.
            int result = FunctionInterface.imageRequestWaitFor((int)timeoutInMilliSeconds.TotalMilliseconds);

            CameraStripe request;
            if (FunctionInterface.isRequestNrValid(result))
            {
                // One queued request came back, so the outstanding count drops and the low-water
                // mark follows it.
                m_requestedImages--;
                if (m_requestedImages < m_MinRequestedImages)
                    m_MinRequestedImages = m_requestedImages;
                
                request = StripeBuffers[result];

                var requestResult = request.Request.requestResult.read();

                // A request that did not complete normally is still handed to the caller with its
                // frame ID and missed-frame count updated. HandleRequestError reports it as
                // Skipped.
                if (requestResult != TRequestResult.rrOK)
                {
                    var deviceState = Device.state.read();
                    IsAbsent = deviceState == TDeviceState.dsAbsent;
                    m_deviceWasAbsent = IsAbsent;
                    // When the device is not present, Update is given -1 instead of the previous
                    // frame ID.
                    if (deviceState != TDeviceState.dsPresent)
                        m_LastFrameID = -1;

                    m_LastFrameID = request.Update(m_LastFrameID);
                    MissedFrames += request.MissedFrames;
                    stripe = request;
                    return HandleRequestError(requestResult);
                }
            }
            else
            {
                // Driver error path: no request is returned and stripe stays null.
                var error = (TDMR_ERROR)result;
                var deviceState = Device.state.read();
                if (deviceState != TDeviceState.dsPresent)
                {
                    IsAbsent = deviceState == TDeviceState.dsAbsent;
                    m_deviceWasAbsent = IsAbsent;

                    // Raises the device-status error event; its ErrorNeedsCameraRestart result is
                    // not used here, because the return value comes from HandleDriverError.
                    HandleDeviceStatus(deviceState);
                    m_LastFrameID = -1;
                }

                var ret = HandleDriverError(error);

                // Requests are queued again on a background task unless the result is a timeout
                // while at least one request is still capturing. A timeout with no capturing
                // request therefore also queues them again.
                if (ret != AcquisitionResult.TimeOut || !IsWaitingForFrames)
                    Task.Run(() => AttachAllRequests());

                return ret;
            }
            
            // The handler gets the request and the maximum buffered frame count read at start, and
            // returns true when this frame should be skipped. The frame ID and missed-frame count
            // are updated either way.
            if(overloadHandler.CheckStatusAndProcess(this, request.Request, maxNumberOfCameraBuffers))
            {
                m_LastFrameID = request.Update(m_LastFrameID);
                MissedFrames += request.MissedFrames;
                stripe = request;
                return AcquisitionResult.Skipped;
            }

            stripe = request;
            m_LastFrameID = request.Update(m_LastFrameID);
            MissedFrames += request.MissedFrames;
            return AcquisitionResult.Success;
        }
        /// <summary>
        /// Resets the driver's request queue. A failure is logged with the calling member's name,
        /// which CallerMemberName fills in, and is passed to HandleDriverError, whose result is
        /// discarded.
        /// </summary>
        public void ImageRequestReset([CallerMemberName] string caller = "")
        {
            var error = (TDMR_ERROR) FunctionInterface.imageRequestReset(0);
            if (error != TDMR_ERROR.DMR_NO_ERROR)
            {
                log.Error("Error resetting request for {0} from {1}: {2}", SerialNumber, caller, error);
                HandleDriverError(error);
            }
        }

        /// <summary>
        /// Copies the overload handler's current state into the statistics object exposed through
        /// Statistics.
        /// </summary>
        internal void SetOverloadStatistics(bool enabled, double threshold, double fillState)
        {
            statistics.OverloadHandlerActive = enabled;
            statistics.OverloadHandlerThreshold = threshold;
            statistics.OverloadHandlerCameraBufferFillState = fillState;
        }

        /// <summary>
        /// Logs the state's error text and raises CameraErrorOccurred as a DeviceStatusError; the
        /// result is always ErrorNeedsCameraRestart.
        /// </summary>
        private AcquisitionResult HandleDeviceStatus(TDeviceState deviceState)
        {
            string errorText = MVCameraException.GetErrorText(deviceState, SerialNumber);
            log.Error("Image acquisition error: " + errorText);
            CameraErrorOccurred?.Invoke(SerialNumber, CameraErrorType.DeviceStatusError, deviceState.ToString(),
                (int)deviceState);

            return AcquisitionResult.ErrorNeedsCameraRestart;
        }

        /// <summary>
        /// A failed request counts as a warning: it is logged, raised as CaptureError and always
        /// mapped to Skipped.
        /// </summary>
        private AcquisitionResult HandleRequestError(TRequestResult error)
        {
            string errorText = MVCameraException.GetErrorText(error, SerialNumber);
            log.Warn("Image acquisition warning: " + errorText);
            CameraErrorOccurred?.Invoke(SerialNumber, CameraErrorType.CaptureError, error.ToString(), (int)error);
            return AcquisitionResult.Skipped;
        }

        /// <summary>
        /// Raises CameraErrorOccurred as DriverError for every code, then maps the code: an
        /// abandoned wait gives Skipped, a failed wait for a request gives TimeOut, and any other
        /// code gives ErrorNeedsCameraRestart.
        /// </summary>
        internal AcquisitionResult HandleDriverError(TDMR_ERROR error)
        {
            switch (error)
            {
                case TDMR_ERROR.DMR_WAIT_ABANDONED:
                    CameraErrorOccurred?.Invoke(SerialNumber, CameraErrorType.DriverError, error.ToString(),
                        (int)error);

                    return AcquisitionResult.Skipped;

                case TDMR_ERROR.DEV_WAIT_FOR_REQUEST_FAILED:
                    CameraErrorOccurred?.Invoke(SerialNumber, CameraErrorType.DriverError, error.ToString(),
                        (int)error);

                    return AcquisitionResult.TimeOut;
            }

            CameraErrorOccurred?.Invoke(SerialNumber, CameraErrorType.DriverError, error.ToString(), (int)error);
            return AcquisitionResult.ErrorNeedsCameraRestart;
        }

        /// <summary>
        /// Buffers are unlocked before the free requests are queued, and acquisition starts only
        /// after that. A failed start raises the error event and throws, and base.StartDevice runs
        /// only on success.
        /// </summary>
        public override void StartDevice()
        {
            log.Info("Starting Camera {0}", SerialNumber);
                        
            UnlockAllBuffers();

            // Read once per start and passed to the overload handler on every successful
            // WaitForImage.
            maxNumberOfCameraBuffers = (int)(long)AcquisitionControl.mvAcquisitionMemoryMaxFrameCount;

            AttachAllRequests();

            m_LastFrameID = -1;

            TDMR_ERROR result = (TDMR_ERROR)FunctionInterface.acquisitionStart();
            if (result != TDMR_ERROR.DMR_NO_ERROR)
            {
                HandleDriverError(result);
                throw new MVCameraException((int)result, SerialNumber, "Failed to start image acquisition!");
            }

            base.StartDevice();
        }

        /// <summary>
        /// True when at least one request is currently being captured by the driver.
        /// </summary>
        private bool IsWaitingForFrames =>
            StripeBuffers.Any(x => x.Request.requestState.read() == TRequestState.rsCapturing);

        /// <summary>
        /// Recounts every request's state: waiting requests are tallied as foundReady, capturing
        /// ones as foundWaiting and ready ones as foundTimeout. The waiting count is compared with
        /// the driver's result queue length, and a mismatch is only logged. m_requestedImages and
        /// its minimum both become waiting plus capturing; 5 capturing, 2 waiting and 1 ready gives
        /// 7 requested and 8 available. Unreadable states are logged and left out of every count.
        /// </summary>
        private void ResetRequestCounter()
        {
            var foundReady = 0;
            var foundWaiting = 0;
            var foundTimeout = 0;
            foreach (var stripe in StripeBuffers)
            {
                try
                {
                    var state = stripe.Request.requestState.read();

                    switch (state)
                    {
                        case TRequestState.rsWaiting:
                            foundReady++;
                            break;
                        case TRequestState.rsCapturing:
                            foundWaiting++;
                            break;
                        case TRequestState.rsReady:
                            foundTimeout++;
                            break;
                        default:
                            log.Warn("Unexpected Stripe state: {0}", state);
                            break;
                    }
                }
                catch (Exception e)
                {
                    log.Warn(e, "Couldn't read request state for camera {0}", SerialNumber);
                }
            }

            var queueElementCount = FunctionInterface.imageRequestResultQueueElementCount();
            if(queueElementCount != foundReady)
                log.Warn("Unexpected QueueElementCount ({0}) != ReadyForCopy ({1})",
                    queueElementCount, foundReady);

            var waitingForUnlock = foundReady + foundWaiting + foundTimeout;
            m_requestedImages = m_MinRequestedImages = foundWaiting + foundReady;

            log.Info(
                $"Camera buffers {SerialNumber}: available: {waitingForUnlock}/{m_numberOfBuffers}, WaitingForFrame: {foundWaiting}/{waitingForUnlock}, Queued: {queueElementCount}/{waitingForUnlock}, ToUnlock: {foundTimeout}/{waitingForUnlock}");
        }

        /// <summary>
        /// Queues requests one by one until the driver returns a non-zero code, then recounts the
        /// request states. Running out of free requests is the normal end and returns true; any
        /// other code goes to HandleDriverError, is logged, and returns false.
        /// </summary>
        private bool AttachAllRequests()
        {
            TDMR_ERROR lastResult;
            int result;
            do
            {
                result = FunctionInterface.imageRequestSingle();
                lastResult = (TDMR_ERROR)result;
            } while (result == 0);
            ResetRequestCounter();

            if (lastResult != TDMR_ERROR.DMR_NO_ERROR && lastResult != TDMR_ERROR.DEV_NO_FREE_REQUEST_AVAILABLE)
            {
                HandleDriverError(lastResult);
                log.Warn("'FunctionInterface.imageRequestSingle' returned with an unexpected result: {0}({1})", lastResult, ImpactAcquireException.getErrorCodeAsString(lastResult));
                return false;
            }

            return true;

        }

        /// <summary>
        /// Queues one request and counts it as outstanding on success. Having no free request is
        /// not an error and still returns true; any other code is reported and returns false.
        /// </summary>
        internal bool AttachSingleRequest()
        {
            var result = (TDMR_ERROR) FunctionInterface.imageRequestSingle();

            if (result == TDMR_ERROR.DMR_NO_ERROR)
            {
                m_requestedImages++;
            }
            else if (result != TDMR_ERROR.DEV_NO_FREE_REQUEST_AVAILABLE)
            {
                HandleDriverError(result);
                log.Warn("'FunctionInterface.imageRequestSingle' returned with an unexpected result: {0}({1})", result, ImpactAcquireException.getErrorCodeAsString(result));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the request queue before stopping acquisition. A negative reset result or a
        /// failed stop throws MVCameraException, and base.StopDevice runs only when both succeed.
        /// </summary>
        public override void StopDevice()
        {
            log.Info("Stopping Camera {0}, MinWaitingRequests {1}", SerialNumber, m_MinRequestedImages);
            int imageRequestResetResult = FunctionInterface.imageRequestReset(0);
            if (IsError(imageRequestResetResult))
            {
                throw new MVCameraException(imageRequestResetResult, SerialNumber, "Failed to stop device!");
            }

            var result = (TDMR_ERROR)FunctionInterface.acquisitionStop();
            if (result != TDMR_ERROR.DMR_NO_ERROR)
            {
                throw new MVCameraException((int)result, SerialNumber, "Failed to stop image acquisition!");
            }
            base.StopDevice();
        }
        
        /// <summary>
        /// Unlocks every stripe in StripeBuffers and does nothing when there are none.
        /// </summary>
        public void UnlockAllBuffers()
        {
            foreach (var stripe in StripeBuffers)
                stripe.Unlock("UnlockAllBuffers");
        }

        public virtual void ExitCamera()
        {
            Dispose();
        }

        public void ConfigureGPIOForI2C()
        {
        }

        public void NotifyDeviceStatusChanged(DeviceStatus status)
        {
            DeviceStatusChanged?.Invoke(status);
        }

        public virtual II2C CreateI2cObject(byte i2cDeviceAddress)
        {
            return new I2C(this, i2cDeviceAddress);
        }

        /// <summary>
        /// Rebuilds the handler from the current settings, which can replace the constructor's
        /// no-check handler with an active one.
        /// </summary>
        public void RefreshOverloadHandler()
        {
            overloadHandler = GetOverloadHandler();
        }

        bool IAcquisitionDevice.DeviceStarted => DeviceStarted;

        /// <summary>
        /// Driver results below zero are errors; zero and positive values are not.
        /// </summary>
        internal static bool IsError(int errorCode)
        {
            return errorCode < 0;
        }

        /// <summary>
        /// Settings come from the service registry, or from DefaultOverloadHandlerSettings when
        /// none are registered. Unless doReset is set, a check interval of 1 gives the
        /// always-active handler, 0 the no-check handler, and any other value the
        /// every-so-many-stripes handler.
        /// </summary>
        private OverloadHandling.OverloadHandlerBase GetOverloadHandler(bool doReset = false)
        {
            var settings = (ServiceExtensions.Settings[SettingsType.CameraBufferOverloadHandler] as IOverloadHandlerSettings) ??
                           new DefaultOverloadHandlerSettings();
            // On construction the no-check handler is used until RefreshOverloadHandler is called;
            // the shared settings object keeps its check interval.
            if (doReset)
                return new OverloadHandling.OverloadHandlerNoCheck { Settings = settings };

            if (settings.CheckOverloadStatusEverySoManyStripes == 1)
                return new OverloadHandling.OverloadHandlerAlwaysActive { Settings = settings };

            return settings.CheckOverloadStatusEverySoManyStripes != 0
                ? new OverloadHandling.OverloadHandlerActiveEverySoManyStripes { Settings = settings }
                : new OverloadHandling.OverloadHandlerNoCheck { Settings = settings };
        }

        /// <summary>
        /// WaitForImage suppresses unlocking when it rebuilds buffers after the device was absent;
        /// the capture buffers are freed in both cases.
        /// </summary>
        private void ClearBuffers(bool suppressUnlock = false)
        {
            if (!suppressUnlock)
                UnlockAllBuffers();
            Memory.FreeCaptureBuffers(this);
        }

        /// <summary>
        /// Used when no overload handler settings are registered; its check interval of 0 selects
        /// the no-check handler.
        /// </summary>
        private class DefaultOverloadHandlerSettings : IOverloadHandlerSettings
        {
            public event PropertyChangedEventHandler PropertyChanged = delegate { };
            public bool DriverSkipOverloadFramesEnabled => true;
            public int CheckOverloadStatusEverySoManyStripes { get; set; } = 0;
            public double MaximumCameraBufferFillStatusPercentageBeforeStopProcessingImages { get; set; } = 0.2;
            public int MaximumNumberOfRequestsInUseBeforeStartProcessingImagesAgain { get; set; } = 2;
        }

    }
}
