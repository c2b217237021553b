/*
 * Stands in for the camera driver by replaying raw pixel lines from a per-camera file into stripe
 * buffers at a pace set by the simulation settings. InitCamera shows the settings window,
 * AllocImageMem creates the shared read buffer, and CaptureVideo switches live mode on. After
 * that, each WaitForNextImage busy-waits, takes a stripe buffer from the pool, and fills it
 * through ReadToBuffer. ReadToBuffer reads forwards or backwards with wrap-around, blanks lines
 * when flash is off, mirrors, and copies with an optional x offset. Callers hand buffers back with
 * UnlockSeqBuf, and FreeImageMem releases everything once its count returns to zero. Stripe height
 * and mirroring live in static fields that settings-change events keep current.
 */
using AuxiliaryFunctions;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
using ImagingCore;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using TubeContracts.Configuration;
using Native;
using TubeInterop;
using static uEye;

namespace TubeHardware
{
    /// <summary>
    /// Simulation of the uEye camera API.
    /// </summary>
    public class nqEyeSimulation
    {
        /// <summary>
        /// Camera handle; it selects this camera's file name in the settings and appears in the
        /// serial number and window title.
        /// </summary>
        private int m_hCam;
        protected internal nqEye.CameraModes mCameraMode;
        private bool mIsOpen, mIsLiveVideo;
        private int mCurrentImageID;
        private IS_RECT mStripeAOI;
        private ExclusiveNativeBuffer mReadBuffer;
        private FileStream mFileStream;
        private Microsoft.Win32.SafeHandles.SafeFileHandle mSafeFileHandle;
        private int mNoOfStripeBuffers;
        private int mNumberOfCameraDriverImageBuffersForTraversingCamera;
        /// <summary>
        /// These three are static, so a settings change seen by any instance updates every
        /// simulator in the process.
        /// </summary>
        private static int sCameraStripeHeight_lines;
        private static bool sMirrorUpDown;
        private static bool sMirrorLeftRight;
        /// <summary>
        /// Row pitch in pixels for the read buffer: the film width rounded up to a multiple of 128.
        /// It is also reported as the sensor's maximum width.
        /// </summary>
        private int mStripeWidthPerCamera;
        private int mFilmWidth;
        private SimulationSettingsWindow simWindow;

        /// <summary>
        /// This function must mimic original camera behavior on a simulated system
        /// </summary>
        /// <returns></returns>
        public bool IsOpen() { return mIsOpen; }

        /// <summary>
        /// Counts AllocImageMem calls. The read buffer is created on the first call and freed when
        /// FreeImageMem brings the count back to zero.
        /// </summary>
        protected int StripeBufferAllocation = 0;

        /// <summary>
        /// Starts true so the first read opens the file; OnModelChanged sets it again when the file
        /// name setting changes.
        /// </summary>
        private bool mReopen = true;
        /// <summary>
        /// Free stripe buffers wait here. Buffers handed out are keyed by memory pointer until
        /// UnlockSeqBuf returns them, and device timestamps are keyed by image id. All three are
        /// guarded by m_QueueLock.
        /// </summary>
        private Queue<ExclusiveNativeBuffer> m_StripeBuffers = new Queue<ExclusiveNativeBuffer>();
        private Dictionary<IntPtr, ExclusiveNativeBuffer> m_UnlockStripes = new Dictionary<IntPtr, ExclusiveNativeBuffer>();
        private Dictionary<int, long> m_TimeStampStripes = new Dictionary<int, long>();
        private object m_QueueLock = new object();
        protected uint _shutterMode = 2u;
        private Stopwatch myStopWatch = new Stopwatch();
        private SimulationSettings m_SimSettings = ServiceExtensions.Settings[SettingsType.Simulation] as SimulationSettings;
        private object ReadToBufferLock = new object();
        protected bool _ev2SensorCompensationActive = false;

