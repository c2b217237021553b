/*
 * Tracks inspection state: it sizes the result mask buffers from settings, keeps a running average
 * of the repeat length, and passes repeat registration and inspection results on to subscribers.
 * Initialize must succeed before any buffer exists. It reads the settings objects from the shared
 * settings table, allocates the result mask, its ring buffers and the blob results buffer, and
 * then subscribes to settings changes so that later width, height or buffer-line changes rebuild
 * only the buffers that depend on them. A nested helper listens to many inspection settings and
 * sets a flag asking for the min/max images to be rebuilt; a read-and-clear call consumes that
 * flag. Repeat counters are written and read under one lock, and the enable and ready states raise
 * their events only when the value actually changes.
 */
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using TubeContracts.Infrastructure;
using TubeScan;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using Brilato.Core.InspectionConfig;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using System.IO;
using TubeContracts.Configuration.Inspection;
using TubeRecorder;
using Native;

namespace Brilato.Core
{
    /// <summary>
    /// Registered as the inspection service. Every public buffer property returns null until
    /// Initialize has found all required settings objects.
    /// </summary>
    public class InspectionService : IInspectionService, IInitializableService

    {
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nobody has subscribed.
        /// </summary>
        public event System.Action<IRegisteredRepeat> RepeatRegistered = delegate { };

        public event System.Action<IRegisteredRepeat, IInspectionResult> RepeatInspected = delegate { };

        public event System.Action<object, InspectionChangedEventArgs> InspectionChanged = delegate { };

        public event System.Action<object, ReadyForInspectionEventArgs> ReadyForInspection = delegate { };

        /// <summary>
        /// Holds the repeat index and camera line of the most recently registered repeat. It is
        /// written only in SetProcessedRepeatCounters and read only in LastInspectedRepeat, both
        /// under m_lock.
        /// </summary>
        InspectedRepeatInfo m_counters;
        public IRegisteredRepeat PreviouslyRegisteredRepeat { get; private set; }
        public IInspectionResult PreviouslyInspectionResult { get; private set; }
        /// <summary>
        /// Seeded in Initialize from the corrected camera repeat height, reset by
        /// FireRepeatRegistered whenever the repeat length changes, and fed measured line distances
        /// between consecutive good repeats.
        /// </summary>
        private readonly AverageBuilder m_RepeatLengthAverager = new AverageBuilder(5);
        public double RepeatLines
        {
            get { return m_RepeatLengthAverager.Current; }
        }

        public InspectedRepeatInfo LastInspectedRepeat 
        {
            get
            {
                lock (m_lock)
                    return m_counters;
            }
        }

