/*
 * Turns each acquired camera stripe into running line counters: camera lines only ever advance,
 * and a signal line rises or falls with the detected web direction. The same step estimates
 * machine speed, tracks the highest signal line reached and the repeat it falls in, and raises
 * start, stop, pause and resume events. Initialize must succeed before FireAcquiredLine runs,
 * because that method reads the cached settings and services. The counters and the last-stop
 * snapshot are shared across threads under m_counterLock, while events are raised outside the
 * lock.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Brilato.Core;

using JalbeNix.ServiceRegistry;

using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

using TubeHardware;

namespace JalbeNix.CameraLogic
{
    public class CameraInfoService : ICameraInfoProvider, ICameraInfoService, IInitializableService, IService
    {
        public ServiceType ServiceType
        {
            get
            {
                return ServiceType.CameraInfo;
            }
        }

        public double CurrentSpeed
        {
            get
            {
                return m_StatisticsService.AverageMachineSpeed_m_per_sec;
            }
        }

        public  event Action<object, CameraStripeEventArgs> MachineStopped
            = delegate { };

        public  event Action<object, CameraStripeEventArgs> CameraPausing
            = delegate { };

        public  event Action<object, CameraStripeEventArgs> CameraPaused
            = delegate { };

        public  event Action<object, CameraStripeEventArgs> CameraResumed
            = delegate { };

        public  event Action<object, CameraStripeEventArgs> MachineStarted
            = delegate { };

        public  event Action<CameraStripeInfo> AcquiredLine
            = delegate { };

        public double AverageSpeed
        {
            get
            {
                return m_StatisticsService.AverageMachineSpeed_m_per_sec;
            }
        }

        public Int64 MaxSignalLine { get; private set; }

        public Double MaxCameraRepeat { get; private set; }

        CameraStripeInfo m_LineCounters;

        readonly Object m_counterLock = new Object();
        private Boolean m_LastMachineStopInfoInitialized;
        private CameraStripeInfo m_LastMachineStopInfo;

        public Boolean MachineRunning
        {
            get
            {
                return m_MachineWasRunning;
            }
        }

        public CameraStripeInfo LastCameraStripe
        {
            get
            {
                lock (this.m_counterLock)
                {
                    return this.m_LineCounters;
                }
            }
        }

        public Boolean Initialized
        {
            get
            {
                // True only when all nine settings and services resolved; Initialize uses this
                // both to skip repeated calls and to decide whether to cache values and subscribe.
                return (this.m_FlashOffDetectionSettings != null) && (this.m_ScanModeInspectionSettings != null) && (this.m_IOControlSettings != null) && (this.m_StatusMessageService != null) && (this.m_StripeCameraSettings != null) && (this.m_InspectionService != null) && (this.m_PlacementSettings != null) && (this.m_StatisticsService != null) && (this.m_StatisticsInputService != null);
            }
        }

        public CameraStripeInfo LastMachineStop
        {
            get
            {
                CameraStripeInfo _return;
                lock (this.m_counterLock)
                {
                    _return = this.m_LastMachineStopInfo;
                }
                return _return;
            }
        }

        SignalRegions m_signalRegions = new SignalRegions();
        bool m_forward = true;
        bool m_pharmaMode;
        Int32 m_StripeLines;
        Int32 m_BlackThreshold;
        StripeList m_StripeList = new StripeList();
        bool m_LastFlash = true;
        Boolean m_MachineWasRunning;
        IFlashOffDetectionSettings m_FlashOffDetectionSettings;
        IScanModeInspectionSetting m_ScanModeInspectionSettings;
        IIOControlSettings m_IOControlSettings;
        IStatusMessageService m_StatusMessageService;
        IStripeCameraSettings m_StripeCameraSettings;
        IInspectionService m_InspectionService;
        IPlacementSettings m_PlacementSettings;
        IStatisticsService m_StatisticsService;
        IStatisticsInputService m_StatisticsInputService;
        Int64 m_LastTimeStamp;
        Double m_MachineSpeedMperS;
        Double m_StripeHeight;

        uEyeThreadClass m_CameraThread;

        public CameraInfoService()
        {
            ServiceExtensions.Register(this);
        }

        /// <summary>
        /// Resolves dependencies from the registry; if any is missing, nothing is cached or
        /// subscribed, and a later call retries. Once everything resolves, later calls return
        /// early, so the handlers are attached only once.
        /// </summary>
        public void Initialize()
        {
            if (this.Initialized)
            {
                return;
            }
            this.m_FlashOffDetectionSettings = (ServiceExtensions.Settings[SettingsType.FlashOffDetection] as IFlashOffDetectionSettings);
            this.m_ScanModeInspectionSettings = (ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting);
            this.m_IOControlSettings = (ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings);
            this.m_StatusMessageService = (ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService);
            this.m_StripeCameraSettings = (ServiceExtensions.Settings[SettingsType.StripeCamera] as IStripeCameraSettings);
            this.m_InspectionService = (ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService);
            this.m_PlacementSettings = (ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings);
            this.m_StatisticsService = (ServiceExtensions.Services[ServiceType.Statistics] as IStatisticsService);
            // The statistics service must also implement the input interface; otherwise this is
            // null and Initialized stays false.
            this.m_StatisticsInputService = (this.m_StatisticsService as IStatisticsInputService);
            if (this.Initialized)
            {
                this.m_pharmaMode = (this.m_IOControlSettings.RewindHandling == RewindHandling.Pharma);
                this.m_StripeLines = this.m_ScanModeInspectionSettings.CameraStripeHeight_lines;
                this.m_StripeHeight = this.m_ScanModeInspectionSettings.CameraPhysicalStripeHeight_mm;
                this.m_BlackThreshold = this.m_FlashOffDetectionSettings.BlackThreshold;
                this.m_FlashOffDetectionSettings.PropertyChanged += new PropertyChangedEventHandler(this.OnFlashOffDetectionSettingsChanged);
                ((INotifyPropertyChanged)this.m_ScanModeInspectionSettings).PropertyChanged += new PropertyChangedEventHandler(this.OnScanModeInspectionSettingsChanged);
                ((INotifyPropertyChanged)this.m_IOControlSettings).PropertyChanged += new PropertyChangedEventHandler(this.OnIOControlSettingsChanged);
            }
        }

        /// <summary>
        /// Returns true and raises MachineStopped only on a running-to-stopped transition, after
        /// saving the current counters as the last stop.
        /// </summary>
        public Boolean FireMachineStopped()
        {
            if (m_MachineWasRunning)
            {
                CameraStripeEventArgs args;
                lock (m_counterLock)
                {
                    args = new CameraStripeEventArgs(m_LineCounters);
                    this.m_LastMachineStopInfo = this.m_LineCounters;
                }
                m_MachineWasRunning = false;
                CrashDiagnostic.Add("MachineStopped");
                MachineStopped(this, args);
                return true;
            }
            else
            {
                // When already stopped, clearing the timestamp keeps the next FireAcquiredLine
                // from computing a speed across the idle gap.
                this.m_LastTimeStamp = 0;
                this.m_MachineSpeedMperS = 0.0;
                return false;
            }
        }

        public void FireCameraPausing()
        {
            CameraStripeEventArgs args;
            lock (m_counterLock)
            {
                args = new CameraStripeEventArgs(m_LineCounters);
                this.m_LastMachineStopInfo = this.m_LineCounters;
            }
            this.CameraPausing(this, args);
            this.m_LastTimeStamp = 0;
            this.m_MachineSpeedMperS = 0.0;
        }

        public void FireCameraPaused()
        {
            CameraStripeEventArgs args;
            lock (m_counterLock)
            {
                // Reports the snapshot taken by FireCameraPausing or FireCameraResumed, not the
                // live counters.
                args = new CameraStripeEventArgs(this.m_LastMachineStopInfo);
            }
            CrashDiagnostic.Add("CameraPaused");
            this.CameraPaused(this, args);
        }

        public void FireCameraResumed()
        {
            CameraStripeEventArgs args;
            lock (m_counterLock)
            {
                args = new CameraStripeEventArgs(m_LineCounters);
                this.m_LastMachineStopInfo = m_LineCounters;
            }
            CrashDiagnostic.Add("CameraResumed");
            this.CameraResumed(this, args);
            this.m_LastTimeStamp = 0L;
            this.m_MachineSpeedMperS = 0.0;
        }

        /// <summary>
        /// Each handler refreshes only the cached value whose property changed, so FireAcquiredLine
        /// never reads the settings objects per stripe for these values.
        /// </summary>
        void OnFlashOffDetectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BlackThreshold")
                m_BlackThreshold = m_FlashOffDetectionSettings.BlackThreshold;
        }

        void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CameraStripeHeight_lines": m_StripeLines = m_ScanModeInspectionSettings.CameraStripeHeight_lines; break;
                case "CameraPhysicalStripeHeight_mm": m_StripeHeight = m_ScanModeInspectionSettings.CameraPhysicalStripeHeight_mm; break;
            }
        }

        void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RewindHandling")
                m_pharmaMode = (this.m_IOControlSettings.RewindHandling == RewindHandling.Pharma);
        }

        public void SetCameraThread(object cameraThread)
        {
            // Throws InvalidCastException for any other non-null type; a null leaves StartCamera
            // and PauseCamera as no-ops.
            this.m_CameraThread = (uEyeThreadClass)cameraThread;
        }

        public void StartCamera()
        {
            uEyeThreadClass uEyeThreadClass = this.m_CameraThread;
            if (uEyeThreadClass == null)
            {
                return;
            }
            uEyeThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.STARTED, false);
        }

        public void PauseCamera()
        {
            uEyeThreadClass uEyeThreadClass = this.m_CameraThread;
            if (uEyeThreadClass == null)
            {
                return;
            }
            uEyeThreadClass.ChangeStripeCameraStateSync(uEyeThreadState.PAUSED, false);
        }

        /// <summary>
        /// Called once per acquired stripe. It decides the direction, updates speed and counters,
        /// then raises AcquiredLine and, on the first stripe after a stop or reset, MachineStarted.
        /// </summary>
        public void FireAcquiredLine(Int32 missedTriggers, Int64 timeStamp, StripeInfo[] infos)
        {
            // Outside pharma mode every stripe counts as flashed, meaning forward, and the image
            // is never sampled.
            Boolean flashed = !m_pharmaMode || !WasFlashOff(m_StatisticsInputService.AccumulatedMasterLines, infos);
            // Missed triggers are counted as whole stripes that were skipped, e.g. 8-line stripes
            // with 2 missed triggers advance 8 * 3 = 24 lines.
            Int32 delta_lines = m_StripeLines * (missedTriggers + 1);

            if (m_LastTimeStamp != 0L)
            {
                // Time per line, e.g. a timestamp gap of 2400 over 24 lines gives 100; with a
                // stripe height of 1.5 the speed becomes 10000 * 1.5 / 100 = 150. Skipped while
                // the timestamp is 0 after a stop, pause or resume.
                Double deltaT = (timeStamp - m_LastTimeStamp) / (Double)delta_lines;
                m_MachineSpeedMperS = 10000 * m_StripeHeight / deltaT;
            }
            m_LastTimeStamp = timeStamp;

            // A direction change records its boundary at the camera line reached before this
            // stripe is added, so QuerySignalLine can later map camera lines across reversals.
            if (m_forward && !flashed)
            {
                m_forward = false;
                m_signalRegions.AddBackward(m_LineCounters.StopCameraLine);
            }
            else if (!m_forward && flashed)
            {
                m_forward = true;
                m_signalRegions.AddForward(m_LineCounters.StopCameraLine);
            }

            lock (m_counterLock)
            {
                // The stripe covers StartCameraLine up to StopCameraLine; camera lines always
                // grow, whatever the direction.
                m_LineCounters.StartCameraLine = m_LineCounters.StopCameraLine;
                m_LineCounters.StopCameraLine += delta_lines;
                if (flashed)
                {
                    m_LineCounters.SignalLine += delta_lines;
                    // If forward motion still leaves the signal line negative, counting restarts
                    // from the camera line and the recorded regions are dropped.
                    if (m_LineCounters.SignalLine < 0L)
                    {
                        m_LineCounters.SignalLine = m_LineCounters.StopCameraLine;
                        m_signalRegions.Reset();
                    }
                }
                else
                {
                    m_LineCounters.SignalLine -= delta_lines;
                }
                if (m_LineCounters.SignalLine > MaxSignalLine)
                {
                    InspectedRepeatInfo inspectedRepeatInfo = this.m_InspectionService.LastInspectedRepeat;
                    MaxSignalLine = m_LineCounters.SignalLine;
                    Int64 current_repeat_start_cam_line = QuerySignalLine(inspectedRepeatInfo.CameraLine);
                    MaxCameraRepeat = inspectedRepeatInfo.RepeatIndex + (MaxSignalLine - current_repeat_start_cam_line) / m_InspectionService.RepeatLines;
                }
                m_LineCounters.Flashed = flashed;

                // The first stripe after construction or Reset seeds the last-stop snapshot, so
                // LastMachineStop is never left at the reset values once lines arrive.
                if (!this.m_LastMachineStopInfoInitialized)
                {
                    this.m_LastMachineStopInfo = this.m_LineCounters;
                    this.m_LastMachineStopInfoInitialized = true;
                }
            }


            // Passes the counters read outside the lock; handlers run on the acquiring thread.
            AcquiredLine(m_LineCounters);

            if (!(this.m_MachineWasRunning))
            {
                CameraStripeEventArgs args;
                lock (m_counterLock)
                {
                    args = new CameraStripeEventArgs(this.m_LineCounters);
                }
                this.m_MachineWasRunning = true;
                CrashDiagnostic.Add("MachineStarted");
                MachineStarted(this, args);
            }
        }

        /// <summary>
        /// Rebases the maximum on the current signal line, using a caller-supplied repeat index and
        /// the signal line where that repeat starts, with the same formula FireAcquiredLine uses.
        /// </summary>
        public void ResetMaxSignalLine(Int32 repeat, Int64 signalLine)
        {
            CameraStripeInfo last_cam_line_info = this.LastCameraStripe;
            MaxSignalLine = last_cam_line_info.SignalLine;
            MaxCameraRepeat = repeat + (MaxSignalLine - signalLine) / m_InspectionService.RepeatLines;
        }

        public Int64 QuerySignalLine(Int64 cameraLine)
        {
            return m_signalRegions.CalculateSignalLine(cameraLine);
        }

        /// <summary>
        /// Returns true when the newest stripe looks dark, which FireAcquiredLine treats as not
        /// flashed, meaning backward motion. Needs at least two stripe lines, since both divisors
        /// are m_StripeLines - 1.
        /// </summary>
        unsafe bool WasFlashOff(Int64 lineCount, StripeInfo[] infos)
        {
            if (infos != null && infos.Any(x => x.IsError))
                return m_LastFlash;
            var bitmaps = tsMemory.Instance.StripedBitmapRingBuffer;

            // Starts at the first line of the most recent stripe; masking with CircularRowsMask
            // wraps indices around the ring buffer.
            Int64 firstLine = bitmaps.TopLine + lineCount - m_StripeLines;
            Int32 width = m_ScanModeInspectionSettings.StripeWidthTotalNumberOfUsedPixels;
            // Samples a sparse slanted grid: with a width of 1400 and 8 lines, the step is 200 and
            // the offset 28, so row 0 reads pixels 0, 200 … 1200, row 1 starts at 28, and so on.
            Int32 step = width / (m_StripeLines - 1);
            Int32 offset = step / (m_StripeLines - 1);
            // With 8 lines the limit is 64 / 10 = 6, so a 7th bright sample proves the stripe is
            // lit.
            Int32 treshold = m_StripeLines * m_StripeLines / 10;

            Int32 black = 0;

            for (Int32 line = 0; line < m_StripeLines; line++)
            {
                Int64 bitmapLine = (firstLine + line) & bitmaps.CircularRowsMask;
                // Each pixel is a 32-bit value, so a row starts at Width * 4 bytes per line past
                // the buffer base.
                void* scan = (void*)((Int64)bitmaps.MemoryPtr + bitmapLine * bitmaps.Width * sizeof(Int32));
                Int32* scanPtr = (Int32*)scan;

                for (Int32 loc = offset * line; loc < width; loc += step)
                {
                    var rgb = scanPtr[loc];
                    var red = rgb & 0xFF;
                    var green = (rgb >> 8) & 0xFF;
                    var blue = (rgb >> 16) & 0xFF;

                    // OR-ing the three channel bytes gives at least the brightest channel, so any
                    // channel above the black threshold makes the sample count as bright.
                    if ((red | green | blue) > m_BlackThreshold && ++black > treshold)
                        return m_LastFlash = false;
                }
            }
            // Reached only when too few bright samples were found, and the status text then shows
            // the reversal.
            m_StatusMessageService.SetText("Reversing", Alert.ALERT);
            return m_LastFlash = true;
        }

        /// <summary>
        /// Clears counters, direction, regions and maxima together under the lock. The speed
        /// timestamp is left as is.
        /// </summary>
        public void Reset()
        {
            lock (m_counterLock)
            {
                m_LastMachineStopInfo.Reset();
                m_LineCounters.Reset();
                m_signalRegions.Reset();
                m_forward = true;
                this.m_MachineWasRunning = false;
                this.m_LastMachineStopInfoInitialized = false;
                MaxSignalLine = 0L;
                MaxCameraRepeat = 0;
            }
        }

        public StripeInfo[] GetStripeInfos(Int64 start, Int64 length)
        {
            return m_StripeList.GetStripeInfos(start, length);
        }

        public Boolean HasStripeInfos(Int64 start, Int64 length, params StripeInfoType[] info)
        {
            return m_StripeList.HasStripeInfo(start, length, info);
        }

        /// <summary>
        /// Stamps every info with the shared range from startLine to startLine + lineCount,
        /// changing the caller's objects, before storing it; a null array throws
        /// NullReferenceException.
        /// </summary>
        public void AddStripeInfos(Int64 startLine, Int64 lineCount, StripeInfo[] infos)
        {
            Int64 stopLine = startLine + lineCount;

            foreach (StripeInfo info in infos)
            {
                info.Start = startLine;
                info.Stop = stopLine;
                m_StripeList.AddStripeInfo(info);
            }
        }




    }
}
