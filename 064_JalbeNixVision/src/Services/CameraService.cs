/*
 * Collects driver loaders through DynamicLoader when constructed. It then lists attached devices
 * across all loaders, opens a requested device with the loader that reports it, and keeps opened
 * devices until UnloadAllDevices disposes them. Each opened device gets an error list keyed by its
 * serial number, seeded from the camera status settings' error, warning and info entries minus
 * ignored ones, and the device's error event is routed to OnCameraErrorOccurred. That handler
 * classifies the code by the entry list that contains it, re-raises it through CameraError, logs
 * it when it is above Info, counts it, and may raise ErrorLevel and WorstCamera.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Exceptions;
using NLog;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.Vision.Services
{
    public class CameraService : IDeviceLoader, IService
    {
        private string m_settingsDirectory;
        private static readonly Logger m_log = LogManager.GetCurrentClassLogger();
        private readonly IDriverDeviceLoader[] m_deviceLoaders;

        public CameraService()
        {
            this.Register();
            var dl = new DynamicLoader();
            m_deviceLoaders = dl.DeviceLoaders.ToArray();
        }

        /// <summary>
        /// The settings are looked up on every access, so a null result (not registered, or not
        /// ICameraStatusSettings) is handled by the ?. in each caller.
        /// </summary>
        private ICameraStatusSettings CameraStatusSettings => ServiceExtensions.Settings[SettingsType.CameraStatus] as ICameraStatusSettings;

        public string SettingsDirectory
        {
            get { return m_settingsDirectory; }
            set
            {
                // The value is pushed to every loader when it is set; the getter only returns the
                // copy kept here.
                m_settingsDirectory = value;

                foreach (var loader in m_deviceLoaders)
                {
                    loader.SettingsDirectory = value;
                }
            }
        }
        public Dictionary<string, List<ICameraError>> AllCameraErrors { get; } = new Dictionary<string, List<ICameraError>>();

        /// <summary>
        /// The empty default handler lets the event be raised without a null check, even when there
        /// are no subscribers.
        /// </summary>
        public event CameraErrorEventHandler CameraError = (a, e) => { };

        public IEnumerable<FileVersionInfo> AvailableDrivers
        {
            get
            {
                foreach (var driver in m_deviceLoaders)
                {
                    yield return driver.InstalledDriverVersion;
                }
            }
        }
        public List<IAcquisitionDevice> Devices { get; private set; } = new List<IAcquisitionDevice>();

        public ServiceType ServiceType => ServiceType.DeviceLoader;

        /// <summary>
        /// Only OnCameraErrorOccurred raises this level; nothing in this class lowers it.
        /// </summary>
        public CameraStatusErrorLevel ErrorLevel { get; set; }

        public string WorstCamera { get; private set; }

        /// <summary>
        /// Loaders are searched in array order, and the first one whose attached-device list
        /// contains an entry equal to deviceInfo opens the device. A null loader or a null listed
        /// entry throws ArgumentNullException, and no match throws DeviceLoadFailedException.
        /// </summary>
        public IAcquisitionDevice LoadDevice(AttachedDeviceInfo deviceInfo, DeviceUsage deviceUsage, IOverloadHandlerSettings overloadHandlerSettings, string settingsFileSuffix, ref ICameraSettingsProxy proxySettings)
        {
            if (deviceInfo == null) { throw new ArgumentNullException(nameof(deviceInfo)); }
            if (m_deviceLoaders == null) { throw new ArgumentNullException(nameof(m_deviceLoaders)); }
            foreach (var loader in m_deviceLoaders)
            {
                if (loader == null) { throw new ArgumentNullException(nameof(loader)); }

                foreach (var curInfo in loader.GetAttachedDevices())
                {
                    if (curInfo == null) { throw new ArgumentNullException(nameof(curInfo)); }

                    if (curInfo.Equals(deviceInfo))
                    {
                        // proxySettings is passed by ref, so the loader can replace the caller's
                        // proxy.
                        var device = loader.LoadDevice(deviceInfo, deviceUsage, overloadHandlerSettings, settingsFileSuffix, ref proxySettings);

                        InitializeCameraErrors(device);

                        Devices.Add(device);

                        return device;
                    }
                }
            }

            throw new DeviceLoadFailedException("Failed to open " + deviceInfo.Model + " camera with serial number " + deviceInfo.SerialNumber);
        }

        #region Public Methods

        public IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false, List<string> suppressedDeviceFamilies = null)
        {
            var devices = new List<AttachedDeviceInfo>();
            foreach (var loader in m_deviceLoaders)
            {
                // With a null suppression list the comparison is null > 0, which is false, so no
                // loader is skipped. Otherwise a loader is skipped when its name starts with any
                // listed family; for example, "Sim" skips a loader named "SimLoader".
                if (suppressedDeviceFamilies?.Count(f => loader.Name.StartsWith(f)) > 0)
                {
                    continue;
                }
                devices.AddRange(loader.GetAttachedDevices(showAllDevices));
            }

            return devices;
        }

        public void UnloadAllDevices()
        {
            // Unsubscribing first means that errors raised while the device exits are not counted.
            foreach (var device in Devices)
            {
                device.CameraErrorOccurred -= OnCameraErrorOccurred;
                device.ExitCamera();
                device.Dispose();
            }

            AllCameraErrors.Clear();
            Devices.Clear();
        }
        /// <summary>
        /// For each serial, this lists only entries seen at least once with severity above Info,
        /// and writes the serial header only when such entries exist; for example, "CAM1:" followed
        /// by "    DriverError: E1 (Error), Count: 2". The result is an empty string when nothing
        /// qualifies.
        /// </summary>
        public string GetCameraErrorText()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var serial in AllCameraErrors.Keys)
            {
                var errors = AllCameraErrors[serial];
                StringBuilder sb2 = new StringBuilder();
                foreach (var error in errors)
                {
                    if (error.Count > 0 && error.Severity > CameraErrorSeverity.Info)
                    {
                        sb2.AppendLine(string.Format("    {0}", error));
                    }
                }
                if (sb2.Length > 0)
                {
                    sb.AppendLine(serial + ":");
                    sb.Append(sb2);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first loader whose attached devices include the serial supplies the size; if none
        /// does, a plain Exception is thrown.
        /// </summary>
        public Size GetSensorSize(string serial)
        {
            foreach (var loader in m_deviceLoaders)
            {
                if (loader.GetAttachedDevices().Where(x => x.SerialNumber == serial).FirstOrDefault() != null)
                {
                    return loader.GetSensorSize(serial);
                }
            }

            throw new Exception("Could not retrieve sensor size for camera " + serial + "!");
        }

        private void InitializeCameraErrors(IAcquisitionDevice cam)
        {
            cam.CameraErrorOccurred += OnCameraErrorOccurred;
            // A serial that is already present keeps its existing list and counts.
            if (!AllCameraErrors.ContainsKey(cam.SerialNumber))
            {
                AllCameraErrors.Add(cam.SerialNumber, GetEmptyErrors());
            }
        }

        /// <summary>
        /// Entries are added in Error, Warning, Info order. A code listed in two lists gets an
        /// entry for each, and with no status settings the list is empty.
        /// </summary>
        private List<ICameraError> GetEmptyErrors()
        {
            var errors = new List<ICameraError>();
            var css = CameraStatusSettings;
            css?.ErrorEntries.ForEach(x => AddToErrorList(x, errors, CameraErrorSeverity.Error));
            css?.WarningEntries.ForEach(x => AddToErrorList(x, errors, CameraErrorSeverity.Warning));
            css?.InfoEntries.ForEach(x => AddToErrorList(x, errors, CameraErrorSeverity.Info));
            return errors;
        }

        private void AddToErrorList(string error, List<ICameraError> errors, CameraErrorSeverity severity)
        {
            if (IsValidError(error))
            {
                errors.Add(CreateError(error, severity));
            }
        }

        /// <summary>
        /// With no status settings, or no ignore list, every code is accepted.
        /// </summary>
        private bool IsValidError(string error)
        {
            var css = CameraStatusSettings;
            if (css?.EntriesToIgnore == null)
            {
                return true;
            }

            return !css.EntriesToIgnore.Contains(error);
        }

        private CameraError CreateError(string error, CameraErrorSeverity severity)
        {
            var ce = new CameraError
            {
                Severity = severity,
                ErrorCode = error,
                ErrorType = ResolveErrorType(error),
            };
            return ce;
        }

        /// <summary>
        /// The code prefix picks the type, e.g. a mvIMPACT request result ("rr...") is a capture error;
        /// other codes are driver errors.
        /// </summary>
        private CameraErrorType ResolveErrorType(string error)
        {
            // StartsWith(string) is case-sensitive, so a code beginning "RR" falls through to
            // DriverError.
            if (error.StartsWith("rr"))
            {
                return CameraErrorType.CaptureError;
            }
            if (error.StartsWith("DEV"))
            {
                return CameraErrorType.DriverError;
            }
            return CameraErrorType.DriverError;
        }


        #endregion

        /// <summary>
        /// The serial must have been seeded by InitializeCameraErrors, because the dictionary
        /// indexer below throws for an unknown key. Ignored codes return before any event, log
        /// entry or count.
        /// </summary>
        private void OnCameraErrorOccurred(string serial, CameraErrorType errorType, string errorCode, int errorID)
        {
            if (!IsValidError(errorCode))
            {
                return;
            }
            var cameraErrors = AllCameraErrors[serial];


            // Grab error level from error code by looking at the settings definitions
            var errorLevel = ErrorLevelFromErrorCode(errorCode);

            // Throw event
            CameraError(this, new CameraErrorEventArgs(serial, errorType, errorCode, errorID, errorLevel));

            // Add to dictionary
            var error = cameraErrors.Where(x => x.ErrorCode == errorCode).FirstOrDefault();
            // A code that is not in the seeded list is added with the type reported by the device,
            // not the type ResolveErrorType would give.
            if (error == null)
            {
                error = new CameraError()
                {
                    ErrorType = errorType,
                    Severity = errorLevel,
                    ErrorCode = errorCode
                };
                cameraErrors.Add(error);
            }

            // Info-level codes are still raised and counted, but not logged.
            if (errorLevel > CameraErrorSeverity.Info)
            {
                var errorMessage = $"Received camera error '{errorCode}' [{errorID}] from camera {serial}";
                if (errorLevel == CameraErrorSeverity.Error)
                {
                    CrashDiagnostic.Add("Camera " + serial + " Error:", errorMessage);
                    m_log.Error(errorMessage);
                }
                else
                {
                    CrashDiagnostic.Add("Camera " + serial + " Warning:", errorMessage);
                    m_log.Warn(errorMessage);
                }
            }

            // A newly created entry starts at zero, so this first occurrence makes its count 1.
            error.Count++;

            // The enum values are compared as integers and the stored level is severity plus one,
            // so only a strictly higher severity than the last recorded one updates it. Starting
            // from ErrorLevel 0, severity 1 sets it to 2; another severity 1 fails the test 2 <=
            // 1; severity 2 passes 2 <= 2, sets 3 and makes that camera WorstCamera.
            if ((int)ErrorLevel <= (int)errorLevel)
            {
                ErrorLevel = (CameraStatusErrorLevel)((int)errorLevel + 1);
                WorstCamera = serial;
            }
        }

        /// <summary>
        /// The first list that contains the code wins, checked in the order Error, Warning, Info. A
        /// code in none of them, or the absence of any status settings, counts as Error.
        /// </summary>
        private CameraErrorSeverity ErrorLevelFromErrorCode(string errorCode)
        {
            if (CameraStatusSettings?.ErrorEntries.Where(x => x == errorCode).FirstOrDefault() != null)
            {
                return CameraErrorSeverity.Error;
            }
            if (CameraStatusSettings?.WarningEntries.Where(x => x == errorCode).FirstOrDefault() != null)
            {
                return CameraErrorSeverity.Warning;
            }
            if (CameraStatusSettings?.InfoEntries.Where(x => x == errorCode).FirstOrDefault() != null)
            {
                return CameraErrorSeverity.Info;
            }

            // Default to error
            return CameraErrorSeverity.Error;
        }




    }
}