        bool m_inspectionEnabled;
        public bool InspectionEnabled 
        {
            get
            {
                return m_inspectionEnabled;
            }
        }
        /// <summary>
        /// Write-only counterpart of InspectionEnabled. Setting the same value again raises no
        /// InspectionChanged event.
        /// </summary>
        public bool InspectionEnabledState
        {
            set
            {
                if (value != m_inspectionEnabled)
                {
                    m_inspectionEnabled = value;
                    InspectionChanged(this, new InspectionChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Only forwards the request to TubeScanMain when inspection is currently off and leaves
        /// m_inspectionEnabled unchanged; the flag changes only through InspectionEnabledState.
        /// </summary>
        public void ActivateInspection(bool keepWindowState = false)
        {
            if (!m_inspectionEnabled)
                TubeScanMain.Instance.ActivateInspection(keepWindowState);
        }

        /// <summary>
        /// Mirror of ActivateInspection: the reason is forwarded only when inspection is on, and
        /// the flag is not changed here.
        /// </summary>
        public void DeactivateInspection(string reason)
        {
            if (m_inspectionEnabled)
                TubeScanMain.Instance.DeactivateInspection(reason);
        }

        // Helper buffers
        int m_Width;
        /// <summary>
        /// m_Width is the total number of used pixels of the aligned stripe and m_Height the
        /// maximum camera repeat height in lines. Both are stored at full resolution and divided by
        /// the subsampling factors whenever a mask is allocated.
        /// </summary>
        int m_Height;
        ExclusiveNativeBuffer m_ResultMask;
        public ExclusiveNativeBuffer ResultMask { get { return m_ResultMask; } }

        /// <summary>
        /// Full-resolution line count of the ring buffers. The subsampled ring buffer divides it by
        /// the vertical factor, and the upsampled one uses it unchanged.
        /// </summary>
        long m_BufferLines;
        ExclusiveNativeBuffer m_ResultMaskRingBuffer;
        public ExclusiveNativeBuffer ResultMaskRingBuffer { get { return m_ResultMaskRingBuffer; } }



        /// <summary>
        /// When subsampling is disabled, this is the same object as m_ResultMaskRingBuffer, not a
        /// second buffer.
        /// </summary>
        ExclusiveNativeBuffer m_UpsampledResultMaskRingBuffer;
        public ExclusiveNativeBuffer UpsampledResultMaskRingBuffer { get { return m_UpsampledResultMaskRingBuffer; } }

        ByteRingBuffer m_BlobResultsRingBuffer;
        public ByteRingBuffer BlobResultsBuffer { get { return m_BlobResultsRingBuffer; } }
        readonly MinMaxInvalidater m_MinMaxInvalidater;


        /// <summary>
        /// With both previous values cleared, the next FireRepeatRegistered resets the
        /// repeat-length average to that repeat's length instead of adding a line distance.
        /// </summary>
        public void Clear()
        {
            PreviouslyInspectionResult = null;
            PreviouslyRegisteredRepeat = null;
        }

        /// <summary>
        /// Subscribes to the inspection-related settings objects and turns selected property
        /// changes into a call to the owner's InvalidateMinMaxImages. Each handler filters by
        /// property name, so other changes leave the min/max images valid.
        /// </summary>
        private class MinMaxInvalidater
        {
            readonly InspectionService m_Owner;

            public MinMaxInvalidater(InspectionService owner)
            {
                m_Owner = owner;
            }

            bool m_Initialized = false;
            /// <summary>
            /// Runs at most once and does nothing while any settings object is still missing, so a
            /// call made too early can be repeated later without subscribing twice.
            /// </summary>
            public void Initialize()
            {
                if (m_Initialized)
                    return;
                if (!Initializable)
                    return;
                m_Initialized = true;
                HRDefectSettings.PropertyChanged += OnHRDefectInspectionSettingsChanged;
                RollSettings.PropertyChanged += OnRollSettingsChanged;
                InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;                
                // One handler serves all four light and colour settings objects. It reacts to
                // every property except the selected settings key.
                HRLightInspectionSettings.PropertyChanged += OnColorLightInspectionSettingsChanged;
                HRColorInspectionSettings.PropertyChanged += OnColorLightInspectionSettingsChanged;

                LRLightInspectionSettings.PropertyChanged += OnColorLightInspectionSettingsChanged;
                LRColorInspectionSettings.PropertyChanged += OnColorLightInspectionSettingsChanged;
                LRDefectInspectionSettings.PropertyChanged += OnLRDefectInspectionSettingsChanged;

                WebViewingSettings.PropertyChanged += OnWebViewingSettingsChanged;
                TextInspectionSettings.PropertyChanged += OnTextInspectionSettingsChanged;               
            }

            /// <summary>
            /// ShowCorners never invalidates. Toggling IsEnabled always does, and any other text
            /// setting invalidates only while text inspection is enabled.
            /// </summary>
            private void OnTextInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                switch(e.PropertyName)
                {
                    case "ShowCorners":
                        return;
                    case "IsEnabled":
                        InvalidateMinMax();
                        break;
                    default:
                        if (TextInspectionSettings.IsEnabled)
                            InvalidateMinMax();
                        break;

                }
            }

            private void OnWebViewingSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "RotateLiveImage")
                {
                    InvalidateMinMax();
                }
            }

            /// <summary>
            /// Only the grid dimensions of the LR defect settings matter here.
            /// </summary>
            private void OnLRDefectInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "GridX":
                    case "GridY":
                        InvalidateMinMax();
                        break;
                }
            }