        public nqEyeSimulation(nqEye.CameraModes aCameraMode, Int32 hCam, int aNoOfStripeBuffers, int aNumberOfCameraDriverImageBuffersForTraversingCamera)
        {
            mCameraMode = aCameraMode;
            m_hCam = hCam;
            mNoOfStripeBuffers = aNoOfStripeBuffers;
            mNumberOfCameraDriverImageBuffersForTraversingCamera = aNumberOfCameraDriverImageBuffersForTraversingCamera;

            // The handler is static, so removing it before adding keeps a single subscription on
            // that settings object however many simulators are built.
            ScanModeInspectionSettings.PropertyChanged -= OnScanModeSettingsChanged;
            ScanModeInspectionSettings.PropertyChanged += OnScanModeSettingsChanged;
            sCameraStripeHeight_lines = ScanModeInspectionSettings.CameraStripeHeight_lines;

            WebViewingSettings.PropertyChanged -= OnWebViewingSettingsChanged;
            WebViewingSettings.PropertyChanged += OnWebViewingSettingsChanged;
            sMirrorUpDown = WebViewingSettings.MirrorUpDown;
            sMirrorLeftRight = WebViewingSettings.MirrorLeftRight;

            mFilmWidth = CommandLineParser.UseSimArg.WidthInPixel;
            // Example: a width of 1000 has 1000 & 0x7f = 104, giving 1000 + 128 - 104 = 1024. A
            // width of 1024 is already aligned and stays 1024.
            if ((CommandLineParser.UseSimArg.WidthInPixel & 0x7f) != 0)
            {
                mStripeWidthPerCamera = CommandLineParser.UseSimArg.WidthInPixel + 128 - (CommandLineParser.UseSimArg.WidthInPixel & 0x7f);
            }
            else
            {
                mStripeWidthPerCamera = mFilmWidth;
            }

            // If no file exists under the name the settings give for this handle, the command-line
            // file name is written into the settings. OnModelChanged is only attached later, in
            // InitCamera.
            if (!File.Exists(m_SimSettings.GetFileName(hCam)))
            {
                m_SimSettings.FileName = CommandLineParser.UseSimArg.FileName;
            }
        }
        private void OnWebViewingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(WebViewingSettings.MirrorLeftRight):
                    sMirrorLeftRight = WebViewingSettings.MirrorLeftRight;
                    break;
                case nameof(WebViewingSettings.MirrorUpDown):
                    sMirrorUpDown = WebViewingSettings.MirrorUpDown;
                    break;
            }
        }

		private static void OnScanModeSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IScanModeInspectionSetting.CameraStripeHeight_lines):
                    sCameraStripeHeight_lines = ScanModeInspectionSettings.CameraStripeHeight_lines;
                    break;
            }
        }

        /// <summary>
        /// Only marks the file for reopening; OpenCameraFile switches files at the start of the
        /// next ReadToBuffer.
        /// </summary>
        private void OnModelChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SimulationSettings.FileName):
                    mReopen = true;
                    break;
            }
        }

        /// <summary>
        /// The window is shown on the calling thread, and that thread's dispatcher is kept so
        /// ExitCamera can close the window from elsewhere.
        /// </summary>
        public Int32 InitCamera()
        {
            m_SimSettings.PropertyChanged += OnModelChanged;

            simWindow = new SimulationSettingsWindow(mFilmWidth);
            simWindow.Text += String.Format("({0})", m_hCam);
            simWindow.Show();
            SimWindowDispatcher = Dispatcher.CurrentDispatcher;
            mIsOpen = true;
            myStopWatch.Restart();
            return 0;
        }

        private void OpenCameraFile()
        {
            // Does nothing unless a reopen is pending and the camera is open. A freshly opened
            // file is read from its start.
            if (!mReopen || !mIsOpen) return;

            if (mFileStream != null)
            {
                mFileStream.Close();
                mFileStream = null;
            }
            mFileStream = new FileStream(m_SimSettings.GetFileName(m_hCam), FileMode.Open, FileAccess.Read, FileShare.Read);
            // The handle feeds the Kernel32 read and seek calls on Windows; the stream itself
            // serves the other platforms.
            mSafeFileHandle = mFileStream.SafeFileHandle;
            mReopen = false;
        }

        public Int32 ExitCamera()
        {

            if (!simWindow.Disposing && !simWindow.IsDisposed)
            {
                // The window is hidden and closed on its own dispatcher thread, waiting at most
                // 100 ms for that call.
                SimWindowDispatcher.Invoke(new Action(() => { simWindow.Hide(); simWindow.Close(); }), TimeSpan.FromMilliseconds(100));
            }
            simWindow = null;
            mIsOpen = false;
            return 0;
        }

        public Int32 ForceTrigger()
        {
            return 0;
        }

        public static string GetDLLVersion()
        {
            return string.Format("Brilato Systems Simulator Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Simulation uses it to detect start of eval
        /// </summary>
        /// <param name="wait"></param>
        /// <returns></returns>
        public Int32 CaptureVideo(Int32 wait)
        {
            // With wait equal to 0x8000 the call only reports state: 1 while live video runs, 0
            // otherwise. Any other value starts live video.
            if (wait == 0x8000)
            {
                if (!mIsLiveVideo)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                mIsLiveVideo = true;
                return 0;
            }
        }

        public Int32 StopLiveVideo(Int32 mode)
        {
            mIsLiveVideo = false;
            return 0;
        }

        public Int32 FreezeVideo(Int32 wait)
        {
            mIsLiveVideo = false;
            return 0;
        }

        public Int32 AOI(UInt32 nMode, System.IntPtr pParam, UInt32 SizeOfParam)
        {
            // nMode and SizeOfParam are not consulted; pParam must point at an IS_RECT, which is
            // copied in.
            mStripeAOI = (IS_RECT)Marshal.PtrToStructure(pParam, typeof(IS_RECT));
            return 0;
        }

        public Int32 ClearSequence()
        {
            return 0;
        }

        public Int32 AllocImageMem(Int32 width, Int32 height, Int32 bits, ref IntPtr ppcImg, ref Int32 pid)
        {
            // Only the first call creates the read buffer at the requested size. bits is not used,
            // and ppcImg and pid are left as passed in.
            if (StripeBufferAllocation == 0)
            {
                mReadBuffer = new ExclusiveNativeBuffer(nameof(mReadBuffer), width, height, 4, false, false, true);
            }
            StripeBufferAllocation++;
            return 0;
        }

        public ExclusiveNativeBuffer AllocateStripeBuffer()
        {
            // Stripe buffers copy the read buffer's dimensions, so AllocImageMem must have run
            // first.
            return new ExclusiveNativeBuffer("SimulationStripeBuffer", mReadBuffer.Width, mReadBuffer.Height, 4, false, false, true);
        }

        public Int32 Renumerate(Int32 mode)
        {
            return 0;
        }

        public Int32 FreeImageMem(IntPtr pImgMem, Int32 id)
        {
            // Arguments are ignored; each call just undoes one allocation. At zero, pooled buffers
            // and the read buffer are disposed, while buffers still held in m_UnlockStripes stay
            // there.
            if (StripeBufferAllocation > 0)
            {
                StripeBufferAllocation--;
                if (StripeBufferAllocation == 0)
                {
                    lock (m_QueueLock)
                    {
                        while (m_StripeBuffers.Count > 0)
                        {
                            m_StripeBuffers.Dequeue().Dispose();
                        }
                    }
                    if (mReadBuffer != null)
                    {
                        mReadBuffer.Dispose();
                        mReadBuffer = null;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// This function is not used, but present for API mimick
        /// </summary>
        /// <returns></returns>
        public Int32 SetImageMem(IntPtr pImgMem, Int32 id)
        {
            return 0;
        }

        public Int32 AddToSequence(IntPtr pMem, Int32 nId)
        {
            return 0;
        }

        public Int32 GetSensorInfo(nqEye.CameraModes cameraMode, ref SENSORINFO sensorInfo)
        {
            string sensorName = "";
            int height = 0;

            // Stripe and Traversing report the same sensor name and a height of 1024. Any other
            // mode leaves an empty name and height 0.
            switch (cameraMode)
            {
                case nqEye.CameraModes.Stripe:
                    sensorName = "UI124xLE-C";
                    height = 1024;
                    break;
                case nqEye.CameraModes.Traversing:
                    sensorName = "UI124xLE-C";
                    height = 1024;
                    break;
                default:
                    break;
            }
            sensorInfo.SensorID = 1; //which returns board version which will be needed to support hotpixel programming

            sensorInfo.strSensorName = sensorName;
            sensorInfo.nMaxWidth = mStripeWidthPerCamera;
            sensorInfo.nMaxHeight = height;
            return 0;
        }

        public Int32 GetCameraInfo(ref CAMINFO pCameraInfo)
        {
            pCameraInfo.Date = "01.01.2014";
            pCameraInfo.id = "CISimulator";

            string serno = null;
            switch (mCameraMode)
            {
                case nqEye.CameraModes.Stripe:
                    // Handle 5 gives "SC00000005" in Stripe mode. Other modes leave the serial
                    // number null.
                    serno = string.Format("SC{0}", m_hCam.ToString().PadLeft(8, '0'));
                    break;
                case nqEye.CameraModes.Traversing:
                    serno = string.Format("TC{0}", m_hCam.ToString().PadLeft(8, '0'));
                    break;

            }
            pCameraInfo.SerNo = serno;
            pCameraInfo.Version = "Brilato Camera Simulator";
            return 0;
        }

        public Int32 ExitImageQueue()
        {
            return 0;
        }

        public Int32 UnlockSeqBuf(Int32 nNum, IntPtr pcMem)
        {
            lock (m_QueueLock)
            {
                ExclusiveNativeBuffer keepMe;
                // The buffer is found by its memory pointer; unknown pointers are ignored and nNum
                // plays no part.
                if (m_UnlockStripes.TryGetValue(pcMem, out keepMe))
                {
                    m_UnlockStripes.Remove(pcMem);
                    m_StripeBuffers.Enqueue(keepMe);
                }
            }
            return 0;
        }

        public Int32 InitImageQueue(Int32 Mode)
        {
            return 0;
        }

        /// <summary>
        /// Sets shutter mode for given camera (GlobalShutter for Ge cameras, FastRollringShutter for rest)
        /// </summary>
        /// <param name="shutterMode"></param>
        /// <returns></returns>
        public Int32 SetShutterMode(UInt32 shutterMode)
        {
            _shutterMode = shutterMode;
            return 0;
        }

        public Int32 SetE2VSensorCompensation(bool isCompensationActive)
        {
            _ev2SensorCompensationActive = isCompensationActive;
            return 0;
        }

        /// <summary>
        /// Gets shutter mode for given camera (GlobalShutter for Ge cameras, FastRollringShutter for rest)
        /// </summary>
        /// <param name="shutterMode"></param>
        /// <returns></returns>
        public Int32 GetShutterMode(out UInt32 shutterMode)
        {
            shutterMode = _shutterMode;
            return 0;
        }

        public Int32 EncoderOffset { get; set; }
        /// <summary>
        /// Waits delay seconds outside the lock, then reuses a pooled buffer or allocates a new
        /// one. It records the buffer by pointer and the counter value at the end of the wait as
        /// the timestamp for pid.
        /// </summary>
        public ExclusiveNativeBuffer GetBuffer(double delay, int pid)
        {
            var waitCounter = BusyWait(delay * 1000);

            lock (m_QueueLock)
            {
                ExclusiveNativeBuffer keepMe;
                if (m_StripeBuffers.Count > 0)
                {
                    keepMe = m_StripeBuffers.Dequeue();
                }
                else
                {
                    keepMe = AllocateStripeBuffer();
                }
                m_UnlockStripes[keepMe.MemoryPtr] = keepMe;
                m_TimeStampStripes[pid] = waitCounter;
                return keepMe;
            }
        }


        public Int32 WaitForNextImage(UInt32 timeout, ref IntPtr ppcImg, ref Int32 pid)
        {
            m_SimSettings.UpdateSpeed();
            var delay = m_SimSettings.CurrentDelayS;
            // An image is produced only in live mode with a positive delay and triggering enabled.
            if (mIsLiveVideo && delay > 0 && !m_SimSettings.TriggerDisabled)
            {
                // Ids run from 1 to the buffer count. With three buffers, mCurrentImageID goes 0,
                // 1, 2, 0 while pid goes 1, 2, 3, 1.
                pid = mCurrentImageID + 1;
                var stripeBuffer = GetBuffer(delay, pid);
                ppcImg = stripeBuffer.MemoryPtr;

                m_SimSettings.TotalLinesRead += ReadToBuffer(stripeBuffer);

                var numberOfCameraImageBuffers = 0;
                switch (mCameraMode)
                {
                    case nqEye.CameraModes.Stripe:
                        numberOfCameraImageBuffers = mNoOfStripeBuffers;
                        break;
                    case nqEye.CameraModes.Traversing:
                        numberOfCameraImageBuffers = mNumberOfCameraDriverImageBuffersForTraversingCamera;
                        break;
                    default:
                        break;
                }
                mCurrentImageID = (mCurrentImageID + 1) % numberOfCameraImageBuffers;
                return 0;
            }
            else
            {
                // Without an image the full timeout is slept and 122 is returned, the same code
                // the telnet command calls IS_TIMED_OUT. The discard count is re-armed so the next
                // backwards read drops lines again.
                Thread.Sleep((int)timeout);
                ppcImg = IntPtr.Zero;
                m_LinesToDiscard = m_SimSettings.DiscardLinesOnReverseStart;
                pid = 0;
                return 122; //timeout
            }
        }

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        protected static extern bool QueryPerformanceCounter(out long ticks);
        long m_Start = -1;
        /// <summary>
        /// Spins on the counter rather than sleeping. Milliseconds are turned into ticks at 10,000
        /// per ms, so a 2 ms wait is 20,000 ticks.
        /// </summary>
        public long BusyWait(double ms)
        {
            long waitCounter = (long)(ms * 10000);
            // The first call only sets the reference point; after that, each wait is measured from
            // the end of this camera's last one, so time spent between calls counts towards the
            // next delay.
            if (m_Start < 0)
                QueryCounter(out m_Start);
            long stop;
            do {
                QueryCounter(out stop);
            } while ((stop - m_Start) < waitCounter);
            m_Start = stop;
            return m_Start;
        }

        private static readonly bool sIsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static void QueryCounter(out long ticks)
        {
            // Without kernel32, Stopwatch ticks stand in (10 MHz under Mono, as BusyWait assumes).
            if (sIsWindows)
                QueryPerformanceCounter(out ticks);
            else
                ticks = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Only the device timestamp is filled, from the value GetBuffer stored. An id that was
        /// never issued makes the dictionary indexer throw.
        /// </summary>
        public Int32 GetImageInfo(Int32 nImageBufferID, ref UEYEIMAGEINFO pImageInfo, Int32 nImageInfoSize)
        {
            lock (m_QueueLock)
                pImageInfo.u64TimestampDevice = (UInt64)m_TimeStampStripes[nImageBufferID];
            return 0;
        }

        /// <summary>
        /// True if the command line asks for simulation or names a file.
        /// </summary>
        public static bool UseSimulation => CommandLineParser.UseSimArg.UseSimulation || !string.IsNullOrWhiteSpace(CommandLineParser.UseSimArg.FileName);

        /// <summary>
        /// Runs before any instance exists, so the simulation settings are registered before the
        /// field initializer of m_SimSettings looks them up.
        /// </summary>
        static nqEyeSimulation()
        {
            if (UseSimulation)
            {
                ((ISettings)new SimulationSettings()).Register();
            }
        }

        /// <summary>
        /// Counts add up until the next ReadToBuffer consumes them all and resets the total to
        /// zero.
        /// </summary>
        public void SimulateMissingTriggers(int aCount)
        {
            if (aCount < 0)
            {
                throw new ArgumentException("Value must be positive", nameof(aCount));
            }
            lock (ReadToBufferLock)
            {
                missigTriggersToSimulate += aCount;
            }
        }

        /// <summary>
        /// The offset stays in force for every later read until it is set again.
        /// </summary>
        public void SimulateXOffset(int aSimulationXOffset)
        {
            lock (ReadToBufferLock)
            {
                mSimulationXOffset = aSimulationXOffset;
            }
        }

        private volatile int missigTriggersToSimulate = 0;
        private volatile int mSimulationXOffset = 0;

        /// <summary>
        /// Reads stripe height minus EncoderOffset lines, for example 100 - 4 = 96. Two pending
        /// missing triggers mean three passes: 288 lines counted, and the file advanced by three
        /// frames.
        /// </summary>
        private ulong ReadToBuffer(ExclusiveNativeBuffer stripeBuffer)
        {
            OpenCameraFile();

            ulong output = 0;
            int xOffset;
            int linesToRead;
            lock (ReadToBufferLock)
            {
                var isFlash = m_SimSettings.Flash;
                var isBackwards = m_SimSettings.MachineDirection == MachineDirection.Backwards;
                var numberOfFramesToSkip = missigTriggersToSimulate;
                linesToRead = sCameraStripeHeight_lines - EncoderOffset;
                mReadBuffer.RowsInUse = linesToRead;
                mReadBuffer.ColumnsInUse = mFilmWidth;

                do
                {
                    var curLine = mReadBuffer.MemoryPtr;
                    // Each row reads film width × 4 bytes but advances by the padded width × 4. A
                    // width of 1000 reads 4000 bytes per row and steps 4096.
                    var lineSkip = mStripeWidthPerCamera * 4;
                    var numberOfBytesPerScanline = (uint)(mFilmWidth * 4);

                    if (isBackwards)
                    {
                        // Right after a forward read, the full DiscardLinesOnReverseStart is
                        // dropped; otherwise only what a timeout re-armed. Each discard steps
                        // back, reads one line into the first row, and steps back again, for a net
                        // move of one line backwards.
                        for (int i = 0; i < (m_Forward ? m_SimSettings.DiscardLinesOnReverseStart : m_LinesToDiscard); i++)
                        {
                            StepBackwards(numberOfBytesPerScanline);
                            ReadLine(curLine, numberOfBytesPerScanline);
                            StepBackwards(numberOfBytesPerScanline);
                        }
                        m_LinesToDiscard = 0;
                        // Backwards reads fill rows from the last one upwards, so lineSkip becomes
                        // negative.
                        curLine += lineSkip * (linesToRead - 1);
                        lineSkip *= -1;
                        m_Forward = false;
                    }
                    else { m_Forward = true; }

                    // Backwards, every line moves the file position one line back, even with flash
                    // off. Forwards with flash off, lines are blanked and the file position does
                    // not move.
                    for (int line1 = 0; line1 < linesToRead; line1++)
                    {
                        if (isFlash)
                        {
                            if (isBackwards)
                                StepBackwards(numberOfBytesPerScanline);
                            ReadLine(curLine, numberOfBytesPerScanline);
                        }
                        else
                        {
                            Memory.memset(curLine, 0, (int)numberOfBytesPerScanline);
                        }
                        ++output;
                        if (isBackwards)
                            StepBackwards(numberOfBytesPerScanline);
                        curLine += lineSkip;
                    }
                    numberOfFramesToSkip--;
                } while (numberOfFramesToSkip >= 0); // do the read at least once

                missigTriggersToSimulate = 0;
            }
            xOffset = mSimulationXOffset;

            if (sMirrorLeftRight || sMirrorUpDown)
            {
                // Only the last frame read stays in the buffer; output also counts the lines of
                // skipped frames.
                mReadBuffer.RowsInUse = linesToRead;
                // Mirroring works over the full padded width, and a left-right flip also reverses
                // the sign of the x offset.
                mReadBuffer.ColumnsInUse = mReadBuffer.Width;

                using (var bitmap = mReadBuffer.ToBitmap())
                {
                    var flipType = RotateFlipType.RotateNoneFlipNone;
                    if (sMirrorUpDown)
                    {
                        // The flips combine by XOR of enum values: Rotate180FlipX (6) alone
                        // mirrors top to bottom. Together with RotateNoneFlipX (4) it gives 2,
                        // Rotate180FlipNone.
                        flipType ^= RotateFlipType.Rotate180FlipX;
                    }
                    if (sMirrorLeftRight)
                    {
                        flipType ^= RotateFlipType.RotateNoneFlipX;
                        xOffset *= -1;
                    }
                    bitmap.RotateFlip(flipType);
                    mReadBuffer.FromBitmap(bitmap);
                }
            }

            if (mSimulationXOffset == 0)
                stripeBuffer.CopyContent(mReadBuffer);
            else
                stripeBuffer.CopyContentWithOffset(mReadBuffer, xOffset);
            return output;
        }

        /// <summary>
        /// Keeps reading until the whole line is filled. When a read returns 0 bytes at end of
        /// file, it seeks back to the start, so the file plays in a loop.
        /// </summary>
        private void ReadLine(IntPtr destination, uint numberOfBytesToRead)
        {
            uint read;
            do
            {
                ReadFile(destination, numberOfBytesToRead, out read);
                numberOfBytesToRead -= read;
                destination += (int)read;
                if (read == 0)
                {
                    SetFilePointerEx(0, out var newFilePointer, Kernel32.MoveMethod.FILE_BEGIN);
                }
            } while (numberOfBytesToRead > 0);
        }

        /// <summary>
        /// Moves one line back when the position is past one line. Otherwise it wraps to that many
        /// bytes before the end: a 4000-byte line at position 1000 seeks to end - 3000, and
        /// position exactly 4000 lands at the end.
        /// </summary>
        private void StepBackwards(uint numberOfBytesToRead)
        {
            if(SetFilePointerEx(0, out var newFilePointer, Kernel32.MoveMethod.FILE_CURRENT))
            {
                if(newFilePointer > numberOfBytesToRead)
                {
                    SetFilePointerEx(-numberOfBytesToRead, out var _, Kernel32.MoveMethod.FILE_CURRENT);
                }
                else
                {
                    var lengthToSeek = ( long) numberOfBytesToRead - newFilePointer;
                    SetFilePointerEx(-lengthToSeek, out var _, Kernel32.MoveMethod.FILE_END);
                }
            }
        }
        /// <summary>
        /// Scratch buffer for the non-Windows path, grown when a longer line is requested and then
        /// reused.
        /// </summary>
        private byte[] mLineBytes = new byte[0];

        private void ReadFile(IntPtr destination, uint numberOfBytesToRead, out uint read)
        {
            // On Windows, bytes go straight into native memory. Elsewhere they pass through
            // mLineBytes and are copied.
            if (sIsWindows)
            {
                Kernel32.ReadFile(mSafeFileHandle, destination, numberOfBytesToRead, out read, IntPtr.Zero);
                return;
            }
            if (mLineBytes.Length < numberOfBytesToRead)
                mLineBytes = new byte[numberOfBytesToRead];
            read = (uint)mFileStream.Read(mLineBytes, 0, (int)numberOfBytesToRead);
            Marshal.Copy(mLineBytes, 0, destination, (int)read);
        }

        private bool SetFilePointerEx(long distanceToMove, out long newFilePointer, Kernel32.MoveMethod moveMethod)
        {
            if (sIsWindows)
                return Kernel32.SetFilePointerEx(mSafeFileHandle, distanceToMove, out newFilePointer, moveMethod);
            // MoveMethod Begin/Current/End have the values of SeekOrigin.
            newFilePointer = mFileStream.Seek(distanceToMove, (SeekOrigin)moveMethod);
            return true;
        }

        /// <summary>
        /// Captured in InitCamera; ExitCamera uses it to close the window on the thread that
        /// created it.
        /// </summary>
        private Dispatcher SimWindowDispatcher;
        /// <summary>
        /// Set on a timeout in WaitForNextImage and cleared by the next backwards read.
        /// </summary>
        int m_LinesToDiscard = 0;
        /// <summary>
        /// Direction of the previous read; a backwards read after a forward one discards the full
        /// reverse-start count.
        /// </summary>
        bool m_Forward = true;
        /// <summary>
        /// Both settings objects are looked up in the registry on every access.
        /// </summary>
        private static IScanModeInspectionSetting ScanModeInspectionSettings => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        private static IWebViewingSettings WebViewingSettings => ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
    }
}