            private void OnColorLightInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "SelectedSettingsKey")
                    return;
                InvalidateMinMax();
            }

            /// <summary>
            /// While clear label inspection is enabled, SetCurrentErosionDilationSettings uses the
            /// clear label settings, so changes to these HR defect radii are ignored in that case.
            /// </summary>
            private void OnHRDefectInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "LiveImageErosionRadiusX":
                    case "LiveImageErosionRadiusY":
                    case "LiveImageDilationRadiusX":
                    case "LiveImageDilationRadiusY":
                    case "ReferenceImageErosionRadiusX":                    
                    case "ReferenceImageErosionRadiusY":
                    case "ReferenceImageDilationRadiusX":
                    case "ReferenceImageDilationRadiusY":
                        if ((Settings[SettingsType.ClearLabelInspection] as IClearLabelInspectionSettings).IsEnabled)
                            break;
                        InvalidateMinMax();
                        break;
                }
            }

            private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "ImagesPerLane":
                        InvalidateMinMax();
                        break;
                }
            }
            private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "SubsamplingHorizontal":
                    case "SubsamplingVertical":
                    case "SubsamplingIsEnabled":
                    case "EdgeTolerantMode":
                    case "UseCoarseInspection":
                    case "UseFineInspection":
                        InvalidateMinMax();
                        break;
                }
            }

            private void InvalidateMinMax()
            {
                m_Owner.InvalidateMinMaxImages();
            }

            /// <summary>
            /// Also requires the texture settings, although no handler subscribes to them. The
            /// owner's Initialize includes this check, so the invalidater's own Initialize passes
            /// it when called from there.
            /// </summary>
            public bool Initializable
            {
                get
                {
                    return HRDefectSettings != null &&
                             HRLightInspectionSettings != null &&
                              HRColorInspectionSettings != null &&
                              LRLightInspectionSettings != null &&
                              RollSettings != null &&
                              LRColorInspectionSettings != null &&
                              LRDefectInspectionSettings != null &&
                              WebViewingSettings != null &&
                              TextInspectionSettings != null &&
                              TextureInspectionSettings != null &&
                              InspectionSettings != null;
                }
            }

            /// <summary>
            /// Each accessor looks the object up in the settings table on every call and returns
            /// null when the entry is missing or has a different type.
            /// </summary>
            static HRDefectInspectionSettings HRDefectSettings { get { return Settings[SettingsType.HRDefectInspection] as HRDefectInspectionSettings; } }
            static HRLightInspectionSettings HRLightInspectionSettings { get { return Settings[SettingsType.HRLightInspection] as HRLightInspectionSettings; } }
            static HRColorInspectionSettings HRColorInspectionSettings { get { return Settings[SettingsType.HRColorInspection] as HRColorInspectionSettings; } }
            static LRLightInspectionSettings LRLightInspectionSettings { get { return Settings[SettingsType.LRLightInspection] as LRLightInspectionSettings; } }
            static LRColorInspectionSettings LRColorInspectionSettings { get { return Settings[SettingsType.LRColorInspection] as LRColorInspectionSettings; } }
            static LRDefectInspectionSettings LRDefectInspectionSettings { get { return Settings[SettingsType.LRDefectInspection] as LRDefectInspectionSettings; } }
            static WebViewingSettings WebViewingSettings { get { return Settings[SettingsType.WebViewing] as WebViewingSettings; } }
            static ITextInspectionSettings TextInspectionSettings { get { return Settings[SettingsType.TextInspection] as ITextInspectionSettings; } }
            static ITextureInspectionSettings TextureInspectionSettings { get { return Settings[SettingsType.TextureInspection] as ITextureInspectionSettings; } }

            static IInspectionSettings InspectionSettings { get { return Settings[SettingsType.Inspection] as IInspectionSettings; } }
            static IRollSettings RollSettings { get { return Settings[SettingsType.Roll] as IRollSettings; } }

        }

        // baseline props. Holds a pointer to then Inspection Settings        
        IInspectionSettings m_InspectionSettings;
        IScanModeInspectionSetting m_ScanModeInspectionSettings;
        IRollSettings m_RollSettings;
        IImageAcquisitionSettings m_ImageAcquisitionSettings;
        IClearLabelInspectionSettings m_ClearLabelInspectionSettings;
        HRDefectInspectionSettings m_HRDefectSettings;

        bool m_Initialized;
        bool m_ReadyForInspection;

        public IErosionDilationSettings CurrentErosionDilationSettings { get; private set; }

        /// <summary>
        /// If any required settings object is missing, nothing is subscribed or allocated and
        /// Initialized stays false, so the method can simply be called again later.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
                return;
            m_InspectionSettings = Settings[SettingsType.Inspection] as IInspectionSettings;            
            m_ScanModeInspectionSettings = Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;                        
            m_RollSettings = Settings[SettingsType.Roll] as IRollSettings;
            m_ImageAcquisitionSettings = Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;
            m_ClearLabelInspectionSettings = Settings[SettingsType.ClearLabelInspection] as IClearLabelInspectionSettings;
            m_HRDefectSettings = Settings[SettingsType.HRDefectInspection] as HRDefectInspectionSettings;
            
            m_Initialized = m_InspectionSettings != null &&
                  m_ScanModeInspectionSettings != null &&                   
                  m_RollSettings != null &&
                  m_MinMaxInvalidater.Initializable &&
                  m_ImageAcquisitionSettings != null &&
                  m_ClearLabelInspectionSettings != null &&
                  m_HRDefectSettings != null;
            if (Initialized)
            {
                m_InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;
                m_ScanModeInspectionSettings.PropertyChanged += OnScanModeInspectionSettingsChanged;
                m_RollSettings.PropertyChanged += OnRollSettingsChanged;  

                m_ClearLabelInspectionSettings.PropertyChanged += OnClearLabelInspectionSettingsPropertyChanged;

                // Seeding the averager gives RepeatLines a value before the first repeat is
                // registered.
                m_RepeatLengthAverager.Current = m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines;                
                m_Width = m_ScanModeInspectionSettings.AlignedStripeWidthTotalNumberOfUsedPixels;
                m_Height = m_RollSettings.MaxCameraRepeatHeight_lines;  
                m_BufferLines = m_InspectionSettings.StripedBitmapRingBufferLines;

                // no X upsampling for result masks => only care for maximum size
                m_ResultMask = new ExclusiveNativeBuffer("m_ResultMask", m_Width / m_InspectionSettings.SubsamplingHorizontal, m_Height / m_InspectionSettings.SubsamplingVertical);
                // Ring buffer sizes depend on m_Width and m_BufferLines, so those fields must be
                // set first.
                RecreateResultMaskRingBuffers();
                m_BlobResultsRingBuffer = new ByteRingBuffer(RingBufferSize, Path.Combine(Directories.PathTemp, "BlobResults.buf"));
                m_MinMaxInvalidater.Initialize();
                SetCurrentErosionDilationSettings();
            }
        }

        /// <summary>
        /// Multiplying the int width by the long line count is done in long arithmetic, so large
        /// products do not overflow int. Example: width 4096 and 8192 lines gives 4096·8192·4 =
        /// 134,217,728 bytes. Width 1000 and 1000 lines gives 4,000,000 bytes, which is below the
        /// 10 MiB minimum, so 10,485,760 is used.
        /// </summary>
        long RingBufferSize { get { return Math.Max(m_Width * m_BufferLines * sizeof(uint), 10 * 1024 * 1024); } }

        private void OnClearLabelInspectionSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsEnabled":
                    SetCurrentErosionDilationSettings();
                    break;
            }
        }

        /// <summary>
        /// Picks the clear label settings while clear label inspection is enabled and the HR defect
        /// settings otherwise, and is rerun whenever that IsEnabled flag changes.
        /// </summary>
        private void SetCurrentErosionDilationSettings()
        {
            CurrentErosionDilationSettings = m_ClearLabelInspectionSettings.IsEnabled ? m_ClearLabelInspectionSettings as IErosionDilationSettings : m_HRDefectSettings as IErosionDilationSettings;
        }

        /// <summary>
        /// A height change only rebuilds the single result mask. The ring buffers and the blob
        /// buffer are sized from width and buffer lines, so they stay as they are. Example: height
        /// 3001 with vertical subsampling 2 allocates 3001 / 2 = 1500 rows.
        /// </summary>
        private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MaxCameraRepeatHeight_lines":
                    int currentH = m_RollSettings.MaxCameraRepeatHeight_lines;
                    if (currentH != m_Height)
                    {
                        m_Height = currentH;
                        m_ResultMask?.Dispose();
                        m_ResultMask = new ExclusiveNativeBuffer("m_ResultMask.height_changed", m_Width / m_InspectionSettings.SubsamplingHorizontal, m_Height / m_InspectionSettings.SubsamplingVertical);                        
                    }
                    break;
            }
        }
        /// <summary>
        /// Width affects the result mask, both ring buffers and the blob buffer size, so all of
        /// them are replaced. Each old buffer is disposed before its successor with the same name
        /// or path is created.
        /// </summary>
        private void OnScanModeInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AlignedStripeWidthTotalNumberOfUsedPixels":
                    int currentW = m_ScanModeInspectionSettings.AlignedStripeWidthTotalNumberOfUsedPixels;
                    if (currentW != m_Width)
                    {
                        m_Width = currentW;
                        m_ResultMask?.Dispose();
                        m_ResultMask = new ExclusiveNativeBuffer("m_ResultMask", m_Width / m_InspectionSettings.SubsamplingHorizontal, m_Height / m_InspectionSettings.SubsamplingVertical);
                        // This rebuild and the one for buffer-line changes use the subsampled
                        // size, as in Initialize.
                        RecreateResultMaskRingBuffers();
                        (m_BlobResultsRingBuffer as IDisposable)?.Dispose();
                        m_BlobResultsRingBuffer = new ByteRingBuffer(RingBufferSize, Path.Combine(Directories.PathTemp, "BlobResults.buf"));
                    }
                    break;
            }
        }

        /// <summary>
        /// Buffer lines affect only the ring buffers and the blob buffer. The single result mask
        /// uses m_Height, so it is kept.
        /// </summary>
        private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "StripedBitmapRingBufferLines":
                    long currentLines = m_InspectionSettings.StripedBitmapRingBufferLines;
                    if (currentLines != m_BufferLines)
                    {
                        m_BufferLines = currentLines;
                        RecreateResultMaskRingBuffers();
                        (m_BlobResultsRingBuffer as IDisposable)?.Dispose();
                        m_BlobResultsRingBuffer = new ByteRingBuffer(RingBufferSize, Path.Combine(Directories.PathTemp, "BlobResults.buf"));
                    }
                    break;
            }
        }

        /// <summary>
        /// The identity check prevents disposing the shared buffer twice when subsampling is off
        /// and both fields point to one object. Example: width 4000, 20000 buffer lines and 2×2
        /// subsampling give a 2000×10000 ring buffer plus a separate 4000×20000 upsampled one.
        /// Without subsampling, both properties return the same 4000×20000 buffer.
        /// </summary>
        private void RecreateResultMaskRingBuffers()
        {
            if (m_UpsampledResultMaskRingBuffer != m_ResultMaskRingBuffer)
                m_UpsampledResultMaskRingBuffer?.Dispose();
            m_ResultMaskRingBuffer?.Dispose();
            m_ResultMaskRingBuffer = new ExclusiveNativeBuffer("m_ResultMaskRingBuffer", m_Width / m_InspectionSettings.SubsamplingHorizontal, (int)(m_BufferLines / m_InspectionSettings.SubsamplingVertical), 1, true, true, true);
            m_UpsampledResultMaskRingBuffer = m_InspectionSettings.SubsamplingIsEnabled ? new ExclusiveNativeBuffer("m_UpsampledResultMaskRingBuffer", m_Width, (int)m_BufferLines, 1, true, true, true) : m_ResultMaskRingBuffer;
        }

        public void FireRepeatRegistered(IRegisteredRepeat repeat)
        {            
            if (PreviouslyRegisteredRepeat == null || PreviouslyRegisteredRepeat.Length != repeat.Length)
                m_RepeatLengthAverager.Current = repeat.Length;
            else if (repeat.IsProcessible && PreviouslyRegisteredRepeat.IsProcessible &&
                    repeat.GoodRegistration && PreviouslyRegisteredRepeat.GoodRegistration &&
                    repeat.RepeatIndex == PreviouslyRegisteredRepeat.RepeatIndex + 1)
            {
                var lineDif = repeat.Line - PreviouslyRegisteredRepeat.Line;
                if (lineDif < 2 * repeat.Length)
                    m_RepeatLengthAverager.Add(lineDif);
            }            
            // Subscribers are notified before the counters are updated, so during the event
            // LastInspectedRepeat still reports the previous repeat.
            RepeatRegistered(repeat);
            SetProcessedRepeatCounters(repeat.RepeatIndex, repeat.Line);            
        }

        /// <summary>
        /// Subscribers see the repeat before it becomes PreviouslyRegisteredRepeat. That stored
        /// value is the reference the next FireRepeatRegistered compares against.
        /// </summary>
        public void FireRepeatInspected(IRegisteredRepeat repeat, InspectionResult result)
        {
            RepeatInspected(repeat, result);
            PreviouslyRegisteredRepeat = repeat;
            PreviouslyInspectionResult = result;
        }

        /// <summary>
        /// m_ReadyForInspection starts false, so a first call with false raises no event.
        /// </summary>
        internal void FireInspectionReady(bool ready)
        {
            if (ready != m_ReadyForInspection)
            {
                m_ReadyForInspection = ready;
                ReadyForInspection(this, new ReadyForInspectionEventArgs(ready));
            }
        }
        /// <summary>
        /// The lock makes the index and the camera line change together, so a reader never sees one
        /// updated without the other.
        /// </summary>
        public void SetProcessedRepeatCounters(int repeat, long cameraLine)
        {
            lock (m_lock)
            {
                m_counters.RepeatIndex = repeat;
                m_counters.CameraLine = cameraLine;
            }
        }        

        public ServiceType ServiceType { get { return ServiceType.Inspection; } }

        public bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }
        private readonly object m_lock = new object();

        /// <summary>
        /// Starts true, so the first check after construction reports that min/max images must be
        /// generated.
        /// </summary>
        bool m_GenerateMinMaxImages = true;

        /// <summary>
        /// The invalidater is created here, but it subscribes to nothing until Initialize succeeds.
        /// </summary>
        public InspectionService()
        {            
            this.Register();
            m_MinMaxInvalidater = new MinMaxInvalidater(this);
        }        

        public void InvalidateMinMaxImages()
        {
            m_GenerateMinMaxImages = true;            
        }

        /// <summary>
        /// Read-and-clear: it returns true once per run of invalidations, so several setting
        /// changes made before the next check collapse into a single true.
        /// </summary>
        internal bool HaveMinMaxImagesBeenInvalidated()
        {
            var result = m_GenerateMinMaxImages;
            m_GenerateMinMaxImages = false;
            return result;
        }

        /// <summary>
        /// Passes both flags to TubeScanMain unchanged and returns its result.
        /// </summary>
        public bool ResetCurrentRoll(bool isStateChangeRequested = false, bool askForConfirmation = false)
        {
            return TubeScanMain.Instance.RepeatCountResetEventHandler(isStateChangeRequested, askForConfirmation);
        }

    }
}
